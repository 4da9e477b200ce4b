using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The menu jobs from the Host start, through the menus' own methods (their buttons).</summary>
    public class MenuTests : EngineTest
    {
        private static T Menu<T>(string path) where T : Component
        {
            GameObject go = Host.Commands.Find(path);
            Assert.True(go != null, "no object " + path);
            return go.GetComponent<T>();
        }

        private static string Label(string path)
        {
            return Menu<Text>(path).text;
        }

        /// <summary>Runs frames (without waiting real time) until the condition holds.</summary>
        private static bool Frames(System.Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                EngineLoop.RunFrame();
            return condition();
        }

        /// <summary>From the Host start until the splash has shown the main menu.</summary>
        private static UIMainMenu StartMenu()
        {
            Host.Program.Start();
            UIMainMenu main = Menu<UIMainMenu>("MainMenu");
            Assert.True(RunUntil(() => main.gameObject.activeSelf, 300));
            return main;
        }

        /// <summary>A click on the team's row of the list.</summary>
        private static void PickTeam(UITeamSelect list, string name)
        {
            foreach (UITeamSelectRow row in list.GetComponentsInChildren<UITeamSelectRow>())
            {
                if (row.teamData.name == name)
                    row.Select();
            }
        }

        /// <summary>Quick match between Spain and Italy, up to the squad screen.</summary>
        private static UISquadMenu GotoSquad()
        {
            StartMenu().GotoQuickMatch();
            UIQuickMatchMenu quickMatch = Menu<UIQuickMatchMenu>("QuickMatch");
            PickTeam(quickMatch.team1Select, "Spain");
            PickTeam(quickMatch.team2Select, "Italy");
            quickMatch.ShowNextMenu();
            EngineLoop.RunFrames(30);
            return Menu<UISquadMenu>("Squad");
        }

        private static void StartMatch(int seed)
        {
            Host.Program.Start();
            StringWriter output = new StringWriter();
            Host.Commands.Run(new StringReader("match France Germany 1\n"), output);
            Assert.Contains("loading Game", output.ToString());
            Assert.True(RunUntil(() => EngineLoop.LoadedSceneName == "Game" && GameSession.Exists(), 100));
            // Play from here on does not depend on how long the scene took to load.
            Random.InitState(seed);
        }

        /// <summary>
        /// Intro line-ups, the top menu's score, clock and player on the ball, pause and resume, a
        /// substitution made in UISubstitution, the goal popup, and quit from the pause menu.
        /// </summary>
        [Fact]
        public void InTheMatchTheMenusFollowPlayAndTheirButtonsWork()
        {
            StartMatch(3);
            Team home = TeamManager.Instance.HomeTeam;
            UIIntroMenu intro = Menu<UIIntroMenu>("IngameMenus/Intro");
            Assert.True(Frames(() => intro.gameObject.activeSelf, 100));
            Assert.Equal("FRANCE VS GERMANY", Label("IngameMenus/Intro/Header"));
            Transform lineUp = intro.homeTeamPlayerParent;
            Assert.Equal(home.AllFieldPlayers.Count, lineUp.childCount);
            Assert.Equal(home.AllFieldPlayers[0].Info.GetFullName(true), lineUp.GetChild(0).GetComponent<UIIngamePlayerRow>().labelPlayerName.text);

            UITopMenu top = Menu<UITopMenu>("IngameMenus/TopMenu");
            Assert.True(Frames(() => GameSession.State == EGameState.FirstPeriodStarted && Ball.Instance.PlayerInPossession != null, 3000));
            EngineLoop.RunFrames(90);
            Assert.False(intro.gameObject.activeSelf);
            Assert.Equal("FRANCE", top.labelHomeTeamName.text);
            Assert.Equal(GameSession.GameTimeMinutes + " MIN", top.labelGameTime.text);
            Player onBall = Ball.Instance.PlayerInPossession ?? Ball.Instance.LastPlayerInPossession;
            Assert.Equal((onBall.PlayerNr + ". " + onBall.Info.GetFullName(true, true)).ToUpper(), top.labelPlayerInControl.text);

            UIPauseMenu pause = Menu<UIPauseMenu>("IngameMenus/PauseMenu");
            Assert.True(Frames(() => GameSession.GameTimeMinutes >= 2 && !GameSession.IsRunningAnySequence, 3000));
            top.RequestPause();
            float pausedAt = GameSession.GameTotalTimeSeconds;
            EngineLoop.RunFrames(120);
            Assert.True(pause.gameObject.activeSelf && Pause.IsGamePaused());
            // A quick match keeps the quit button.
            Assert.True(pause.buttonQuit != null);
            Assert.Equal(pausedAt, GameSession.GameTotalTimeSeconds);
            top.RequestPause();
            EngineLoop.RunFrames(120);
            Assert.False(pause.gameObject.activeSelf || Pause.IsGamePaused());
            Assert.True(Frames(() => GameSession.GameTotalTimeSeconds > pausedAt, 600));

            UISubstitution substitution = Menu<UISubstitution>("IngameMenus/Substitution");
            top.RequestSubstitution();
            Assert.True(Frames(() => substitution.gameObject.activeSelf, 3000));
            EngineLoop.RunFrames(90);
            UIPlayerSelectRow benchedRow = substitution.benchedPlayersParent.GetChild(1).GetComponent<UIPlayerSelectRow>();
            PlayerData comingOn = benchedRow.playerData;
            substitution.fieldPlayersParent.GetChild(1).GetComponent<UIPlayerSelectRow>().Select();
            benchedRow.Select();
            substitution.Swap();
            Assert.True(Frames(() => home.AllFieldPlayers.Exists(p => p.Info == comingOn), 3000));
            substitution.Close();
            Assert.True(Frames(() => GameSession.SequenceOverseer.GetActiveSequenceType() != ESequenceType.Substitution, 1000));

            UIGoalScore goalScore = Menu<UIGoalScore>("IngameMenus/GoalScore");
            Player scorer = null;
            GameGlobals.BallOut.EventGoalMade += delegate(Team team, Player player) { scorer = player; };
            Assert.True(Frames(() => scorer != null && goalScore.gameObject.activeSelf, 6000));
            Assert.Equal(scorer.Info.GetFullName(true).ToUpper(), goalScore.labelPlayerName.text);
            Assert.Equal(GameSession.Stats.GetTeamStats(scorer.Team).Goals.ToString(), scorer.Team == home ? top.labelHomeTeamScore.text : top.labelAwayTeamScore.text);

            pause.QuitGame();
            Assert.True(Frames(() => EngineLoop.LoadedSceneName == "Menu", 100));
        }
    
        /// <summary>
        /// The splash waits for the data, the ball and the session, shows the main menu and fades
        /// out; the main menu's play and bottom menus, next and back between the menus.
        /// </summary>
        [Fact]
        public void SplashLeadsToTheMainMenuAndTheMenusNavigate()
        {
            Host.Program.Start();
            UILoadingMenu splash = Menu<UILoadingMenu>("Loading");
            UIMainMenu main = Menu<UIMainMenu>("MainMenu");
            EngineLoop.RunFrame();
            Assert.True(splash.gameObject.activeSelf && !main.gameObject.activeSelf);
            Assert.True(RunUntil(() => main.gameObject.activeSelf, 300));
            Assert.True(Ball.HasInstance && GameSession.Exists() && TutorialGameManager.Instance.SequenceOverseer.ActiveSequence != null);
            Assert.True(Frames(() => !splash.gameObject.activeSelf, 300));
            Assert.True(main.firstMenu.activeSelf && !main.bottomMenu.activeSelf);

            main.ShowBottomMenu();
            Assert.True(main.bottomMenu.activeSelf && !main.firstMenu.activeSelf);
            main.ShowPlayMenu();
            Assert.True(main.firstMenu.activeSelf && !main.bottomMenu.activeSelf);

            UIQuickMatchMenu quickMatch = Menu<UIQuickMatchMenu>("QuickMatch");
            UISquadMenu squad = Menu<UISquadMenu>("Squad");
            main.GotoQuickMatch();
            EngineLoop.RunFrames(30);
            Assert.True(quickMatch.gameObject.activeSelf && !main.gameObject.activeSelf);
            quickMatch.ShowNextMenu();
            EngineLoop.RunFrames(30);
            Assert.True(squad.gameObject.activeSelf && !quickMatch.gameObject.activeSelf);
            squad.ShowPrevMenu();
            EngineLoop.RunFrames(30);
            Assert.True(quickMatch.gameObject.activeSelf && !squad.gameObject.activeSelf);
            quickMatch.ShowPrevMenu();
            EngineLoop.RunFrames(30);
            Assert.True(main.gameObject.activeSelf && !quickMatch.gameObject.activeSelf);
            // In and back out a second time.
            main.GotoQuickMatch();
            quickMatch.ShowPrevMenu();
            EngineLoop.RunFrames(30);
            Assert.True(main.gameObject.activeSelf && !quickMatch.gameObject.activeSelf);
        }

        /// <summary>
        /// Quick match: the unlocked teams are listed, the two picks and the game length are kept,
        /// and Next sets up the match with them.
        /// </summary>
        [Fact]
        public void QuickMatchKeepsThePicksAndTheGameLengthAndSetsUpTheMatch()
        {
            UIMainMenu main = StartMenu();
            main.GotoQuickMatch();
            UIQuickMatchMenu quickMatch = Menu<UIQuickMatchMenu>("QuickMatch");
            Assert.Equal(DatabaseManager.Instance.GetUnlockedTeams().Count, quickMatch.team1Select.GetComponentsInChildren<UITeamSelectRow>().Length);
            PickTeam(quickMatch.team1Select, "Argentina");
            PickTeam(quickMatch.team2Select, "Italy");
            quickMatch.NextGameTime();
            Assert.Equal(quickMatch.availableGameTimes[1].ToString(), quickMatch.gameTimeLabel.text);

            // Back to the main menu and in again: team 1 is still Argentina, on the list's reused first row.
            quickMatch.ShowPrevMenu();
            EngineLoop.RunFrames(30);
            main.GotoQuickMatch();
            PickTeam(quickMatch.team2Select, "Italy");
            quickMatch.ShowNextMenu();
            Assert.Equal(GameMode.EMode.QuickMatch, GameMode.mode);
            Assert.Equal("Argentina", TeamManager.Instance.HomeTeam.Info.name);
            Assert.Equal("Italy", TeamManager.Instance.AwayTeam.Info.name);
            Assert.True(TeamManager.Instance.HomeTeam.IsPlayerControlled);
            Assert.Equal(quickMatch.availableGameTimes[1], QuickGameManager.gameTimeRealMinutes);
            Assert.Equal(1, PlayerPrefs.GetInt("quickmatch_game_time", 0));
        }

        /// <summary>
        /// Squad: both teams are shown, a formation is chosen and the field follows it, two players
        /// are swapped (a banned one is refused), and Ready loads the game scene.
        /// </summary>
        [Fact]
        public void SquadShowsBothTeamsChangesTheFormationSwapsAndStartsTheMatch()
        {
            UISquadMenu squad = GotoSquad();
            Assert.Equal("SPAIN VS ITALY", squad.header.text);
            Assert.Equal("Italy", squad.labelOpposition.text);
            squad.ToggleTeam();
            Assert.Equal("Spain", squad.labelOpposition.text);
            Assert.False(squad.buttonSwap.activeSelf || squad.formationSelect.spinner.arrowRight.activeSelf);
            squad.ToggleTeam();
            Assert.True(squad.buttonSwap.activeSelf && squad.formationSelect.spinner.arrowRight.activeSelf);

            FullTeamData spain = TeamManager.Instance.HomeTeam.Info;
            EFormationType before = spain.selectedFormation;
            squad.formationSelect.spinner.SpinRight();
            Assert.NotEqual(before, spain.selectedFormation);
            foreach (UIFormationFieldCard card in squad.formationField.cards)
                Assert.Equal(card.playerData.DynamicInfo.CurrentPosition.ToString(), card.transform.parent.name);

            EngineLoop.RunFrame();
            UIPlayerSelectRow[] rows = squad.playerSelect.GetComponentsInChildren<UIPlayerSelectRow>();
            PlayerData starter = System.Array.Find(rows, r => r.playerData.DynamicInfo.CurrentPosition == EFormationPosition.CF || r.playerData.DynamicInfo.CurrentPosition == EFormationPosition.LCF).playerData;
            PlayerData[] benched = System.Array.ConvertAll(System.Array.FindAll(rows, r => r.playerData.DynamicInfo.CurrentPosition == EFormationPosition.Benched), r => r.playerData);
            EFormationPosition position = starter.DynamicInfo.CurrentPosition;
            // A benched player's row shows the position he plays best.
            Assert.Equal(benched[1].BestPosition.ToString(), System.Array.Find(rows, r => r.playerData == benched[1]).labelPosition.text);

            // Swap switched on before any pick: the first pick only selects the player.
            squad.ToggleSwap();
            Select(squad, starter);
            Assert.Equal(position, starter.DynamicInfo.CurrentPosition);
            squad.ToggleSwap();

            benched[0].DynamicInfo.ReceivedCard(FoulCheck.ECardType.RedCard);
            Select(squad, starter);
            squad.ToggleSwap();
            Select(squad, benched[0]);
            Assert.Equal(position, starter.DynamicInfo.CurrentPosition);
            Assert.True(squad.swapIconActive.activeSelf);

            Select(squad, benched[1]);
            Assert.Equal(EFormationPosition.Benched, starter.DynamicInfo.CurrentPosition);
            Assert.Equal(position, benched[1].DynamicInfo.CurrentPosition);
            Assert.False(squad.swapIconActive.activeSelf);

            squad.ReadyForMatch();
            Assert.True(RunUntil(() => EngineLoop.LoadedSceneName == "Game" && GameSession.Exists(), 100));
            Assert.True(Frames(() => TeamManager.Instance.HomeTeam.AllFieldPlayers != null && TeamManager.Instance.HomeTeam.AllFieldPlayers.Exists(p => p.Info == benched[1]), 100));
        }

        /// <summary>A formation row may list an alternative position; it keeps the row's pitch index.</summary>
        [Fact]
        public void AFormationRowWithAnAlternativePositionKeepsItsPitchIndex()
        {
            FormationData data = new FormationData();
            typeof(FormationData).GetProperty("positions").SetValue(data, "LB,LCB,RCB,RB,LM/LW,LCM,RCM,RM/RW,LCF,RCF,GK");
            Assert.Equal(11, data.Indices.Count);
            Assert.Equal(2, data.MaxColumns);
            int pitchIndex;
            Assert.True(new FormationDataHandler(data).FindPitchIndex(EFormationPosition.RW, out pitchIndex));
            Assert.Equal(7, pitchIndex);
        }

        /// <summary>A click on the player's row of the squad list.</summary>
        private static void Select(UISquadMenu squad, PlayerData player)
        {
            System.Array.Find(squad.playerSelect.GetComponentsInChildren<UIPlayerSelectRow>(), r => r.playerData == player).Select();
        }
    
        /// <summary>
        /// Full time: the outro shows the match's statistics; Close leaves for the menu scene, whose
        /// splash leads to the main menu with a new database and team manager.
        /// </summary>
        [Fact]
        public void FullTimeOutroShowsTheStatisticsAndCloseReturnsToAFreshMainMenu()
        {
            StartMatch(1);
            DatabaseManager database = DatabaseManager.Instance;
            TeamManager teamManager = TeamManager.Instance;
            UIOutroMenu outro = Menu<UIOutroMenu>("IngameMenus/Outro");
            Assert.True(Frames(() => outro.gameObject.activeSelf, 15000));
            EngineLoop.RunFrames(90);

            GameStatistics home = GameSession.Stats.GetTeamStats(teamManager.HomeTeam);
            GameStatistics away = GameSession.Stats.GetTeamStats(teamManager.AwayTeam);
            System.Collections.Generic.List<string> rows = new System.Collections.Generic.List<string>();
            foreach (UIOutroInfoRow row in outro.parent.GetComponentsInChildren<UIOutroInfoRow>())
                rows.Add(row.labelHeader.text + " " + row.labelHomeTeamInfo.text + " " + row.labelAwayTeamInfo.text);
            Assert.Contains("Goals " + home.Goals + " " + away.Goals, rows);
            Assert.Contains("Possession " + home.Possession + "% " + away.Possession + "%", rows);
            Assert.Contains("Attempts " + home.Attempts + " " + away.Attempts, rows);
            Assert.Contains("Fouls " + home.FoulsConceded + " " + away.FoulsConceded, rows);
            Assert.Contains("Bookings " + home.Bookings + " " + away.Bookings, rows);
            Assert.Contains("Red cards " + home.SendingsOff + " " + away.SendingsOff, rows);

            outro.Close();
            Assert.True(RunUntil(() => EngineLoop.LoadedSceneName == "Menu" && Host.Commands.Find("MainMenu") != null && Host.Commands.Find("MainMenu").activeSelf && TutorialGameManager.HasInstance, 300));
            Assert.True(DatabaseManager.Instance != database && TeamManager.Instance != teamManager);
            Assert.NotEmpty(DatabaseManager.Instance.GetUnlockedTeams());
        }

        /// <summary>
        /// Camera zoom in the main menu's bottom menu: SpinRight and SpinLeft change it and keep
        /// it, and the match camera zooms to it.
        /// </summary>
        [Fact]
        public void CameraZoomIsChosenKeptAndUsedByTheMatchCamera()
        {
            UIMainMenu main = StartMenu();
            main.ShowBottomMenu();
            UICameraZoomSelect zoom = Menu<UICameraZoomSelect>("CameraZoom");
            Assert.Equal("Normal", zoom.labelText.text);
            zoom.SpinLeft();
            Assert.Equal("Near", zoom.labelText.text);
            zoom.SpinRight();
            zoom.SpinRight();
            Assert.Equal("Far", zoom.labelText.text);
            Assert.Equal(2, PlayerPrefs.GetInt("camera_zoom_index", 1));

            main.ShowPlayMenu();
            main.GotoQuickMatch();
            Menu<UIQuickMatchMenu>("QuickMatch").ShowNextMenu();
            Menu<UISquadMenu>("Squad").ReadyForMatch();
            Assert.True(RunUntil(() => EngineLoop.LoadedSceneName == "Game" && GameSession.Exists(), 100));
            Assert.True(Frames(() => GameSession.SequenceOverseer.GetActiveSequenceType() == ESequenceType.KickOff, 3000));
            // The AI team, never shown on the squad screen, lines up too.
            Assert.Equal(10, TeamManager.Instance.AwayTeam.FieldPlayers.Count);
            EngineLoop.RunFrames(60);
            Assert.Equal(GameSettings.Current.cameraZoom[2].zoom, Camera.main.GetComponent<tk2dCamera>().ZoomFactor, 3);
        }
    }
}
