/*
 * Runs a single-player career as static state. It builds the chain of league and cup competitions
 * for the selected cup, keeps one sorted list of all their rounds, and walks that list round by
 * round. RunUntilPlayerMatch simulates rounds with no real player match and stops at the first
 * unplayed round where the player plays; that round becomes s_currentRound and its owner becomes
 * s_activeCompetition. PlayerMatchOver or SkipMatch closes the player's round, and NextRound then
 * gathers news, saves and runs forward again. When no unplayed round remains, EndSeason grants
 * unlocks and clears the round state. NewCareer, LoadCareer, LeaveCareer and EndCareer rebuild or
 * reset the shared fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Velverix.Utilities;
using BravoRo.Competition;
using BravoRo.Competition.Cups;

public class CareerManager
{
    #region EventMethods
    public static event Action EventFixturesUpdated;

    #endregion

    #region GlobalVariables
    /// <summary>
    /// Round the player is about to play. It is null before a career starts and after EndSeason or
    /// DeleteCareer, so CurrentRoundNum and PlayerMatch need it set.
    /// </summary>
    static Fixtures s_currentRound;
    /// <summary>
    /// Round most recently finished. NextRound pins it to the player's round even when AI rounds
    /// are simulated after it.
    /// </summary>
    static Fixtures s_lastPlayedRound;
    /// <summary>
    /// Cache of every round of every running competition, ordered by FixtureSort. It is reset to
    /// null whenever the competitions are replaced or the season ends.
    /// </summary>
    static List<Fixtures> s_completeFixtures;

    static CareerPlayerData s_playerData;
    /// <summary>
    /// Running competitions keyed by competition id. Round lookups index it with
    /// Fixtures.competitionId, so a round whose competition is missing throws KeyNotFoundException.
    /// </summary>
    static Dictionary<int, Competition> s_runningCompetitions;
    /// <summary>
    /// Competition that owns s_currentRound; NewSeason and RunUntilPlayerMatch assign the two
    /// together.
    /// </summary>
    static Competition s_activeCompetition;
    #endregion

    #region GettersSetters
    /// <summary>
    /// Get the player data
    /// </summary>
    public static CareerPlayerData  PlayerData
    {
        get { return s_playerData; }
        set { s_playerData = value; }
    }

    /// <summary>
    /// Get the competition currently being played
    /// </summary>
    public static Competition ActiveCompetition
    {
        get
        {
            return s_activeCompetition;
        }
    }

    /// <summary>
    /// Built on first read from s_runningCompetitions and then reused. The round objects are shared
    /// with the competitions, so changes such as roundOver show through. A round added to a
    /// competition later is missing until the cache is reset to null.
    /// </summary>
    public static List<Fixtures> CompleteFixtures
    {
        get
        {
            if (s_completeFixtures == null)
            {
                s_completeFixtures = GetAllFixtures();
            }
            return s_completeFixtures;
        }
    }

    /// <summary>
    /// Invoked with the match and the generated home and away stats for each match that
    /// SimulateAllAIRound simulates. It is not invoked for matches resolved from a forced outcome
    /// or by PlayerMatchOver.
    /// </summary>
    public static System.Action<MatchUp, GameStatistics, GameStatistics> OnSimulatedMatch = null;
    #endregion

    public static int CurrentRoundNum
    {
        get
        {
            return s_currentRound.weekNum;
        }
    }

    public static MatchUp PlayerMatch
    {
        get
        {
            return s_currentRound.PlayerMatch;
        }
    }

    /// <summary>
    /// Falls back to 0 when no career player data is loaded.
    /// </summary>
    public static int PlayerTeamId
    {
        get
        {
            if (s_playerData != null)
            {
                return s_playerData.TeamId;
            }
            return 0;
        }
    }

    /// <summary>
    /// True while a single-player career is active; NewCareer and LoadCareer force it false in
    /// multiplayer.
    /// </summary>
    public static bool InCareer
    {
        get;
        private set;
    }

    /// <summary>
    /// Stays true in multiplayer after a career starts or loads, even though InCareer is forced
    /// false.
    /// </summary>
    public static bool HasBeenInCareer
    {
        get;
        private set;
    }

    #region Match Over

    /// <summary>
    /// Records the finished player match and simulates every other non-bye match of the current
    /// round with the active competition's type. The player's stats go to the home side when the
    /// match type is HomeTeamPC, otherwise to the away side. The round is then marked over, but
    /// nothing advances; NextRound must be called next.
    /// </summary>
    public static void PlayerMatchOver(GameStatistics playerTeamStats, GameStatistics aiTeamStats)
    {
        if (playerTeamStats == null || aiTeamStats == null)
        {
            throw new UnityException("Stats in PlayerMatchOver is null!");
        }
        if (s_activeCompetition == null)
        {
            throw new UnityException("ActiveCompetition in PlayerMatchOver is null!");
        }

        // Needs s_currentRound set, because CurrentRoundNum reads its week.
        Fixtures round = s_activeCompetition.GetRound(CurrentRoundNum);

        GameSimulator gameSimulator = new GameSimulator();
        foreach (MatchUp match in round.MatchUps)
        {
            if (match.IsBye)
            {
                continue;
            }


            if (match.IsAIMatch == false)
            {
                //player match
                if (match.MatchUpType == MatchUp.EMatchUpType.HomeTeamPC)
                {
                    RegisterMatchResults(match, playerTeamStats, aiTeamStats);
                }
                else
                {
                    RegisterMatchResults(match, aiTeamStats, playerTeamStats);
                }
            }
            else
            {
                gameSimulator.Simulate(new GameSimulationData(), s_activeCompetition.CompetitionType, match.HomeTeam, match.AwayTeam, false);
                RegisterMatchResults(match, gameSimulator.HomeStatistics, gameSimulator.AwayStatistics);
            }
        }


        // Marking the round over is what lets GetFirstUnplayedFixtures move past it on the next
        // RunUntilPlayerMatch.
        round.roundOver = true;
    }

    #endregion

    #region Fixtures Updated

    /// <summary>
    /// Resolves the current round without playing it. With playerOutcome 0 the player's match is
    /// simulated like any AI match. Any other value makes GameOutcomeCreator produce the stats for
    /// the player's match.
    /// </summary>
    public static void SkipMatch(int playerOutcome = 0)
    {
        SimulateAllAIRound(s_activeCompetition.GetRound(CurrentRoundNum), playerOutcome);
    }

    /// <summary>
    /// Resolves every non-bye match of the given round and marks the round over.
    /// </summary>
    private static void SimulateAllAIRound(Fixtures fixtures, int playerOutcome = 0)
    {
        Debug.Log("Simulate All AI Round, " + fixtures.weekNum + " comp Id " + fixtures.competitionId);

        GameSimulator gameSimulator = new GameSimulator();
        GameSimulationData simulationData = null;
        if (simulationData == null)
        {
            simulationData = new GameSimulationData();
        }

        foreach (MatchUp match in fixtures.MatchUps)
        {
            if (match.IsBye)
            {
                continue;
            }

            // The player's match is the one with IsAIMatch false. GameOutcomeCreator.Get is told
            // whether the player's team is at home, and its two outputs are registered as home and
            // away stats in that order.
            if (playerOutcome != 0 && match.IsAIMatch == false)
            {
                GameStatistics playerTeamStats = null;
                GameStatistics aiTeamStats = null;
                GameOutcomeCreator.Get(match.MatchUpType == MatchUp.EMatchUpType.HomeTeamPC, playerOutcome, out playerTeamStats, out aiTeamStats);
                RegisterMatchResults(match, playerTeamStats, aiTeamStats);
            }
            else
            {
                gameSimulator.Simulate(new GameSimulationData(), s_activeCompetition.CompetitionType, match.HomeTeam, match.AwayTeam, false);
                RegisterMatchResults(match, gameSimulator.HomeStatistics, gameSimulator.AwayStatistics);

                if (OnSimulatedMatch != null)
                {
                    OnSimulatedMatch(match, gameSimulator.HomeStatistics, gameSimulator.AwayStatistics);
                }
            }
        }


        fixtures.roundOver = true;
    }

    /// <summary>
    /// Writes both scores, penalty goals included, onto the match and reports the result to the
    /// active competition. The winner is decided on Goals alone: 2-1 registers a home win, while
    /// 1-1 is a draw even with penalty goals of 4-3.
    /// </summary>
    private static void RegisterMatchResults(MatchUp match, GameStatistics homeTeamStats, GameStatistics awayTeamStats)
    {
        int homeGoals = homeTeamStats.Goals;
        int awayGoals = awayTeamStats.Goals;
        match.SetResult(true, homeGoals, homeTeamStats.PenaltyGoals);
        match.SetResult(false, awayGoals, awayTeamStats.PenaltyGoals);

        if (homeGoals > awayGoals)
        {
            RegisterWin(match.HomeTeam, homeTeamStats, match.AwayTeam, awayTeamStats);
        }
        else if (homeGoals < awayGoals)
        {
            RegisterWin(match.AwayTeam, awayTeamStats, match.HomeTeam, homeTeamStats);
        }
        else
        {
            RegisterDraw(match.HomeTeam, homeTeamStats, match.AwayTeam, awayTeamStats);
        }
    }

    private static void RegisterWin(TeamData winningTeam, GameStatistics winningTeamStats, TeamData losingTeam, GameStatistics losingTeamStats)
    {
        s_activeCompetition.RegisterWin(winningTeam, winningTeamStats, losingTeam, losingTeamStats);
    }
    private static void RegisterDraw(TeamData team1, GameStatistics team1Stats, TeamData team2, GameStatistics team2Stats)
    {
        s_activeCompetition.RegisterDraw(team1, team1Stats, team2, team2Stats);
    }

    #endregion

    #region Setup & Loading & Saving

    /// <summary>
    /// Starts a fresh career with the chosen team. It writes the previously loaded save, clears
    /// static state, then creates the player data and career database. Only after that does
    /// NewSeason build the competitions and set ActiveCompetition, whose name and id the new save
    /// record reads.
    /// </summary>
    public static void NewCareer(FullTeamData selectedTeam)
    {
        GameSaveInfo lastLoaded = DatabaseManager.Instance.GetLastLoadedGameSave();
        if (lastLoaded != null)
        {
            DatabaseManager.Instance.SaveGameSaveDB(lastLoaded, false);
        }
        

        MemoryCacherInitializer.CreateCachers();
        // Clears all static state, including the fixture cache, so CompleteFixtures is rebuilt
        // from the new competitions.
        DeleteCareer();
        
        s_playerData = new CareerPlayerData(CareerGlobals.GetSelectedCupFirstCompetitionId(), selectedTeam.name);
        s_playerData.AssignTeam(new PlayerTeam(selectedTeam));
        CreateCareerDB();
        InCareer = true;
        NewSeason(null);



        GameSaveInfo info = new GameSaveInfo();
        info.teamName = selectedTeam.name;
        info.week = 0;


        info.competitionName = ActiveCompetition.Name;
        info.startCompetitionId = ActiveCompetition.CompetitionData.id;



        DatabaseManager.Instance.AddGameSave (info);
        // Makes the new save the last-loaded one, which NextRound later reads to update the week
        // and competition name.
        DatabaseManager.Instance.MarkGameSaveAsLastLoaded (info);

        // hackity
        HasBeenInCareer = true;
        // In multiplayer the career is set up and recorded through HasBeenInCareer but not left
        // active.
        if (GameMode.mode == GameMode.EMode.Multiplayer)
        {
            InCareer = false;
        }
    }

    /// <summary>
    /// Builds and sets up the competitions for the selected cup and saves them in one transaction.
    /// It then plays forward through rounds without the player to the first player match. When a
    /// save record is given, its week is updated to the resulting current round.
    /// </summary>
    private static void NewSeason(GameSaveInfo saveInfo)
    {
        Metrics.Begin("NewSeason");

        // Replaces s_runningCompetitions. SetupCompetition must run on each competition before
        // CompleteFixtures is first read below, because that cache is built only once.
        GenerateCompetitions(CareerGlobals.GetSelectedCupFirstCompetitionId(), s_playerData);

        List<Competition> competitions = new List<Competition>();
        foreach (Competition competition in s_runningCompetitions.Values)
        {
            competition.SetupCompetition();
            if (competition.IsPlayerCompetition(s_playerData))
            {
                competitions.Add(competition);
            }
        }

        // chainedCompetitions collects cups or multi-group competitions that are chained to
        // another of the player's competitions; it is not read afterwards.
        List<Competition> chainedCompetitions = new List<Competition>();
        foreach (Competition comp in competitions)
        {
            if (comp.CompetitionType == CompetitionDefines.ECompetitionType.Cup || comp.NumOfGroups > 1)
            {
                //Chain of comps that lead to this cup
                List<CompetitionData> cups = DatabaseManager.Instance.GetChainedCompetitions(comp.CompetitionData);



                Competition link = competitions.Find(c => {
                    return cups.Find(cc => { return cc.id == c.CompetitionData.id; }) != null;
                });
                if (link != null) { chainedCompetitions.Add(comp); }
            }
        }

        // Takes the earliest unplayed round across all competitions (lowest week, then highest
        // competition id) to pick the starting competition.
        s_currentRound = GetFirstUnplayedFixtures();
        s_activeCompetition = s_runningCompetitions[s_currentRound.competitionId];

        s_playerData.weekNumber = s_currentRound.weekNum;

        // Saves before any round is simulated, so the stored state is the untouched season.
        SaveNewSeason();

        RunUntilPlayerMatch();

        if (saveInfo != null)
        {
            if (s_currentRound == null)
            {
                Debug.LogError("No current round in new season!");
            }
            // Weeks below -1 are stored as 0: weekNum -2 saves 0, while -1 and above are saved
            // unchanged.
            if (s_currentRound != null && saveInfo.week != s_currentRound.weekNum)
            {
                if (s_currentRound.weekNum < -1)
                {
                    saveInfo.week = 0;
                }
                else
                {
                    saveInfo.week = s_currentRound.weekNum;
                }
            }

            DatabaseManager.Instance.UpdateGameSave(saveInfo);
        }

        Metrics.End();
    }

    /// <summary>
    /// Groups the team-competition mappings, each competition, all fixtures and the player data
    /// inside one database transaction.
    /// </summary>
    private static void SaveNewSeason()
    {
        DatabaseManager.Instance.BeginTransaction();

        CareerDataManager.SaveTeamCompMappings();

        foreach (Competition comp in s_runningCompetitions.Values)
        {
            comp.SaveCompetition();
        }

        CareerDataManager.SaveAllFixtures(true);
        s_playerData.Save();

        DatabaseManager.Instance.EndTransaction();

        Debug.Log("Career has been saved!");
    }

    /// <summary>
    /// Scans the sorted CompleteFixtures and returns the first round not yet over. With
    /// mustHavePlayerMatch it also skips rounds where the player has no match. Returns null when
    /// every round is over.
    /// </summary>
    public static Fixtures GetFirstUnplayedFixtures(bool mustHavePlayerMatch = false)
    {
        System.Collections.Generic.List<Fixtures> fixtures = CompleteFixtures;
        foreach (Fixtures fix in fixtures)
        {
            if (fix.roundOver == false)
            {
                if (mustHavePlayerMatch == false || fix.PlayerMatch != null)
                {
                    return fix;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Reports whether the player has at most inXMatches rounds left. It finds the first unplayed
    /// round with a player match and counts every round from there on that has one. With 3 such
    /// rounds left, inXMatches 2 gives false and 3 gives true. With no unplayed player round it
    /// returns true.
    /// </summary>
    public static bool IsCareerEnd(int inXMatches)
    {
        for (int i = 0; i < CompleteFixtures.Count; i++)
        {
            Fixtures fixtures = CompleteFixtures[i];
            if (fixtures.roundOver == false && fixtures.PlayerMatch != null)
            {
                //Count the number of matches from this fixture
                int count = 0;
                for (int j = i; j < CompleteFixtures.Count; j++)
                {
                    fixtures = CompleteFixtures[j];
                    if (fixtures.PlayerMatch != null)
                    {
                        count++;
                    }
                }

                return count <= inXMatches;
            }
        }

        return true;
    }

    /// <summary>
    /// Throws KeyNotFoundException for an id not in s_runningCompetitions.
    /// </summary>
    private static Fixtures GetFirstUnplayedRoundInCompetition(int competitionId)
    {
        return s_runningCompetitions[competitionId].GetFirstUnplayedRound();
    }

    /// <summary>
    /// Both branches return a new list, so callers can change it without touching
    /// s_runningCompetitions.
    /// </summary>
    public static List<Competition> GetAllRunningCompetitions(bool onlyVisibleToUser)
    {
        if (onlyVisibleToUser == false)
        {
            return new List<Competition>(s_runningCompetitions.Values);
        }

        List<Competition> comps = new List<Competition>();
        foreach (KeyValuePair<int, Competition> kvp in s_runningCompetitions)
        {
            if (kvp.Value.CompetitionData.isVisibleToUser)
            {
                comps.Add(kvp.Value);
            }
        }
        return comps;
    }

    #endregion

    #region End Season (& Cup)

    /// <summary>
    /// Settles the season from the selected cup's end result. A win adds news, unlocks the
    /// Russia2018 cup when it is locked, and unlocks the player team's classic team when it is
    /// locked and found. Afterwards it clears the current round, fixture cache and active
    /// competition. GetPlayerMatch then returns null, and CurrentRoundNum cannot be read until a
    /// new season or load.
    /// </summary>
    public static void EndSeason()
    {
        // END SEASON
        CompetitionData endResult = null;
        bool isWinner = DatabaseManager.Instance.GetCompetitionEndResult(CareerGlobals.GetSelectedCupFirstCompetitionId(), out endResult);
        if (isWinner)
        {
            // Won the cup
            WeekNewsData.AddWonCupMessage();
            {
            

                CompetitionData nextCup;
                // Unlocks only when the cup is reported locked and its competition data came back
                // non-null.
                if (DatabaseManager.Instance.IsCompetitionUnlocked(CareerGlobals.GetCupFirstCompetitionId(CareerGlobals.ECupType.Russia2018), out nextCup) == false && nextCup != null)
                {
                    DatabaseManager.Instance.UnlockCompetition(nextCup.id);
                    WeekNewsData.AddUnlockedCupMessage();
                }

                if (DatabaseManager.Instance.IsTeamUnlocked(s_playerData.Team.classicTeamId) == false)
                {
                    TeamData classicTeam = CareerTeamDataManager.GetTeam(s_playerData.Team.classicTeamId);
                    if (classicTeam != null)
                    {
                        DatabaseManager.Instance.UnlockTeam(classicTeam.id);
                        WeekNewsData.AddUnlockedTeamMessage(classicTeam.name);
                    }
                }
            }
        }
        else
        {
            WeekNewsData.AddLostCupMessage();
        }



        // END SEASON
 
        CareerDataManager.SaveTeamCompMappings();
        MemoryCacherInitializer.CreateCachers();
        s_currentRound = null;
        s_completeFixtures = null;
        s_activeCompetition = null;

        s_playerData.Save();

        CareerDataManager.SaveTeamCompMappings();
        MemoryCacherInitializer.CreateCachers();
    }

    /// <summary>
    /// Overwrites the player team's id and league rank, then replaces every stored PlayerTeam row
    /// with this one.
    /// </summary>
    private static void ForcePlayerTeamData(int teamId, int leagueRank)
    {
        s_playerData.Team.id = teamId;
        s_playerData.Team.leagueRank = leagueRank;
        DatabaseManager.Instance.DeleteAllObjects(typeof(PlayerTeam).Name);
        DatabaseManager.Instance.InsertObject(s_playerData.Team);
    }

    #endregion

    #region Load Career
    
    /// <summary>
    /// Loads the week 1 rounds of the given competitions and returns true as soon as a competition
    /// id repeats. Rows with ids 4, 7, 4 stop at the second 4 and return true; ids 4, 7 return
    /// false.
    /// </summary>
    private static bool CheckForDuplicateFixturesIssue(List<int> ongoingComps)
    {
        // The int ids are converted to strings and joined with commas, so [3, 8] gives IN(3,8).
        string query = string.Format("SELECT * FROM Fixtures WHERE competitionId IN({0}) AND weekNum={1}", string.Join(",", ongoingComps.ChangeType<int, string>().ToArray()), 1);
        List<Fixtures> result = DatabaseManager.Instance.m_dynamicDatabase.Query<Fixtures>(query);
        HashSet<int> compSet = new HashSet<int>();
        bool hasDuplicateComp = false;
        foreach(Fixtures f in result)
        {
            if(compSet.Contains(f.competitionId))
            {
                hasDuplicateComp = true;
                break;
            }
            else
            {
                compSet.Add(f.competitionId);
            }
        }

        return hasDuplicateComp;
    }
    

    /// <summary>
    /// Refreshes the caches, then deletes all team-competition mappings and every Fixtures and
    /// MatchUp row; LoadCareer then reloads from that state.
    /// </summary>
    private static void ForceRepairDuplicateFixtures()
    {
        Debug.LogError("Duplicated fixtures found, attempting to fix...");
        MemoryCacherInitializer.CreateCachers();
        DatabaseManager.Instance.DeleteTeamCompMappings();
        DatabaseManager.Instance.m_dynamicDatabase.QueryGeneric("DELETE FROM Fixtures");
        DatabaseManager.Instance.m_dynamicDatabase.QueryGeneric("DELETE FROM MatchUp");
    }

    /// <summary>
    /// Builds s_runningCompetitions from the start competition followed by its chained
    /// competitions. Only League and Cup entries become Competition objects; every other type is
    /// skipped, so its rounds never reach CompleteFixtures. A repeated id throws, because
    /// Dictionary.Add rejects existing keys.
    /// </summary>
    private static void GenerateCompetitions(int startCompetitionId, CareerPlayerData playerData)
    {
        CompetitionData first = DatabaseManager.Instance.GetCompetition(startCompetitionId);
        List<CompetitionData> chainedCompetitions = DatabaseManager.Instance.GetChainedCompetitions(first);
        // Index 0 keeps the start competition ahead of its chain.
        chainedCompetitions.Insert(0, first);

        s_runningCompetitions = new Dictionary<int, Competition>();

        CompetitionDefines.ECompetitionType competitionType = CompetitionDefines.ECompetitionType.Cup;
        Competition compToPromote = null;
        foreach (CompetitionData comp in chainedCompetitions)
        {
            competitionType = comp.competitionTypeId;
            switch (competitionType)
            {
                case CompetitionDefines.ECompetitionType.League:
                    compToPromote = new LeagueCompetition(comp);
                    s_runningCompetitions.Add(comp.id, compToPromote);
                    break;

                case CompetitionDefines.ECompetitionType.Cup:
                    compToPromote = new CupCompetition(comp);
                    s_runningCompetitions.Add(comp.id, compToPromote);
                    break;

                case CompetitionDefines.ECompetitionType.BestPlaced:
                    break;

                case CompetitionDefines.ECompetitionType.Pool:
                    break;

                case CompetitionDefines.ECompetitionType.LeagueContinuation:
                    break;

                case CompetitionDefines.ECompetitionType.RegionSort:
                    break;
                case CompetitionDefines.ECompetitionType.Preseason:
                    // ignore let the player manage
                    break;
                default:
                    // just continue to the next competition
                    break;
            }
        }

        var keys = s_runningCompetitions.Keys;
        Debug.Log("Got " + keys.Count + " competitions");
    }

    #endregion

    /// <summary>
    /// Deactivates the career and drops the static state; DeleteCareer itself only clears fields in
    /// memory.
    /// </summary>
    public static void LeaveCareer()
    {
        InCareer = false;
        DeleteCareer();
        MemoryCacherInitializer.CreateCachers();
    }


    #region Start & Resume Career DB


    private static void CreateCareerDB()
    {
        DatabaseManager.Instance.CreateInitialCareerData(s_playerData);
    }

    #endregion



    /// <summary>
    /// Advances past the round the player just finished, which PlayerMatchOver or SkipMatch must
    /// already have marked over. If it is not, RunUntilPlayerMatch finds that round again and stays
    /// on it. Player news is gathered first, then rounds without the player are simulated up to the
    /// next player match. Finally the save record, fixtures and player data are written.
    /// </summary>
    public static void NextRound()
    {
        Metrics.Begin("NEXT ROUND");
        MemoryCacherInitializer.CreateCachers();

        Fixtures round = s_activeCompetition.GetRound(CurrentRoundNum);
        PlayerTeam playerTeamData = PlayerData.Team;
        Fixtures nextPlayerRound = GetFirstUnplayedFixtures(true);
        if (playerTeamData != null && round != null)
        {
            List<TeamNews> allNews = new List<TeamNews>();
            // For each player in the team, yellow cards are checked and status is updated for this
            // round number. The returned news is attached to the round as post-match news.
            foreach (PlayerData playerData in playerTeamData.Players)
            {
                playerData.DynamicInfo.CheckYellowCardCount(CurrentRoundNum);
                List<TeamNews> news = playerData.DynamicInfo.UpdateStatusAndClearNews(CurrentRoundNum);
                if (news != null)
                {
                    allNews.AddRange(news);
                }
            }

            round.AddPostMatchTeamNews(allNews);
        }
        // Kept in a local because RunUntilPlayerMatch overwrites s_lastPlayedRound with each round
        // it simulates. Restoring it afterwards keeps the player's round as the last played one.
        Fixtures playerRound = s_lastPlayedRound = round;

        // Queued with the current week before RunUntilPlayerMatch changes s_currentRound and the
        // active competition.
        s_activeCompetition.QueueSaveData(s_currentRound.weekNum, false);

        RunUntilPlayerMatch();

        s_lastPlayedRound = playerRound;


        GameSaveInfo info = DatabaseManager.Instance.GetLastLoadedGameSave();
        if (info != null)
        {
            if (s_currentRound != null && info.week != s_currentRound.weekNum)
            {
                // Uses the same clamp as NewSeason: weeks below -1 are saved as 0.
                info.week = s_currentRound.weekNum < -1 ? 0 : s_currentRound.weekNum;
            }
            if (s_activeCompetition != null)
            {
                info.competitionName = s_activeCompetition.Name;
            }

            DatabaseManager.Instance.UpdateGameSave(info);
        }
        else
        {
            Debug.LogError("NO SAVE INFO AVAILABLE! MASSIVE ERROR!!");
        }

        CareerDataManager.SaveAllFixtures(false);
        SaveCareer();


        DatabaseManager.Instance.GameModificationEnd();


        Metrics.End();
    }

    /// <summary>
    /// Run through the fixtures until player match is up
    /// </summary>
    private static void RunUntilPlayerMatch()
    {
        // Each pass first ends the active competition if it has no unplayed rounds. It then takes
        // the earliest unplayed round across all competitions, whose owner becomes
        // s_activeCompetition. The loop ends on the first round with a non-bye player match,
        // leaving that round unplayed, or when no rounds remain.
        List<Competition> playedThisRound = new List<Competition>();
        do
        {
            
            //Ensure that the first unplayed comp was marked correctly and mark it as done
            if (s_activeCompetition != null && s_activeCompetition.GetFirstUnplayedRound() == null)
            {
                EndCompetition(s_activeCompetition);
            }

            s_currentRound = GetFirstUnplayedFixtures();
            if (s_currentRound == null)
            {
                break;
            }
            s_activeCompetition = s_runningCompetitions[s_currentRound.competitionId];


            // Check if need to populate the comp
            if (s_activeCompetition.CompetitionType == CompetitionDefines.ECompetitionType.Cup || s_activeCompetition.CompetitionLocale == CompetitionDefines.ECompetitionLocale.Continent)
            {
                // Cup and continental rounds can exist without match-ups. ForcePopulate fills them
                // before the round is checked for a player match.
                if(s_currentRound.MatchUps.Count == 0)
                {
                    s_activeCompetition.ForcePopulate();
                }
            }


            // Run the round
            if (s_currentRound.PlayerMatch == null || s_currentRound.PlayerMatch.IsBye == true)
            {
                // A round where the player has no match or only a bye is simulated whole and
                // becomes the last played round.
                SimulateAllAIRound(s_currentRound, 0);
                s_lastPlayedRound = s_currentRound;
                s_activeCompetition.QueueSaveData(s_currentRound.weekNum, false);

                if (playedThisRound.Contains(s_activeCompetition) == false)
                {
                    playedThisRound.Add(s_activeCompetition);
                }
            }
        } while (s_currentRound != null && (s_currentRound.PlayerMatch == null || s_currentRound.PlayerMatch.IsBye == true));



        // Fixtures and standings are saved once after the loop, covering every simulated round.
        CareerDataManager.SaveAllFixtures(false);
        CareerDataManager.SaveAllStandings();


        // No more fixtures! Time to end
        if (s_currentRound == null)
        {
            // Reached only when no unplayed round remains in any running competition.
            EndSeason();
        }
    }

    /// <summary>
    /// Ends a finished competition and hands over to the competitions it promotes to. Targets are
    /// prepared before it ends and checked for population after. A progression news item is added
    /// only while the player still has an unplayed match somewhere.
    /// </summary>
    private static void EndCompetition(Competition comp)
    {
        //Deal with chanining team competition topline data
        PrepareCompetition(comp.PromotionsFrom);
        //End it
        comp.EndCompetition();
        //Check if subscribing comp needs starting
        CheckAndInitializeReadyCompetitions(comp.PromotionsFrom);


        //Add a news about the cup
        if (GetFirstUnplayedFixtures(true) != null)
        {
            WeekNewsData.AddCupProgressionMessage(comp.CompetitionData);
        }
    }

    /// <summary>
    /// Looks at each running promotion target that is a cup and receives promotions from exactly
    /// one competition, and deletes its team-competition mappings. A cup fed by one group is
    /// cleared; a cup fed by two groups is left as it is.
    /// </summary>
    private static void PrepareCompetition(List<CompetitionPromotionMapping> promotionsFrom)
    {
        // Check if one of the promotions is a cup (meaning chaining), then delete old comps in it
        Competition compToPrepare = null;
        foreach (CompetitionPromotionMapping comp in promotionsFrom)
        {
            if (s_runningCompetitions.TryGetValue(comp.promoteToCompId, out compToPrepare))
            {
                if (compToPrepare.CompetitionType == CompetitionDefines.ECompetitionType.Cup && DatabaseManager.Instance.GetPromotionsToCompetition(compToPrepare.CompetitionData.id).Count == 1)
                {
                    if (DatabaseManager.Instance.DeleteTeamCompMappings(compToPrepare.CompetitionData.id) > 0)
                    {
                        Debug.LogWarning("CLEARED OUT TEAM COMPETITION MAPPINGS FOR: " + compToPrepare.Name);
                    }
                }
            }
        }
    }



    /// <summary>
    /// Starts each running promotion target that is a cup or continental and reports
    /// ReadyToPopulate, by calling SetupNewlyPopulatedCompetition(false).
    /// </summary>
    private static void CheckAndInitializeReadyCompetitions(List<CompetitionPromotionMapping> promotionsFrom)
    {
        Competition compToPrepare = null;
        foreach (CompetitionPromotionMapping comp in promotionsFrom)
        {
            if (s_runningCompetitions.TryGetValue(comp.promoteToCompId, out compToPrepare))
            {
                if (compToPrepare.CompetitionType == CompetitionDefines.ECompetitionType.Cup ||
                    compToPrepare.CompetitionLocale == CompetitionDefines.ECompetitionLocale.Continent)
                {
                    if (compToPrepare.ReadyToPopulate())
                    {
                        compToPrepare.SetupNewlyPopulatedCompetition(false);
                    }
                }
            }
        }
    }

    #region Save Load Management

    public static void ResumeCareer()
    {
    }

    /// <summary>
    /// Saves team-competition mappings, copies the current round's week into the player data when a
    /// round exists, and saves the player data.
    /// </summary>
    public static void SaveCareer()
    {
        CareerDataManager.SaveTeamCompMappings();
        if (s_currentRound != null)
        {
            s_playerData.weekNumber = s_currentRound.weekNum;
        }
        s_playerData.Save();
    }

    /// <summary>
    /// Clears the list and dictionary before dropping them, so any caller still holding the list
    /// from CompleteFixtures sees it emptied.
    /// </summary>
    private static void DeleteCareer()
    {
        s_currentRound = null;
        s_lastPlayedRound = null;
        if (s_completeFixtures != null)
        {
            s_completeFixtures.Clear();
        }
        s_completeFixtures = null;
        s_playerData = null;
        if (s_runningCompetitions != null)
        {
            s_runningCompetitions.Clear();
        }
        s_runningCompetitions = null;
        s_activeCompetition = null;
    }

    /// <summary>
    /// Restores a career by loading each ongoing competition with its ended flag. If one fails to
    /// load and week 1 holds duplicate rounds, the fixtures are wiped and the load restarts;
    /// otherwise it throws. With at least one unfinished competition it runs forward to the next
    /// player match.
    /// </summary>
    public static bool LoadCareer(CareerPlayerData playerData)
    {
        s_playerData = playerData;
        if (playerData != null)
        {
            playerData.LoadPlayerTeam();
        }
        

        Dictionary<int, bool> comps = DatabaseManager.Instance.GetOngoingCompetitions();

        s_runningCompetitions = new Dictionary<int, Competition>(comps.Count);
        Competition newComp = null;
        foreach (KeyValuePair<int, bool> kvp in comps)
        {
            newComp = Competition.LoadCompetition(kvp.Key);
            if (newComp == null)
            {
                //The Competition Data is corrupt. Can't handle this at the moment. Fix it the only way we konw how
                if(CheckForDuplicateFixturesIssue(comps.Keys.ToList()))
                {
                    ForceRepairDuplicateFixtures();
                    // The recursive call restarts from the beginning with the same player data and
                    // rebuilds s_runningCompetitions.
                    return LoadCareer(s_playerData);
                }
                else
                {
                    throw new Exception("Can't handle this error...");
                }
            }            
            else
            {
                newComp.HasEnded = kvp.Value;
                s_runningCompetitions.Add(kvp.Key, newComp);
            }
        }
        
        if (s_runningCompetitions.Count > 0)
        {
            bool atLeastOneNotEnded = false;
            foreach (Competition comp in s_runningCompetitions.Values)
            {
                if (comp.HasEnded == false)
                {
                    atLeastOneNotEnded = true;
                    break;
                }
            }

            if (atLeastOneNotEnded)
            {
                RunUntilPlayerMatch();
            }
            else
            {
                s_currentRound = null;
                s_activeCompetition = null;
            }

        }

        // InCareer depends only on whether player data is present. HasBeenInCareer keeps that
        // value after multiplayer forces InCareer false, and the method returns it.
        InCareer = s_playerData != null;

        // This is a bit of a hack
        HasBeenInCareer = InCareer;
        if (GameMode.mode == GameMode.EMode.Multiplayer)
        {
            InCareer = false;
        }
        return HasBeenInCareer;
    }

    public static void EndCareer()
    {
        InCareer = false;
        DeleteCareer();
    }

    /// <summary>
    /// Returns null for an unknown id instead of throwing, unlike GetRound.
    /// </summary>
    public static Competition GetCompetition(int competitionId)
    {
        Competition comp = null;
        if (s_runningCompetitions.TryGetValue(competitionId, out comp))
        {
            return comp;
        }
        return null;
    }

    /// <summary>
    /// Get all the competitions in a country
    /// </summary>
    public static List<Competition> GetCompetitions(int countryId)
    {
        List<Competition> comps = new List<Competition>();
        foreach (KeyValuePair<int, Competition> kvp in s_runningCompetitions)
        {
            if (kvp.Value.CompetitionData.countryId == countryId)
            {
                comps.Add(kvp.Value);
            }
        }
        return comps;
    }

    /// <summary>
    /// The player's own team object comes from PlayerData; every other team comes from
    /// CareerTeamDataManager.
    /// </summary>
    public static TeamData GetCompetitionTeam(int competitionId, int teamId)
    {
        if (teamId == PlayerTeamId)
        {
            return PlayerData.Team;
        }
        return CareerTeamDataManager.GetTeam(teamId);
    }

    public static Competition GetCurrentCompetition()
    {
        return s_activeCompetition;
    }

    public static Competition GetLastPlayedCompetition()
    {
        Fixtures round = GetLastPlayedRound();
        if (round == null)
        {
            return null;
        }
        return GetCompetition(round.competitionId);
    }

    #endregion

    #region Fixtures

    /// <summary>
    /// Flattens every competition's rounds into one list sorted by FixtureSort; competitions with
    /// no fixtures add nothing.
    /// </summary>
    private static List<Fixtures> GetAllFixtures()
    {
        List<Fixtures> fixtures = new List<Fixtures>();
        foreach (Competition comp in s_runningCompetitions.Values)
        {
            if (comp.Fixtures != null && comp.Fixtures.Count > 0)
            {
                foreach (KeyValuePair<int, Fixtures> kvp in comp.Fixtures)
                {
                    fixtures.Add(kvp.Value);
                }
            }
        }

        fixtures.Sort(new FixtureSort());
        return fixtures;
    }

    public static Fixtures GetRound(int competitionId, int roundNum)
    {
        return s_runningCompetitions[competitionId].GetRound(roundNum);
    }

    /// <summary>
    /// Prefers the remembered last played round. Otherwise it uses the previous week of the current
    /// round's competition, so week 5 of competition 3 gives competition 3 round 4. Returns null if
    /// neither is available.
    /// </summary>
    public static Fixtures GetLastPlayedRound()
    {
        if (s_lastPlayedRound != null)
        {
            return s_lastPlayedRound;
        }
        else if (s_currentRound != null && s_runningCompetitions.ContainsKey(s_currentRound.competitionId))
        {
            return GetRound(s_currentRound.competitionId, s_currentRound.weekNum - 1);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Orders rounds by ascending week, and within a week by descending competition id. Week 2
    /// comes before week 3, and in week 3 competition 5 comes before competition 2. This order
    /// decides which round RunUntilPlayerMatch plays first.
    /// </summary>
    public class FixtureSort : IComparer<Fixtures>
    {
        public int Compare(Fixtures fix1, Fixtures fix2)
        {
            if (fix1.weekNum == fix2.weekNum)
            {
                return fix2.competitionId.CompareTo(fix1.competitionId);
            }
            else
            {
                return fix1.weekNum.CompareTo(fix2.weekNum);
            }
        }
    }

    #endregion

    public static Fixtures GetCurrentRound()
    {
        return s_currentRound;
    }

    /// <summary>
    /// Null-safe counterpart to PlayerMatch: returns null once the season has ended instead of
    /// throwing.
    /// </summary>
    public static MatchUp GetPlayerMatch()
    {
        return s_currentRound != null ? s_currentRound.PlayerMatch : null;
    }
}
