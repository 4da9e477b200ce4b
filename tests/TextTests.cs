/*
 * Checks that game objects show their English texts: team names are looked up through teamname
 * keys, and the goal banner is built from a live match's players. The second test starts the host
 * and runs a match command. It then waits for the home squad, builds the banner's UI objects on
 * the engine loop and only then calls Setup.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Texts from the shipped English language file, as the game code shows them.</summary>
    public class TextTests : EngineTest
    {
        [Fact]
        public void TeamNameComesFromItsTeamnameKey()
        {
            // " XI" teams share their nation's key; a name without a key shows as "E: " + key.
            Assert.Equal("Netherlands XI", new TeamData { name = "Netherlands XI" }.GetTranslatedName());
            Assert.Equal("E: teamname.Atlantis", new TeamData { name = "Atlantis" }.GetTranslatedName());
        }

        [Fact]
        public void GoalMessageShowsTheScorerAndTheAssistFormat()
        {
            Host.Program.Start();
            StringWriter output = new StringWriter();
            Host.Commands.Run(new StringReader("match France Germany\n"), output);
            // Waits until the session, the team manager and a home team with at least two field
            // players all exist. The host's command output is the failure message, so a failed
            // wait shows what the host printed.
            Assert.True(RunUntil(() => GameSession.Exists() && TeamManager.HasInstance && TeamManager.Instance.HomeTeam != null
                && TeamManager.Instance.HomeTeam.AllFieldPlayers != null && TeamManager.Instance.HomeTeam.AllFieldPlayers.Count > 1), output.ToString());
            Player scorer = TeamManager.Instance.HomeTeam.AllFieldPlayers[0];
            Player assist = TeamManager.Instance.HomeTeam.AllFieldPlayers[1];

            UIGoalScore goal = null;
            // The banner and its three labels are created inside EngineLoop.Build before Setup
            // runs, so every label that Setup writes is already assigned.
            EngineLoop.Build(() =>
            {
                goal = new GameObject("GoalScore").AddComponent<UIGoalScore>();
                goal.labelHeader = new GameObject("Header").AddComponent<Text>();
                goal.labelPlayerName = new GameObject("Name").AddComponent<Text>();
                goal.labelInfo = new GameObject("Info").AddComponent<Text>();
            });
            goal.Setup(scorer, assist);

            // Setup is expected to write the scorer's full name in capitals, and the assist's full
            // name in capitals after an "ASSIST: " prefix.
            Assert.Equal(scorer.Info.GetFullName(true).ToUpper(), goal.labelPlayerName.text);
            Assert.Equal("ASSIST: " + assist.Info.GetFullName(true).ToUpper(), goal.labelInfo.text);
        }
    }
}
