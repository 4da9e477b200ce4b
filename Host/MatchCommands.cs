using System;
using System.IO;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// A quick match between two teams of the static database with both teams under AI, started as
    /// the quick match and squad menus start it, and its score and statistics.
    /// </summary>
    public static class MatchCommands
    {
        /// <summary>
        /// match &lt;home team&gt; &lt;away team&gt; [real minutes]: team names as in the database
        /// (e.g. France Germany 2). Loads the game scene; "frames" then plays it.
        /// </summary>
        [Command("match")]
        private static void Match(string argument, TextWriter output)
        {
            string[] parts = argument.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int minutes = QuickGameManager.gameTimeRealMinutes;
            if (parts.Length < 2 || (parts.Length > 2 && !int.TryParse(parts[2], out minutes)))
                throw new ArgumentException("usage: match <home team> <away team> [real minutes]");

            // The menu scene's data loader and team manager come online over the first frames; the
            // splash then shows the main menu, which starts the tutorial on the team manager.
            for (int i = 0; i < 100 && !(TeamManager.HasInstance && IsDataLoaded() && IsMainMenuShown()); i++)
                EngineLoop.RunFrame();
            if (!TeamManager.HasInstance || !IsDataLoaded())
                throw new InvalidOperationException("the menu scene has not loaded its data");

            FullTeamData home = GetTeam(parts[0]);
            FullTeamData away = GetTeam(parts[1]);

            // UIMainMenu.PreShowNextMenu: the tutorial arena behind the menu closes.
            if (TutorialGameManager.HasInstance)
                TutorialGameManager.Instance.CloseTutorial();

            // UIQuickMatchMenu.PreShowNextMenu
            GameMode.mode = GameMode.EMode.QuickMatch;
            QuickGameManager.gameTimeRealMinutes = minutes;
            home.GetPlayers(false, false);
            away.GetPlayers(false, false);
            TeamManager.Instance.SetupQuickMatch(home, away, true);
            TeamManager.Instance.PlayerTeamUnderAIControl = true;

            // UISquadMenu.ShowTeam, for both teams (ToggleTeam): the players take their formation slots.
            foreach (Team team in new Team[] { TeamManager.Instance.HomeTeam, TeamManager.Instance.AwayTeam })
                FormationDataHandler.UpdateTeamPlayers(team.Info, team.IsPlayerControlled, team.Info.selectedFormation);

            // UISquadMenu.StartMatch
            GameSession.Release();
            TeamManager.Instance.PrepareForGame();
            TeamFormationData.ClearCache();
            LoadingScene.LoadLevel(Scenes.GameSceneName, string.Empty, null, delegate { GameMode.StartGame(); });

            output.WriteLine("match " + home.name + " - " + away.name + ", " + minutes + " real minutes; loading " + Scenes.GameSceneName);
        }

        /// <summary>stats: state, clock, running sequence, score and the statistics of both teams.</summary>
        [Command("stats")]
        private static void Stats(string argument, TextWriter output)
        {
            if (!GameSession.Exists() || !TeamManager.HasInstance)
            {
                output.WriteLine("no match");
                return;
            }
            ESequenceType? sequence = GameSession.SequenceOverseer.GetActiveSequenceType();
            output.WriteLine(string.Format("state {0}, period {1}, minute {2}, sequence {3}", GameSession.State, GameSession.Period, GameSession.GameTimeMinutes, sequence.HasValue ? sequence.Value.ToString() : "none"));
            Team home = TeamManager.Instance.HomeTeam;
            Team away = TeamManager.Instance.AwayTeam;
            output.WriteLine(string.Format("{0} {1} - {2} {3}", home.Info.name, GameSession.Stats.GetGoalCount(home), GameSession.Stats.GetGoalCount(away), away.Info.name));
            WriteTeam(output, home);
            WriteTeam(output, away);
        }

        private static void WriteTeam(TextWriter output, Team team)
        {
            GameStatistics stats = GameSession.Stats.GetTeamStats(team);
            output.WriteLine(string.Format("{0}: goals {1}, attempts {2}, on target {3}, possession {4}%, corners {5}, fouls {6}, bookings {7}, sendings off {8}, left side {9}",
                team.Info.name, stats.Goals, stats.Attempts, stats.OnTarget, stats.Possession, stats.Corners, stats.FoulsConceded, stats.Bookings, stats.SendingsOff, team.IsLeftSide));
        }

        private static bool IsMainMenuShown()
        {
            GameObject mainMenu = Commands.Find("MainMenu");
            return mainMenu != null && mainMenu.activeInHierarchy;
        }

        private static bool IsDataLoaded()
        {
            foreach (GameObject go in EngineLoop.Objects)
            {
                DataLoader loader = go.GetComponent<DataLoader>();
                if (loader != null)
                    return loader.isReady;
            }
            return false;
        }

        private static FullTeamData GetTeam(string name)
        {
            TeamData team = DatabaseManager.Instance.GetTeam(name);
            if (team == null)
                throw new ArgumentException("no team " + name);
            return team.GetFullTeamData();
        }
    }
}
