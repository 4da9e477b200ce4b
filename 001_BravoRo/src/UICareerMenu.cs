/*
 * Career hub screen: each time it is enabled it sets the header for the selected cup and shows the
 * player's team. When a next match exists, it also shows the opponent and the next button. It then
 * refreshes results and standings. Last, it shows the results of the last played round once per
 * competition and week, keyed in PlayerPrefs, and opens the week news when that panel closes or is
 * skipped.
 */
using UnityEngine;
using System.Collections;

public class UICareerMenu : UIBaseMenu
{
    public UITeamInfo           playerTeamInfo          = null;
    public UICareerResults      results                 = null;
    public UICareerStandings    standings               = null;
    public UINextMatchInfo      nextMatchInfo           = null;
    public UICareerEnd          endInfo                 = null;
    public UIWeekResults        weekResults             = null;
    public UIWeekUpdate         weekNews                = null;
    public GameObject           nextButton              = null;
    public GameSettings         gameSettings;
    
    /// <summary>
    /// The end, results and news panels start hidden and come up only through later calls.
    /// </summary>
    void Awake()
    {
        endInfo.gameObject.SetActive(false);
        weekResults.gameObject.SetActive(false);
        weekNews.gameObject.SetActive(false);
    }
    
    void OnEnable()
    {
        SetHeader(SmartLocalization.LanguageManager.Instance.GetTextValue(string.Format("Menu.career.headertext.{0}", CareerGlobals.SelectedCupType)));
    
        MatchUp match = CareerManager.GetPlayerMatch();
        nextMatchInfo.gameObject.SetActive(match != null);
        nextButton.SetActive(match != null);
        
        // TeamManager is set up from the match first, because both team infos read its player and
        // opponent teams.
        if (match != null)
        {
            // Setup Teams
            TeamManager.Instance.Setup(match);
            playerTeamInfo.Setup(TeamManager.Instance.PlayerControlledTeam.Info);
            nextMatchInfo.Setup(TeamManager.Instance.OpponentControlledTeam.Info);
        }
        else
        {
            playerTeamInfo.Setup(CareerManager.PlayerData.Team);
        }
        
        endInfo.Setup();
        results.Setup();
        standings.Setup();

        CheckWeekResults();
    }
    
    private void CheckWeekResults()
    {
        Competition comp = CareerManager.GetLastPlayedCompetition();
        
        if (comp == null)
        {
            weekNews.Show();
            return;
        }
        
        // A competition with id 7 whose last round is week 3 gives shown_results_7_3, so once that
        // key is stored those results are skipped.
        string key = "shown_results_" + comp.CompetitionData.id + "_" + comp.GetLastPlayedRound().weekNum;
        
        if (PlayerPrefs.HasKey(key))
        {
            weekNews.Show();
            return;
        }
        
        weekResults.Show(comp);

        // The key is written only after the results panel closes, so leaving before then shows the
        // same results again next time.
        StartCoroutine(WaitForResultsToCloseRoutine(() => {
            weekNews.Show();
            PlayerPrefs.SetInt(key, 1);
        }));
    }
    
    private IEnumerator WaitForResultsToCloseRoutine(System.Action onClosed)
    {
        // Polls once per frame until other code deactivates the results panel.
        while (weekResults.gameObjectCached.activeSelf)
            yield return new WaitForEndOfFrame();
        
        onClosed();
    }
    
	public override void ShowPrevMenu()
    {
        CareerManager.LeaveCareer();
        MenuMaster.GotoMainMenu(this);
    }
    
    // Used with simulate button
    public void Simulate(int outcome)
    {
        CareerSimulator.SimulaterRound(outcome);
        // Runs the enable setup again to redraw everything after the simulated round.
        OnEnable();
    }

    public void ReloadGameSettings() {
        UIPopup.GetPopup().Show("RELOAD", "DOWNLOADING SETTINGS...");
        // The popup shown before loading has no buttons; this callback replaces its text with the
        // outcome and data source and adds a Yes button.
        gameSettings.LoadSettings((bool success, bool localData) => {
            UIPopup.GetPopup().Show("RELOAD", (success ? "DOWNLOAD SUCCESS" : "DOWNLOAD FAILED") + (localData ? " (LOCAL)" : " (REMOTE)"), UIPopup.EButtons.Yes);
        }, allowLocalSave: true);
    }
}
