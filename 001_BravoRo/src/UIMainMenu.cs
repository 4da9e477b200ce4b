/*
 * Main menu: on each enable it prepares caches and the tutorial, then restores whichever of the
 * play and bottom submenus was last shown. The Goto methods set the game mode, and for careers
 * also the cup, before opening a menu. A cup with existing saves gets a load popup. Its choices
 * start a new career or load the chosen save, first recovering a save whose modification did not
 * finish.
 */
using UnityEngine;
using SmartLocalization;

public class UIMainMenu : UIBaseMenu
{
    public GameObject firstMenu;
    public GameObject bottomMenu;
    public UIBaseMenu menuQuickMatch;
    public UIBaseMenu menuNewCareer;
    public UIBaseMenu menuMainCareer;
    public UIBaseMenu menuMultiplayer;
    public UILoadCareerPopup popupLoadCareer;
    public GameObject rateControl;

    // Last active
    private bool bottomMenuLastActive = false;

    void Awake()
    {
        // Verbose logging for the localization manager is switched on once, when the menu first
        // wakes.
        LanguageManager.Instance.VerboseLogging = true;
    }

    void OnEnable()
    {
        MemoryCacherInitializer.CreateCachers();

        TutorialGameManager.Instance.Initialize();
        TutorialGameManager.Instance.StartCorrectSequence();

        // The flag is kept on the component, so coming back to this menu reopens the submenu the
        // player left.
        if (bottomMenuLastActive)
            ShowBottomMenu();
        else
            ShowPlayMenu();

        if (rateControl != null)
            rateControl.SetActive(true);
    }

    void OnDisable()
    {

    }

    public void ShowPlayMenu()
    {
        firstMenu.SetActive(true);
        bottomMenu.SetActive(false);
        bottomMenuLastActive = false;
    }

    public void ShowBottomMenu()
    {
        firstMenu.SetActive(false);
        bottomMenu.SetActive(true);
        bottomMenuLastActive = true;
    }

    public void GotoQuickMatch()
    {
        GameMode.mode = GameMode.EMode.QuickMatch;
        ShowMenu(menuQuickMatch, true);
    }

    public void GotoFranceCup()
    {
        GameMode.mode = GameMode.EMode.Career;
        // The cup is set before the save lookup below, which asks for the selected cup's first
        // competition.
        CareerGlobals.SelectedCupType = CareerGlobals.ECupType.France2016;

        if (!FirstCompetitionUnlockedCheck())
            return;

        if (DatabaseManager.Instance.HasGameSavesFor(CareerGlobals.GetSelectedCupFirstCompetitionId()))
            ShowLoadCareerPopup();
        else
            ShowMenu(menuNewCareer, true);
    }

    public void GotoRussiaCup()
    {
        GameMode.mode = GameMode.EMode.Career;
        CareerGlobals.SelectedCupType = CareerGlobals.ECupType.Russia2018;

        if (!FirstCompetitionUnlockedCheck())
            return;

        if (DatabaseManager.Instance.HasGameSavesFor(CareerGlobals.GetSelectedCupFirstCompetitionId()))
            ShowLoadCareerPopup();
        else
            ShowMenu(menuNewCareer, true);
    }

    private bool FirstCompetitionUnlockedCheck()
    {
        return true;
    }

    // Load career popup

    private void ShowLoadCareerPopup()
    {
        // The first callback starts a new career instead; the second loads the picked save behind
        // a loading overlay.
        popupLoadCareer.Show(DatabaseManager.Instance.GetGameSaves(CareerGlobals.GetSelectedCupFirstCompetitionId()), delegate
        {
            ShowMenu(menuNewCareer, true);
        },
        delegate (GameSaveInfo loadSave)
        {
            LoadingScene.ShowOverlay(SmartLocalization.LanguageManager.Instance.GetTextValue("Career.LoadCareer.Loading"), delegate
            {
                var db = DatabaseManager.Instance;

                GameSaveInfo lastGameSaveInfo = db.GetLastLoadedGameSave();

                // If saveinfo exists, but detects that saving was interrupted by closing the app
                if (lastGameSaveInfo != null && !db.HasModificationedEnded(lastGameSaveInfo))
                {
                    // Now last played game save matches the file which saving was interrupted by closing the app
                    // If successfully load backup , try to save again
                    if (db.LoadBackupSave())
                    {
                        db.GameModificationEnd();
                    }
                    else
                    {
                        Debug.LogError("Failed to load backup after save modification error was detected!");
                    }
                }

                // Changes the active save file only when needed: it switches away from a different
                // last save, selects one when none was loaded, and keeps a matching one as it is.
                if (lastGameSaveInfo != null && loadSave.id != lastGameSaveInfo.id)
                {
                    // Switch game save files
                    db.SwitchGameSaveDB(lastGameSaveInfo, loadSave);
                }
                else if (lastGameSaveInfo == null)
                {
                    // Select game save file
                    db.SelectGameSaveDB(loadSave);
                }

                // Player data is read only after the right save file is active, and the career
                // menu opens before the overlay is hidden.
                CareerManager.LoadCareer(DatabaseManager.Instance.LoadPlayerData());

                ShowMenu(menuMainCareer, true);

                LoadingScene.HideOverlay();
            });
        });
    }

    public void GotoMultiplayer()
    {
        GameMode.mode = GameMode.EMode.Multiplayer;
        ShowMenu(menuMultiplayer, true);
    }

    protected override void PreShowNextMenu()
    {
        // Close tutorial display when changing modes
        TutorialGameManager.Instance.CloseTutorial();
    }
}
