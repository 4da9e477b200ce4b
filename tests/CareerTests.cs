/*
 * Each test starts a career from the shipped databases, drives it through the career manager and
 * checks what the database reads back: standings, fixtures, match-ups, news keys and unlocks. The
 * constructor builds a DatabaseManager holding four SimpleSQL databases, along with a DataLoader
 * and GameSettings, runs one frame, and then selects career mode and the France2016 cup. Rounds
 * advance either by PlayerMatchOver followed by NextRound, or by the simulated Skip helper.
 * Dispose ends the career and destroys the database manager before the base class resets the
 * engine and deletes the per-test data folder.
 */
using System.Collections.Generic;
using System.Linq;
using BravoRo.Competition;
using SimpleSQL;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The career jobs through CareerManager as the menus and CareerGameManager call it, on the
    /// shipped databases: Euro 2016 (competitions 1-5) and World Cup 2018 (6-10).
    /// </summary>
    public class CareerTests : EngineTest, System.IDisposable
    {
        /// <summary>
        /// Outcome codes passed through Skip to CareerSimulator.SimulaterRound;
        /// SkippingAMatchAppliesEachOutcome checks that 1, 2 and 3 land as a win, a draw and a
        /// loss.
        /// </summary>
        private const int Win = 1;
        private const int Draw = 2;
        private const int Loss = 3;

        public CareerTests()
        {
            // The base constructor has already reset the engine and pointed persistentDataPath at
            // a fresh temp folder before these objects are built.
            EngineLoop.Build(() =>
            {
                GameObject databases = new GameObject("DatabaseManager");
                DatabaseManager manager = databases.AddComponent<DatabaseManager>();
                // Only the static database is created with overwriteIfExists set; the dynamic,
                // lifetime and multiplayer databases are created with it off.
                manager.m_staticDatabase = Database("StaticDB", true);
                manager.m_dynamicDatabase = Database("DynamicDB", false);
                manager.m_lifetimeDatabase = Database("LifetimeDB", false);
                manager.m_multiplayerDatabase = Database("MultiplayerDB", false);
                DataLoader loader = new GameObject("DataLoader").AddComponent<DataLoader>();
                loader.gameSettings = new GameObject("GameSettings").AddComponent<GameSettings>();
            });
            EngineLoop.RunFrame();
            GameMode.mode = GameMode.EMode.Career;
            // France2016 is the default cup; NewCareerSetsUpTheGroupStageOfTheCup overrides it
            // before calling NewCareer.
            CareerGlobals.SelectedCupType = CareerGlobals.ECupType.France2016;
        }

        private static SimpleSQLManager Database(string name, bool overwriteIfExists)
        {
            SimpleSQLManager database = new GameObject(name).AddComponent<SimpleSQLManager>();
            database.databaseFile = Resources.Load<TextAsset>("Databases/" + name);
            database.overwriteIfExists = overwriteIfExists;
            return database;
        }

        /// <summary>
        /// Because the class re-lists System.IDisposable, this new method, not the base one, is
        /// what IDisposable.Dispose maps to; the career is ended while the database still exists,
        /// and base.Dispose then resets the engine and deletes the folder.
        /// </summary>
        public new void Dispose()
        {
            CareerManager.EndCareer();
            DatabaseManager.Destroy();
            base.Dispose();
        }

        private static DatabaseManager Db
        {
            get { return DatabaseManager.Instance; }
        }

        private static void NewCareer(int teamId = 1)
        {
            CareerManager.NewCareer(Db.GetFullTeamData(teamId));
        }

        /// <summary>
        /// Ordinary goals are registered first, then penalty goals with the flag set; Stats(1, 5)
        /// against Stats(1, 4) gives a 1-1 draw decided 5-4 on penalties.
        /// </summary>
        private static GameStatistics Stats(int goals, int penaltyGoals = 0)
        {
            GameStatistics stats = new GameStatistics(false);
            GameSimulator.RegisterGoals(stats, goals, false);
            GameSimulator.RegisterGoals(stats, penaltyGoals, true);
            return stats;
        }

        /// <summary>As UICareerMenu's simulate buttons: the chosen outcome, then the next round.</summary>
        private static void Skip(int outcome)
        {
            CareerSimulator.SimulaterRound(outcome);
        }

        private static StandingsEntry PlayerEntry(int competitionId)
        {
            // Returns null if the player's team has no entry in that competition.
            return Db.GetStandingsEntries(competitionId).Find(e => e.teamId == CareerManager.PlayerTeamId);
        }

        private static List<string> News()
        {
            return WeekNewsData.GetUnreadNews().Select(n => n.messageKey).ToList();
        }

        [Theory]
        [InlineData(CareerGlobals.ECupType.France2016, 1)]
        [InlineData(CareerGlobals.ECupType.Russia2018, 6)]
        public void NewCareerSetsUpTheGroupStageOfTheCup(CareerGlobals.ECupType cup, int firstCompetitionId)
        {
            CareerGlobals.SelectedCupType = cup;
            NewCareer(3);

            Assert.True(CareerManager.InCareer);
            Assert.Equal(firstCompetitionId, CareerManager.ActiveCompetition.CompetitionData.id);
            Assert.Equal(3, Db.LoadPlayerTeam().id);
            // With these numbers the group stage has three fixture weeks and 24 teams, so each
            // week holds 12 match-ups and every team plays once.
            Assert.Equal(3, Db.LoadFixtures(firstCompetitionId).Count);
            Assert.Equal(12, Db.LoadMatchUps(CareerManager.CurrentRoundNum, firstCompetitionId).Count);
            Assert.Equal(24, Db.GetStandingsEntries(firstCompetitionId).Count);
            Assert.NotNull(CareerManager.PlayerMatch);
            GameSaveInfo save = Db.GetLastLoadedGameSave();
            Assert.Equal(firstCompetitionId, save.startCompetitionId);
            Assert.Equal(Db.GetTeam(3).name, save.teamName);
        }

        [Fact]
        public void AWeekRegistersThePlayerResultSimulatesTheRestAndAdvances()
        {
            NewCareer();
            int week = CareerManager.CurrentRoundNum;
            // Recorded because the score string puts the home side first, so the player's 2-0
            // reads "2 - 0" at home and "0 - 2" away.
            bool home = CareerManager.PlayerMatch.MatchUpType == MatchUp.EMatchUpType.HomeTeamPC;

            // Five yellow cards in all bring a ban.
            PlayerDynamicInfo booked = CareerManager.PlayerData.Team.Players[0].DynamicInfo;
            // The five yellow cards are given before the match, and the ban is checked after
            // NextRound.
            for (int i = 0; i < 5; i++)
                booked.ReceivedCard(FoulCheck.ECardType.YellowCard);
            CareerManager.PlayerMatchOver(Stats(2), Stats(0));
            CareerManager.NextRound();

            Assert.Equal(week + 1, CareerManager.CurrentRoundNum);
            Assert.True(booked.IsBanned);
            StandingsEntry mine = PlayerEntry(1);
            // A 2-0 win gives one played, one win, three points and a goal difference of 2.
            Assert.Equal(new[] { 1, 1, 3, 2 }, new[] { mine.played, mine.wins, mine.points, mine.GoalDifference });
            List<StandingsEntry> saved = Db.GetStandingsEntries(1);
            Assert.All(saved, e => Assert.Equal(1, e.played));
            // Each goal counts once as goals for and once as goals against, so the two sums over
            // every team must match.
            Assert.Equal(saved.Sum(e => e.goalsFor), saved.Sum(e => e.goalsAgainst));
            foreach (TeamPool pool in CareerManager.ActiveCompetition.TeamPools)
            {
                List<StandingsEntry> table = pool.Standings.GetSortedStandings();
                for (int i = 1; i < table.Count; i++)
                {
                    // A comparer result of 0 or less for every adjacent pair means each pool's
                    // sorted table follows StandingsComparer's order.
                    Assert.True(new StandingsComparer().Compare(table[i - 1], table[i]) <= 0);
                }
            }
            // The week's only match-up that is not an AI match is the player's.
            MatchUp played = Db.LoadMatchUps(week, 1).Find(m => !m.IsAIMatch);
            Assert.Equal(home ? "2 - 0" : "0 - 2", played.GetScoreAsString(false));
            Assert.True(Db.LoadFixtures(1).Find(f => f.weekNum == week).roundOver);
        }

        [Fact]
        public void TheCupGoesOnWithGroupQualifiersOvertimeAndLosersOut()
        {
            NewCareer();
            // Three wins finish the three group weeks, leaving competition 2, the round of 16,
            // active with 16 teams.
            for (int i = 0; i < 3; i++)
            {
                Skip(Win);
            }

            Competition groups = CareerManager.GetCompetition(1);
            Competition roundOf16 = CareerManager.ActiveCompetition;
            Assert.Equal(2, roundOf16.CompetitionData.id);
            Assert.Equal(16, Db.CountTeamsInCompetition(2));
            foreach (TeamPool pool in groups.TeamPools)
            {
                List<StandingsEntry> table = pool.Standings.GetSortedStandings();
                Assert.True(Db.IsTeamInCompetition(table[0].teamId, 2));
                Assert.True(Db.IsTeamInCompetition(table[1].teamId, 2));
            }
            Assert.Contains("TeamNews.France2016.Progress.groupstage", News());

            MatchUp match = CareerManager.PlayerMatch;
            // Overtime is expected only in the knockout competition and only on level goals; the
            // group stage never asks for it.
            Assert.True(roundOf16.ShouldMatchGotoOvertime(match.homeTeamId, Stats(1), match.awayTeamId, Stats(1)));
            Assert.False(roundOf16.ShouldMatchGotoOvertime(match.homeTeamId, Stats(2), match.awayTeamId, Stats(1)));
            Assert.False(groups.ShouldMatchGotoOvertime(match.homeTeamId, Stats(1), match.awayTeamId, Stats(1)));

            // A 1-1 draw that the player's side wins 5-4 on penalty goals; the player's team must
            // then be in competition 3.
            CareerManager.PlayerMatchOver(Stats(1, 5), Stats(1, 4));
            CareerManager.NextRound();

            Assert.Equal(3, CareerManager.ActiveCompetition.CompetitionData.id);
            Assert.Equal(8, Db.CountTeamsInCompetition(3));
            // Round 4 is the round-of-16 week, whose winners make up the eight teams of
            // competition 3 and whose losers are out.
            foreach (MatchUp m in roundOf16.GetRound(4).MatchUps)
            {
                Assert.True(Db.IsTeamInCompetition(m.GetWinningTeam(), 3));
                Assert.False(Db.IsTeamInCompetition(m.GetLosingTeam(), 3));
            }
            Assert.True(Db.IsTeamInCompetition(CareerManager.PlayerTeamId, 3));
            Assert.Contains("TeamNews.France2016.Progress.roundof16", News());
        }

        [Fact]
        public void WinningTheCupUnlocksRussia2018AndTheClassicTeam()
        {
            NewCareer(5);
            int classicTeamId = CareerManager.PlayerData.Team.classicTeamId;
            // Seven wins cover three group weeks and four knockout rounds, after which no unplayed
            // fixtures remain.
            for (int i = 0; i < 7; i++)
            {
                Skip(Win);
            }

            Assert.Null(CareerManager.GetFirstUnplayedFixtures());
            CompetitionData needed;
            // Competition 6 is the first Russia 2018 competition; the classic team unlocks, and
            // its news key carries a tab-separated suffix.
            Assert.True(Db.IsCompetitionUnlocked(6, out needed));
            Assert.True(Db.IsTeamUnlocked(classicTeamId));
            List<string> news = News();
            Assert.Contains("TeamNews.France2016.Won", news);
            Assert.Contains("TeamNews.Russia2018.CupUnlocked", news);
            Assert.Contains(news, n => n.StartsWith("TeamNews.France2016.ClassicUnlocked\t"));
        }

        [Fact]
        public void LosingAKnockoutMatchEndsTheCareerWithItsNews()
        {
            NewCareer(5);
            for (int i = 0; i < 3; i++)
            {
                Skip(Win);
            }
            // A loss in the round of 16 after three group wins leaves no current competition and
            // keeps competition 6 locked.
            Skip(Loss);

            Assert.Null(CareerManager.GetFirstUnplayedFixtures());
            Assert.Null(CareerManager.GetCurrentCompetition());
            Assert.Contains("TeamNews.France2016.Lost", News());
            CompetitionData needed;
            Assert.False(Db.IsCompetitionUnlocked(6, out needed));
        }

        [Fact]
        public void LoadCareerOfASavedSlotGivesBackWeekFixturesAndStandings()
        {
            NewCareer(7);
            Skip(Win);
            GameSaveInfo first = Db.GetLastLoadedGameSave();
            int week = CareerManager.CurrentRoundNum;
            // Fixtures and standings are captured as strings so they can be compared after the
            // save is reloaded.
            string fixtures = Describe(CareerManager.CompleteFixtures);
            string standings = Describe(GroupStandings());

            // A second career saves the first one's working database into its slot.
            CareerManager.LeaveCareer();
            NewCareer(8);
            CareerManager.LeaveCareer();
            // The last loaded save is swapped for the first career's slot before its player data
            // is loaded back.
            Db.SwitchGameSaveDB(Db.GetLastLoadedGameSave(), first);

            Assert.True(CareerManager.LoadCareer(Db.LoadPlayerData()));
            Assert.Equal(7, CareerManager.PlayerTeamId);
            Assert.Equal(week, CareerManager.CurrentRoundNum);
            Assert.Equal(fixtures, Describe(CareerManager.CompleteFixtures));
            Assert.Equal(standings, Describe(GroupStandings()));
        }

        private static List<StandingsEntry> GroupStandings()
        {
            return CareerManager.GetCompetition(1).TeamPools.SelectMany(p => p.Standings.StandingsEntries).ToList();
        }

        private static string Describe(List<Fixtures> fixtures)
        {
            // Match-ups are ordered by home team id, so the comparison depends only on fixture
            // order and not on the order match-ups are stored in.
            return string.Join(";", fixtures.Select(f => f.competitionId + "/" + f.weekNum + "/" + f.roundOver + ":" +
                string.Join(",", f.MatchUps.OrderBy(m => m.homeTeamId).Select(m => m.homeTeamId + "-" + m.awayTeamId + " " + m.GetScoreAsString(true)))));
        }

        private static string Describe(List<StandingsEntry> entries)
        {
            // Ordering by team id makes the string independent of pool order and table sorting.
            return string.Join(";", entries.OrderBy(e => e.teamId).Select(e => e.teamId + ":" + e.played + "/" + e.points + "/" + e.goalsFor + "-" + e.goalsAgainst));
        }

        [Fact]
        public void SkippingAMatchAppliesEachOutcome()
        {
            NewCareer();

            Skip(Win);
            Skip(Draw);
            StandingsEntry afterTwo = PlayerEntry(1);
            Skip(Loss);
            StandingsEntry afterThree = Db.GetStandingsEntries(1).Find(e => e.teamId == CareerManager.PlayerTeamId);

            // A win and a draw give 3 + 1 = 4 points; after the loss the points stay at 4 with one
            // win, one draw and one loss.
            Assert.Equal(new[] { 1, 1, 0, 4 }, new[] { afterTwo.wins, afterTwo.draws, afterTwo.losses, afterTwo.points });
            Assert.Equal(new[] { 1, 1, 1, 4 }, new[] { afterThree.wins, afterThree.draws, afterThree.losses, afterThree.points });
        }

        [Fact]
        public void ADrawIsRefusedForASkippedCupMatch()
        {
            UIPopup popup = null;
            // The popup is built before the career so the refusal message has a label to appear
            // in.
            EngineLoop.Build(() => { popup = Host.MenuScene.BuildPopup(new GameObject("Canvas").transform); });
            NewCareer();
            for (int i = 0; i < 3; i++)
            {
                Skip(Win);
            }
            int week = CareerManager.CurrentRoundNum;

            Skip(Draw);

            Assert.Equal("CAN'T DRAW IN CUP MATCH", popup.labelBody.text);
            // After the refused draw the round number is unchanged and the player's match still
            // shows "-" as unplayed.
            Assert.Equal(week, CareerManager.CurrentRoundNum);
            Assert.Equal("-", CareerManager.PlayerMatch.GetScoreAsString(false));
        }
    }
}
