/*
 * Sets up the new career screen. On enable it builds the header from the selected cup. It loads
 * that cup's first competition teams sorted by name and preselects a random team, preferring one
 * whose abbreviation matches the system language's country. The team picked in the selector is
 * kept and handed to CareerManager.NewCareer when the next menu is shown.
 */
using UnityEngine;
using System.Collections.Generic;
using SmartLocalization;

public class UINewCareer : UIBaseMenu
{
    public UITeamSelect teamSelect;
    public UITeamInfo teamInfo;

    FullTeamData selectedTeamData;

    private void OnEnable()
    {
        // The key ends in "France2016" for the France cup and "Russia2016" for any other cup type.
        SetHeader(LanguageManager.Instance.GetTextValue(string.Format("Menu.newcareer.headertext.{0}2016", CareerGlobals.SelectedCupType == CareerGlobals.ECupType.France2016 ? "France" : "Russia")));
        
        // Select team
        List<FullTeamData> allTeams = DatabaseManager.StaticDB.Query<FullTeamData>("SELECT t.* FROM TeamData t, CompetitionTeamMapping ctm WHERE ctm.competitionId=? AND t.id=ctm.teamId ORDER BY t.name ASC", CareerGlobals.GetSelectedCupFirstCompetitionId());
        selectedTeamData = null;
        string homeCountry = Application.systemLanguage.ToCountryAbbrevation();
        // If the language gives no country, any team can be preselected; otherwise only matching
        // teams are candidates.
        var selectingTeams = string.IsNullOrEmpty(homeCountry) ? allTeams : allTeams.FindAll(t => t.abbrevation == homeCountry);
        FullTeamData startTeamData = selectingTeams.RandomElement(false); 

        // Subscribing on every enable is balanced by the unsubscribe in OnDisable.
        teamSelect.OnSelected += OnTeamSelected;
        teamSelect.Setup(allTeams, startTeamData);
    }

    private void OnDisable()
    {
        teamSelect.OnSelected -= OnTeamSelected;
    }

    void OnTeamSelected(FullTeamData teamData)
    {
        selectedTeamData = teamData;

        teamInfo.Setup(selectedTeamData);
    }

    public override void ShowNextMenu()
    {
        LoadingScene.ShowOverlay(LanguageManager.Instance.GetTextValue("Loading.Game"), () =>
        {            
            // The career is created inside the loading overlay callback, before switching menus
            // and hiding the overlay.
            CareerManager.NewCareer(selectedTeamData);            
            base.ShowNextMenu();
            LoadingScene.HideOverlay();
        });
    }


}
