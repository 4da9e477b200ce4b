using UnityEngine;
using System;

/// <summary>
/// Formation chooser of the squad screen: a spinner over the formations the database lists,
/// starting on the team's selected one. Spinning raises OnSelected; locked, the arrows are hidden.
/// </summary>
public class UIFormationSelect : MonoBehaviour
{
    public event Action<EFormationType> OnSelected;
    public UISpinner spinner;

    private bool isSettingUp = false;

    private void Awake()
    {
        spinner.OnSpinChange = OnSpinChange;
    }

    /// <summary>
    /// Fills the spinner without raising OnSelected.
    /// </summary>
    public void Setup(FullTeamData teamData)
    {
        EFormationType[] formations = TeamManager.Instance.GetAvailableFormations();

        isSettingUp = true;
        spinner.Clear();
        foreach (EFormationType formation in formations)
            spinner.AddData(formation.ToString(), formation);

        spinner.SelectIndex(Mathf.Max(0, Array.IndexOf(formations, teamData.selectedFormation)));
        isSettingUp = false;
    }

    public void LockButtons(bool locked)
    {
        spinner.arrowLeft.SetActive(!locked);
        spinner.arrowRight.SetActive(!locked);
    }

    private void OnSpinChange(int index, object data)
    {
        if (!isSettingUp && OnSelected != null)
            OnSelected((EFormationType)data);
    }
}
