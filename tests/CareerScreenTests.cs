using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The career jobs from the Host start through the career screens' own methods (their buttons):
    /// the main menu's cups, the new career screen, the load career popup, the career hub with its
    /// panels, and the career match.
    /// </summary>
    public class CareerScreenTests : EngineTest, System.IDisposable
    {
        private const int Win = 1;
        private const int Loss = 3;

        private const string Menus = "Canvas/MenuRoot/Menus/";

        /// <summary>No career is left running for the tests that follow.</summary>
        public new void Dispose()
        {
            CareerManager.EndCareer();
            GameMode.mode = default(GameMode.EMode);
            base.Dispose();
        }

        private static T Find<T>(string path) where T : Component
        {
            GameObject go = Host.Commands.Find(Menus + path);
            Assert.True(go != null, "no object " + path);
            return go.GetComponent<T>();
        }

        private static string Label(string path)
        {
            return Find<Text>(path).text;
        }

        private static bool Shown(string path)
        {
            return Host.Commands.Find(Menus + path).activeInHierarchy;
        }

        private static UIMainMenu MainMenu { get { return Find<UIMainMenu>("MainMenu"); } }
        private static UINewCareer NewCareerMenu { get { return Find<UINewCareer>("NewCareer"); } }
        private static UICareerMenu Hub { get { return Find<UICareerMenu>("Career"); } }
        private static UILoadCareerPopup LoadPopup { get { return Find<UILoadCareerPopup>("LoadCareerPopup"); } }

        /// <summary>The Host start: the splash until the main menu is up.</summary>
        private static void Start()
        {
            Host.Program.Start();
            Assert.True(RunUntil(() => Host.Commands.Find(Menus + "MainMenu") != null && Shown("MainMenu"), 300));
        }

        /// <summary>The app closed and started again on the same data folder.</summary>
        private static void Restart()
        {
            CareerManager.EndCareer();
            EngineLoop.Reset();
            Start();
        }

        /// <summary>The new career screen: the team picked in its list, then next (through the loading overlay).</summary>
        private static void StartCareer(string teamName)
        {
            foreach (UITeamSelectRow row in NewCareerMenu.teamSelect.GetComponentsInChildren<UITeamSelectRow>(true))
            {
                if (row.teamData.name == teamName)
                    row.Select();
            }
            NewCareerMenu.ShowNextMenu();
            Assert.True(RunUntil(() => Shown("Career") && !Shown("NewCareer"), 100));
        }

        private static List<string> Rows(string parentPath, string label)
        {
            List<string> texts = new List<string>();
            foreach (Text text in Host.Commands.Find(Menus + parentPath).GetComponentsInChildren<Text>(false))
            {
                if (text.gameObject.name == label)
                    texts.Add(text.text);
            }
            return texts;
        }

        /// <summary>Runs frames (without waiting real time) until the condition holds.</summary>
        private static bool Frames(System.Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                EngineLoop.RunFrame();
            return condition();
        }

        private static UILoadCareerRow PopupRow(int index)
        {
            return LoadPopup.rows[index];
        }

        /// <summary>
        /// With no save a cup opens the new career screen (Russia's header for Russia); a team picked
        /// there starts the career and the hub shows it: the team, the next match, the group's table and
        /// the player's fixtures. Back leaves for the main menu; the cup then lists the save in the load
        /// popup, with the other rows as new career slots.
        /// </summary>
        [Fact]
        public void ACupStartsANewCareerOrListsItsSaves()
        {
            Start();
            MainMenu.GotoRussiaCup();
            Assert.True(RunUntil(() => Shown("NewCareer") && !Shown("MainMenu"), 60));
            Assert.Equal("New Career - Russia 2018", Label("NewCareer/Header"));
            NewCareerMenu.ShowPrevMenu();
            Assert.True(RunUntil(() => Shown("MainMenu") && !Shown("NewCareer"), 60));

            MainMenu.GotoFranceCup();
            Assert.True(RunUntil(() => Shown("NewCareer"), 60));
            Assert.Equal("New Career - France 2016", Label("NewCareer/Header"));
            StartCareer("Germany");
            Assert.Equal("GERMANY", Label("NewCareer/TeamInfo/Name"));
            Assert.Equal("Career - France 2016", Label("Career/Header"));
            Assert.Equal("GERMANY", Label("Career/PlayerTeam/Name"));
            Assert.Equal("Next match - Group Stage", Label("Career/NextMatch/Name"));
            List<string> table = Rows("Career/Standings/League", "Name");
            Assert.Equal(4, table.Count);
            Assert.Contains("Germany", table);
            Assert.Contains(Label("Career/NextMatch/NickName"), table);
            Assert.Equal(new[] { "-", "-", "-" }, Rows("Career/Results/Rows", "Result"));
            Assert.False(Shown("Career/WeekResults") || Shown("Career/WeekNews") || Shown("Career/End"));

            Hub.ShowPrevMenu();
            Assert.False(CareerManager.InCareer);
            Assert.True(RunUntil(() => Shown("MainMenu") && !Shown("Career"), 60));

            MainMenu.GotoFranceCup();
            Assert.True(Shown("LoadCareerPopup"));
            Assert.Equal("Germany - " + DatabaseManager.Instance.GetGameSaves(1)[0].competitionName, PopupRow(0).labelTitle.text);
            Assert.True(PopupRow(0).loadContent.activeSelf);
            Assert.True(PopupRow(1).newContent.activeSelf && !PopupRow(1).loadContent.activeSelf);
        }

        /// <summary>
        /// The load popup: remove asks first (no keeps the save, yes removes it and the rows move up);
        /// load switches to the chosen save and the hub shows it; a new career slot opens the new
        /// career screen.
        /// </summary>
        [Fact]
        public void ThePopupLoadsAndRemovesSavesWithConfirmation()
        {
            Start();
            MainMenu.GotoFranceCup();
            StartCareer("Germany");
            Hub.ShowPrevMenu();
            MainMenu.GotoFranceCup();
            PopupRow(1).DoLoadOrNewAction();
            Assert.False(Shown("LoadCareerPopup"));
            Assert.True(RunUntil(() => Shown("NewCareer"), 60));
            StartCareer("Spain");
            Hub.ShowPrevMenu();
            Assert.True(RunUntil(() => Shown("MainMenu"), 60));

            MainMenu.GotoFranceCup();
            Assert.StartsWith("Germany - ", PopupRow(0).labelTitle.text);
            Assert.StartsWith("Spain - ", PopupRow(1).labelTitle.text);
            UIPopup confirm = UIPopup.GetPopup();
            PopupRow(1).DoRemoveAction();
            Assert.False(Shown("LoadCareerPopup"));
            Assert.Equal("Remove the saved career " + PopupRow(1).labelTitle.text + "?", confirm.labelBody.text);
            confirm.DoNo();
            Assert.True(Shown("LoadCareerPopup"));
            Assert.Equal(2, DatabaseManager.Instance.GetGameSaves(1).Count);
            PopupRow(1).DoRemoveAction();
            confirm.DoYes();
            Assert.True(Shown("LoadCareerPopup"));
            Assert.Single(DatabaseManager.Instance.GetGameSaves(1));
            Assert.True(PopupRow(1).newContent.activeSelf);

            PopupRow(0).DoLoadOrNewAction();
            Assert.True(RunUntil(() => Shown("Career"), 60));
            Assert.Equal("GERMANY", Label("Career/PlayerTeam/Name"));
            Assert.Contains("Germany", Rows("Career/Standings/League", "Name"));
        }

        /// <summary>
        /// A match cut off (the app closed after the squad screen started it, with part of its
        /// result written): the next load, here of another save, restores the copy made before the
        /// match.
        /// </summary>
        [Fact]
        public void ASaveCutOffInAMatchIsRestoredFromItsBackup()
        {
            Start();
            MainMenu.GotoFranceCup();
            StartCareer("Spain");
            Hub.ShowPrevMenu();
            Assert.True(RunUntil(() => !Shown("Career"), 60));
            MainMenu.GotoFranceCup();
            PopupRow(1).DoLoadOrNewAction();
            Assert.True(RunUntil(() => Shown("NewCareer"), 60));
            StartCareer("Germany");
            Hub.ShowNextMenu();
            Assert.True(RunUntil(() => Shown("Squad"), 60));
            Find<UISquadMenu>("Squad").ReadyForMatch();
            CareerManager.SkipMatch(Win);
            Assert.NotEqual("-", CareerManager.GetPlayerMatch().GetScoreAsString(false));

            Restart();
            MainMenu.GotoFranceCup();
            PopupRow(0).DoLoadOrNewAction();
            Assert.True(RunUntil(() => Shown("Career"), 60));
            Assert.Equal("SPAIN", Label("Career/PlayerTeam/Name"));
            Hub.ShowPrevMenu();
            Assert.True(RunUntil(() => !Shown("Career"), 60));
            MainMenu.GotoFranceCup();
            PopupRow(1).DoLoadOrNewAction();
            Assert.True(RunUntil(() => Shown("Career"), 60));
            Assert.Equal("GERMANY", Label("Career/PlayerTeam/Name"));
            Assert.Equal(new[] { "-", "-", "-" }, Rows("Career/Results/Rows", "Result"));
            Assert.True(DatabaseManager.Instance.HasModificationedEnded(DatabaseManager.Instance.GetLastLoadedGameSave()));
        }

        /// <summary>
        /// The hub's Simulate buttons play the player's match with the chosen outcome and go to the
        /// next week: the week's results show once (not again when the hub opens later that week), then
        /// the news. A win and a loss show in the group's table.
        /// </summary>
        [Fact]
        public void SimulateSkipsAMatchAndTheWeeksResultsShowOnce()
        {
            Start();
            MainMenu.GotoFranceCup();
            StartCareer("Germany");
            Hub.Simulate(Win);
            Assert.True(Shown("Career/WeekResults"));
            List<string> homes = Rows("Career/WeekResults/Rows", "Home");
            List<string> aways = Rows("Career/WeekResults/Rows", "Away");
            Assert.Equal(12, homes.Count);
            int game = homes.Contains("Germany") ? homes.IndexOf("Germany") : aways.IndexOf("Germany");
            string[] score = Rows("Career/WeekResults/Rows", "Result")[game].Split(" - ");
            Assert.True(homes[game] == "Germany" ? int.Parse(score[0]) > int.Parse(score[1]) : int.Parse(score[1]) > int.Parse(score[0]));
            Assert.False(Shown("Career/WeekNews"));

            Find<UIWeekResults>("Career/WeekResults").Close();
            EngineLoop.RunFrames(3);
            Assert.False(Shown("Career/WeekResults"));
            Hub.ShowNextMenu();
            Find<UISquadMenu>("Squad").ShowPrevMenu();
            Assert.True(RunUntil(() => Shown("Career"), 60));
            Assert.False(Shown("Career/WeekResults"));

            Hub.Simulate(Loss);
            EngineLoop.RunFrames(2);
            // Six groups and four cup rounds, however often the hub has been set up.
            Assert.Equal(10, Find<UISpinner>("Career/Standings/Spinner").numItems);
            int row = Rows("Career/Standings/League", "Name").IndexOf("Germany");
            Assert.Equal("2", Rows("Career/Standings/League", "Played")[row]);
            Assert.Equal("1", Rows("Career/Standings/League", "Won")[row]);
            Assert.Equal("1", Rows("Career/Standings/League", "Lost")[row]);
            Assert.Equal("3", Rows("Career/Standings/League", "Points")[row]);
        }

        /// <summary>
        /// The end of the cup: all matches won, the hub shows the end panel (won), no next match, and
        /// the news of the win, the Russia 2018 cup and the classic team; all lost, the end panel tells where the run ended.
        /// </summary>
        [Fact]
        public void TheEndOfTheCupShowsWonOrLostAndAWinUnlocks()
        {
            Start();
            MainMenu.GotoFranceCup();
            StartCareer("Germany");
            while (CareerManager.GetPlayerMatch() != null)
            {
                Hub.Simulate(Win);
                Find<UIWeekResults>("Career/WeekResults").Close();
                EngineLoop.RunFrames(2);
            }
            Assert.True(Shown("Career/End"));
            Assert.Equal("Champions! You won the Final.", Label("Career/End/Info"));
            Assert.False(Shown("Career/NextMatch") || Shown("Career/ButtonNext"));
            Assert.True(Shown("Career/WeekNews"));
            string news = Label("Career/WeekNews/News");
            Assert.Contains("Your team has won the cup in France!", news);
            Assert.Contains("A new cup is unlocked: Russia 2018!", news);
            Assert.Contains("Classic team unlocked: ", news);

            Hub.ShowPrevMenu();
            MainMenu.GotoFranceCup();
            PopupRow(1).DoLoadOrNewAction();
            StartCareer("Spain");
            for (int i = 0; i < 3; i++)
            {
                Hub.Simulate(Loss);
                Find<UIWeekResults>("Career/WeekResults").Close();
                EngineLoop.RunFrames(2);
            }
            Assert.True(Shown("Career/End"));
            Assert.Equal("Your cup run ended in the Group Stage.", Label("Career/End/Info"));
            Assert.Contains("Your team is out of the cup in France.", Label("Career/WeekNews/News"));
        }

        /// <summary>From the hub: the squad screen, then the match loads with the career game manager.</summary>
        private static void StartCareerMatch()
        {
            Hub.ShowNextMenu();
            Assert.True(RunUntil(() => Shown("Squad"), 60));
            UISquadMenu squad = Find<UISquadMenu>("Squad");
            // A look at the opponent and back: only the squad screen places a team's players, and the
            // AI team is placed nowhere else yet.
            squad.ToggleTeam();
            squad.ToggleTeam();
            // Both teams under AI, so the match plays itself (on one seed, whatever ran before).
            TeamManager.Instance.PlayerTeamUnderAIControl = true;
            Random.InitState(1);
            squad.ReadyForMatch();
            Assert.True(Frames(() => EngineLoop.LoadedSceneName == "Game" && GameSession.Exists() && GameSession.State == EGameState.FirstPeriodStarted, 20000), EngineLoop.LoadedSceneName + " " + (GameSession.Exists() ? GameSession.State + " " + GameSession.SequenceOverseer.GetActiveSequenceType() : "no session"));
        }

        /// <summary>After the outro its close button ends the match; the menu scene opens the hub.</summary>
        private static void FinishCareerMatch(int maxFrames)
        {
            Assert.True(Frames(() => GameSession.State == EGameState.GameOver, maxFrames), GameSession.State + ", minute " + GameSession.GameTimeMinutes + ", " + GameSession.SequenceOverseer.GetActiveSequenceType());
            UIOutroMenu outro = Host.Commands.Find("IngameMenus/Outro").GetComponent<UIOutroMenu>();
            Assert.True(Frames(() => outro.gameObject.activeSelf, 3000));
            outro.Close(false, 0f);
            Assert.True(Frames(() => EngineLoop.LoadedSceneName == "Menu" && Host.Commands.Find(Menus + "Career") != null && Shown("Career"), 600));
        }

        /// <summary>
        /// The career match: the squad screen starts it with the week's weather (forced on); at full
        /// time the starters' records and the season's summary count the match, PlayerMatchOver and
        /// NextRound run, the hub opens on the next week with the match's
        /// score in the player's results and in the week's results.
        /// </summary>
        [Fact]
        public void TheCareerMatchIsPlayedWithTheWeeksWeatherAndTheHubShowsItsResult()
        {
            WeatherManager.ForceWeatherOn = true;
            try
            {
                Start();
                MainMenu.GotoFranceCup();
                StartCareer("Germany");
                string opponent = Label("Career/NextMatch/NickName");
                StartCareerMatch();
                Assert.Equal(1, WeatherManager.WeatherId);
                Assert.Equal(0.85f, WeatherManager.FrictionFactor);
                Team germany = TeamManager.Instance.PlayerControlledTeam;
                Assert.Equal("Germany", germany.Info.name);
                int starter = germany.AllFieldPlayers[0].Info.id;

                FinishCareerMatch(60000);
                Assert.Equal(1, PlayerRecordData.LoadOrCreate(starter).matchesPlayed);
                Assert.Equal(1, CareerManager.PlayerData.SummaryData.matchesPlayed);
                MatchUp played = CareerManager.GetRound(1, 1).PlayerMatch;
                Assert.NotEqual("-", played.GetScoreAsString(false));
                Assert.Equal(played.GetScoreAsString(true), Rows("Career/Results/Rows", "Result")[0]);
                Assert.Equal(2, CareerManager.PlayerData.weekNumber);
                Assert.True(Shown("Career/WeekResults"));
                Assert.Contains(played.GetScoreAsString(true), Rows("Career/WeekResults/Rows", "Result"));
                Assert.NotEqual(opponent, Label("Career/NextMatch/NickName"));
            }
            finally
            {
                WeatherManager.ForceWeatherOn = false;
            }
        }

        /// <summary>
        /// A cup tie (the round of 16, reached by simulating the group) level at the end of the second
        /// half goes to extra time and, still level, to penalties; the hub's week results then show the tie
        /// with its shoot-out score. The halves are ended at their kick-off (GameSession.TriggerEndHalf) while the
        /// score is 0 - 0.
        /// </summary>
        [Fact]
        public void ALevelCupTieGoesToExtraTimeAndPenalties()
        {
            Start();
            MainMenu.GotoFranceCup();
            StartCareer("Germany");
            for (int i = 0; i < 3; i++)
            {
                Hub.Simulate(Win);
                Find<UIWeekResults>("Career/WeekResults").Close();
                EngineLoop.RunFrames(2);
            }
            Assert.Equal("Next match - Round of 16", Label("Career/NextMatch/Name"));
            StartCareerMatch();

            List<EGamePeriod> periods = new List<EGamePeriod>();
            foreach (EGameState started in new[] { EGameState.FirstPeriodStarted, EGameState.SecondPeriodStarted, EGameState.FirstOvertimePeriodStarted, EGameState.SecondOvertimePeriodStarted })
            {
                Assert.True(Frames(() => GameSession.State == started, 20000), started + " not reached: " + GameSession.State);
                Assert.Equal(0, GameSession.Stats.GetGoalCount(TeamManager.Instance.HomeTeam) + GameSession.Stats.GetGoalCount(TeamManager.Instance.AwayTeam));
                GameSession.TriggerEndHalf();
                periods.Add(GameSession.Period);
            }
            Assert.Equal(new[] { EGamePeriod.Second, EGamePeriod.FirstOvertime, EGamePeriod.SecondOvertime, EGamePeriod.Penalties }, periods);
            Assert.True(GameSession.IsInPenaltyShootout);

            FinishCareerMatch(60000);
            MatchUp tie = CareerManager.GetCompetition(2).Fixtures.Values[0].PlayerMatch;
            Assert.Matches(@"^0 - 0 \(\d+ - \d+\)$", tie.GetScoreAsString(true));
            Assert.Contains(tie.GetScoreAsString(true), Rows("Career/WeekResults/Rows", "Result"));
        }
    }
}
