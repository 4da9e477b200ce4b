/*
 * Starts the game's database objects from the Host, as the menu scene does, and checks them across
 * simulated restarts. StartGame builds them and runs one frame. Restart resets the engine and
 * builds them again on the same data path. NewCareer writes a career for a team into whichever
 * game save is selected.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The database jobs, through DatabaseManager as the game calls it, on the menu scene's data objects.</summary>
    public class DatabaseTests : EngineTest
    {
        private DataLoader m_loader;

        private void StartGame()
        {
            EngineLoop.Build(() => m_loader = Host.DatabaseObjects.Build());
            EngineLoop.RunFrame();
        }

        private void Restart()
        {
            // Reset drops the scene but leaves the database files under m_dataPath, as a restart
            // of the game would.
            EngineLoop.Reset();
            StartGame();
        }

        private static CareerPlayerData NewCareer(int teamId)
        {
            FullTeamData team = DatabaseManager.Instance.GetFullTeamData(teamId);
            CareerPlayerData career = new CareerPlayerData(1, team.name);
            career.AssignTeam(new PlayerTeam(team));
            DatabaseManager.Instance.CreateInitialCareerData(career);
            return career;
        }

        [Fact]
        public void FirstStartMakesTheDatabasesLoadsTheDefaultSettingsAndUnlocksTheStartingTeams()
        {
            StartGame();

            Assert.True(m_loader.isReady);
            foreach (string name in new string[] { "StaticDB", "DynamicDB", "LifetimeDB", "MultiplayerDB" })
            {
                // Each database is written to the data path as a .bytes file.
                Assert.True(File.Exists(Path.Combine(m_dataPath, name + ".bytes")), name);
            }
            Assert.Same(m_loader.gameSettings.GetSettings("default"), GameSettings.Current);
            Assert.Equal(3, GameSettings.Current.cameraZoom.Count);
            // 24 teams are unlocked at the first start, and team 101 is not one of them.
            Assert.Equal(24, DatabaseManager.Instance.GetUnlockedTeams().Count);
            Assert.False(DatabaseManager.Instance.IsTeamUnlocked(101));
        }

        [Fact]
        public void GameSavesAreListedSwitchedRestoredFromTheBackupAfterAnInterruptedMatchAndRemoved()
        {
            StartGame();
            DatabaseManager db = DatabaseManager.Instance;
            GameSaveInfo france = new GameSaveInfo() { teamName = "France", startCompetitionId = 1 };
            GameSaveInfo spain = new GameSaveInfo() { teamName = "Spain", startCompetitionId = 1 };
            db.AddGameSave(france);
            db.AddGameSave(spain);
            Assert.True(db.HasGameSavesFor(1));
            Assert.False(db.HasGameSavesFor(6));
            // Saves are listed per start competition: both are for 1, none for 6.
            Assert.Equal(2, db.GetGameSaves(1).Count);

            db.SelectGameSaveDB(france);
            NewCareer(1);
            db.SwitchGameSaveDB(france, spain);
            NewCareer(3);
            // Switching keeps each slot's career apart: France's comes back with its own team name
            // and becomes the last loaded save.
            db.SwitchGameSaveDB(spain, france);
            Assert.Equal("France", db.LoadPlayerData().teamName);
            Assert.Equal(france.id, db.GetLastLoadedGameSave().id);

            // The match starts and changes the save, then the game stops before GameModificationEnd.
            db.GameModificationStart();
            // GameModificationStart keeps a backup of the save; the change to week 4 goes only
            // into the working data.
            CareerPlayerData career = db.LoadPlayerData();
            career.weekNumber = 4;
            db.UpdateObject(career);
            Restart();
            db = DatabaseManager.Instance;
            // Without GameModificationEnd the save is reported unfinished, and the backup brings
            // week 0 back.
            Assert.False(db.HasModificationedEnded(france));
            Assert.True(db.LoadBackupSave());
            Assert.Equal(0, db.LoadPlayerData().weekNumber);

            db.RemoveGameSave(spain);
            Assert.Single(db.GetGameSaves(1));
            // Removing a save also deletes its gamesave_<id>.bytes file.
            Assert.False(File.Exists(Path.Combine(m_dataPath, "gamesave_" + spain.id + ".bytes")));
        }

        [Fact]
        public void UnlocksAreKeptInTheLifetimeDatabaseAcrossARestart()
        {
            StartGame();
            CompetitionData neededCompetition;
            Assert.False(DatabaseManager.Instance.IsCompetitionUnlocked(6, out neededCompetition));
            // Unlocking the competition named by the out value is enough for 6 to count as
            // unlocked after the restart.
            DatabaseManager.Instance.UnlockCompetition(neededCompetition.id);
            DatabaseManager.Instance.UnlockTeam(101);

            Restart();
            Assert.True(DatabaseManager.Instance.IsCompetitionUnlocked(6, out neededCompetition));
            Assert.True(DatabaseManager.Instance.IsTeamUnlocked(101));
            // The start unlocks are made once only.
            Assert.Equal(25, DatabaseManager.Instance.GetUnlockedTeams().Count);
        }
    }
}
