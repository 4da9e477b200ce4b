/*
 * Represents one formation row loaded through SimpleSQL and turns its comma-separated positions
 * text into per-pitch-index rows of alternative positions. Indices parses that text lazily on
 * first use, and FormationDataHandler and BuildFormation both read those rows. BuildFormation
 * loads a role asset for the first alternative of each outfield row. The static helpers convert
 * between formation names and EFormationType and load role assets from Resources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FormationData
{
    [SimpleSQL.PrimaryKey]
    public int id { get; set; }
    public string name { get; set; }
    public int requiredLevel { get; set; }
    public string positions { get; private set; }

    public EFormationType FormationType
    {
        get
        {
            // Recomputed from name on every read; an unknown name logs an error and yields T442.
            return FormationData.GetTypeFromName(name);
        }
    }

    [SimpleSQL.Ignore]
    public List<IndexData> Indices
    {
        get
        {
            // Parsed once on first access and cached afterwards; MaxColumns is set only during
            // this parse.
            if (m_indices == null)
                ReadIndices();
            return m_indices;
        }
    }

    [SimpleSQL.Ignore]
    public int MaxColumns { get; private set; }

    private List<IndexData> m_indices;
    private TextAsset tacticData;

    public FormationData()
    {

    }

    public bool ReadIndices()
    {
        m_indices = new List<IndexData>();
        // Each comma-separated row's index becomes its pitch index. Example: 'GK,LB/LWB,CB' gives
        // rows 0:[GK], 1:[LB, LWB], 2:[CB] and a MaxColumns of 2.
        string[] positionRows = positions.Split(',');
        for (int i = 0; i < positionRows.Length; ++i)
        {
            // A row may list alternative positions, separated by '/' (IndexData splits them).
            IndexData data = new IndexData(i, positionRows[i]);
            m_indices.Add(data);
            // MaxColumns holds the widest row, which FormationDataHandler.FindPitchIndex uses as
            // its column bound.
            MaxColumns = Mathf.Max(MaxColumns, data.positions.Count);
        }

        return true;
    }

    public static TextAsset GetFormationRoleData(EFormationPosition position)
    {
        // The path uses the enum member's name, so every position needs an asset of that exact
        // name; a missing asset is logged and null is returned.
        TextAsset asset = Resources.Load("tactics/FormationRoles/" + position.ToString()) as TextAsset;
        if (asset == null)
            Debug.LogError("Formation role data could not be loaded! path: tactics/FormationRoles/" + position);
        return asset;
    }

    public Formation BuildFormation()
    {
        Formation formation = new Formation(name);
        foreach(IndexData indexData in Indices)
        {
            // The goalkeeper row is skipped, so BuildFormation maps only the outfield rows.
            if (indexData.pitchIndex == (int)EPitchIndex.GoalKeeper) continue;
            // Only the first alternative of each row decides which role asset is loaded.
            TextAsset formationRoleData = GetFormationRoleData(indexData.positions[0]);
            formation.UpdatePositionData(indexData.pitchIndex, TACParser.LoadFormationRoleAsset(formationRoleData));
        }

        return formation;
    }

    /// <summary>
    /// Returns the EFormationType of a given formation name.
    /// </summary>
    /// <param name="name">A formation name</param>
    /// <returns>The corresponding EFormationType</returns>
    public static EFormationType GetTypeFromName(string name)
    {
        // Matching is exact and case-sensitive; any unlisted name, including null or empty, logs
        // an error and returns T442.
        if (name == "3-5-2")
            return EFormationType.T352;
        else if (name == "3-4-3")
            return EFormationType.T343;
        else if (name == "3-4-1-2")
            return EFormationType.T3412;
        else if (name == "4-4-2")
            return EFormationType.T442;
        else if (name == "4-4-2(D)")
            return EFormationType.T442D;
        else if (name == "4-3-3")
            return EFormationType.T433;
        else if (name == "4-5-1")
            return EFormationType.T451;
        else if (name == "4-2-4")
            return EFormationType.T424;
        else if (name == "4-2-3-1")
            return EFormationType.T4231;
        else if (name == "5-3-2")
            return EFormationType.T532;
        else if (name == "5-2-3")
            return EFormationType.T523;
        else if (name == "5-4-1")
            return EFormationType.T541;
        else if (name == "1-5-3-1")
            return EFormationType.T1531;
        else if (name == "2-3-1-4")
            return EFormationType.T2314;

        Debug.LogError("Failed to parse formation name " + name);
        return EFormationType.T442;
    }

    /// <summary>
    /// Returns the name of the formation from the input EFormationType .
    /// </summary>
    /// <param name="type">The type enum value</param>
    /// <returns>The name of the formation</returns>
    public static string GetNameFromType(EFormationType type)
    {
        // The inverse of GetTypeFromName for every listed type; an unlisted value returns
        // 'Unknown', which GetTypeFromName would turn back into T442.
        switch(type)
        {
            case EFormationType.T352: return "3-5-2";
            case EFormationType.T343: return "3-4-3";
            case EFormationType.T442: return "4-4-2";
            case EFormationType.T433: return "4-3-3";
            case EFormationType.T451: return "4-5-1";
            case EFormationType.T424: return "4-2-4";
            case EFormationType.T532: return "5-3-2";
            case EFormationType.T523: return "5-2-3";
            case EFormationType.T541: return "5-4-1";
            case EFormationType.T3412: return "3-4-1-2";
            case EFormationType.T442D: return "4-4-2(D)";
            case EFormationType.T4231: return "4-2-3-1";
            case EFormationType.T1531: return "1-5-3-1";
            case EFormationType.T2314: return "2-3-1-4";
            default:
                Debug.LogWarning("Unknown formation! - " + type.ToString());
                return "Unknown";
        }
    }

    public class IndexData
    {
        /// <summary>
        /// Set from the row's order in the positions text; the byte cast keeps only the low eight
        /// bits of larger values.
        /// </summary>
        public byte pitchIndex;
        public List<EFormationPosition> positions = new List<EFormationPosition>();

        public IndexData()
        {

        }

        public IndexData(int pitchIndex, string positions)
        {
            this.pitchIndex = (byte)pitchIndex;
            ReadPositions(positions);
        }

        public bool ReadPositions(string positionsString)
        {
            // An empty row, such as one left by a trailing comma, logs an error and leaves the
            // list empty.
            if (string.IsNullOrEmpty(positionsString))
            {
                Debug.LogError("Role positions can not be null!");
                return false;
            }

			// Appends to positions without clearing it; any string that is not an enum name or one
			// of the ST, CMF, AMF or DMF aliases becomes Benched.
			string [] roleRowPositions = positionsString.Split('/');
			foreach(string position in roleRowPositions)
            {
                positions.Add(FormationPositionHelper.ParseFormationPosition(position));
            }

            return true;
        }

        public bool Contains(EFormationPosition position, int columnIndex = -1)
        {
            // A value of -1 means a match in any column counts; otherwise only the given column
            // counts, and a column past the row's end returns false.
            if (columnIndex == -1)
                return positions.Contains(position);

            if (columnIndex >= positions.Count)
                return false;

            return positions[columnIndex] == position;
        }
    }
}
