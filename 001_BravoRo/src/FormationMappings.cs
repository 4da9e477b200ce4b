/*
 * Caches every FormationData from the database, keyed by its EFormationType. After Populate has
 * run, it serves handlers, built formations and type lists from that cache.
 */
using System.Collections.Generic;
using UnityEngine;

public class FormationMappings
{
    private Dictionary<EFormationType, FormationData> m_mappings = new Dictionary<EFormationType, FormationData>();

    public int AvailableFormations { get { return m_mappings.Count; } }

    public bool Populate()
    {
        List<FormationData> result = DatabaseManager.Instance.GetFormationData();
        for (int i = 0; i < result.Count; ++i)
        {
            // Dictionary.Add throws on a duplicate key, so two rows resolving to the same type, or
            // a second Populate call, raise an exception; unknown names all fall back to T442 and
            // so count as duplicates of each other.
            m_mappings.Add(result[i].FormationType, result[i]);
        }

        return true;
    }

    public FormationDataHandler CreateHandler(EFormationType type)
    {
        FormationData data = null;
        if (m_mappings.TryGetValue(type, out data))
        {
            return new FormationDataHandler(data);
        }

        Debug.LogError("Could not create FormationDataHandler for type: " + type);
        return null;
    }

    public EFormationType GetFormationType(int formationId)
    {
        foreach (FormationData data in m_mappings.Values)
        {
            // Linear scan over the cached rows; an unmatched id falls back to T442.
            if (data.id == formationId)
                return data.FormationType;
        }

        return EFormationType.T442;
    }

    public EFormationType[] GetAvailableFormations()
    {
        EFormationType[] availableFormations = new EFormationType[m_mappings.Count];
        int counter = 0;
        foreach(EFormationType type in m_mappings.Keys)
        {
            availableFormations[counter++] = type;
        }

        return availableFormations;
    }

    public Formation GetFormation(EFormationType formationType)
    {
        FormationData data = null;
        if (m_mappings.TryGetValue(formationType, out data))
            return data.BuildFormation();

        return null;
    }
}
