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

        private static void StartMatch()
        {
            Host.Program.Start();
            StringWriter output = new StringWriter();
            Host.Commands.Run(new StringReader("match France Germany 1\n"), output);
            Assert.Contains("loading Game", output.ToString());
            Assert.True(RunUntil(() => EngineLoop.LoadedSceneName == "Game" && GameSession.Exists(), 100));
            // Play from here on does not depend on how long the scene took to load.
            Random.InitState(3);
        }

        /// <summary>
        /// Intro line-ups, the top menu's score, clock and player on the ball, pause and resume, a
        /// substitution made in UISubstitution, the goal popup, and quit from the pause menu.
        /// </summary>
        [Fact]
        public void InTheMatchTheMenusFollowPlayAndTheirButtonsWork()
        {
            StartMatch();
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
    }
}
