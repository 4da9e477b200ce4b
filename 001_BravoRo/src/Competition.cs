/*
 * Base for league and cup competitions. InitCompetition reads the competition row and builds a
 * LeagueCompetition or CupCompetition; the other types yield null and Preseason throws.
 * LoadCompetition then calls the subclass Load. Teams sit in TeamPools, one per group and at least
 * one, each with its own Standings, and fixtures sit in a SortedList keyed by round. Results flow
 * in through RegisterWin and RegisterDraw to pool standings. At season end, DoPromotionPlaces
 * turns sorted standings or cup results into team-to-competition mappings through PromoteTeam,
 * while GetNoOfTeamsInRound sums the expected entrants that ReadyToPopulate compares against.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BravoRo.Competition;
using BravoRo.Competition.Cups;

public abstract class Competition
{
    /// <summary>
    /// Index equals group id: CreateTeamPools builds pool i as group i, and SaveTeamMappings writes
    /// the index back as groupId.
    /// </summary>
    protected List<TeamPool> m_competitionTeamPools;
    /// <summary>
    /// Keyed by round number. The sorted order lets the round walks below treat the previous entry
    /// as the previous round or leg.
    /// </summary>
    protected SortedList<int, Fixtures> m_competitionFixtures;

    /// <summary>
    /// Loaded lazily by the PromotionsFrom getter and kept for the object's lifetime.
    /// </summary>
    private List<CompetitionPromotionMapping> m_promotionsFromCompetition;
    private List<CompetitionPromotionMapping> m_promotionsToCompetition;

    /// <summary>
    /// Loaded on first StadiumData access and kept afterwards.
    /// </summary>
    private StadiumData m_stadiumData;

    public Competition(CompetitionData data)
    {
        CompetitionData = data;
    }

    public CompetitionData CompetitionData { get; private set; }
    public string Name { get { return CompetitionData.name; } }
    public string ShortName { get { return CompetitionData.shortName; } }
    public bool HasEnded { get; set; }
    public List<TeamPool> TeamPools { get { return m_competitionTeamPools; } }

    public CompetitionDefines.ECompetitionLevel CompetitionLevel { get { return CompetitionData.competitionLevelId; } }

    public CompetitionDefines.ECompetitionType CompetitionType { get { return CompetitionData.competitionTypeId; } }

    public CompetitionDefines.ECompetitionLocale CompetitionLocale { get { return CompetitionData.competitionLocaleId; } }

    public int NumOfGroups { get { return CompetitionData.groups; } }

    public int NumOfRounds { get { return CompetitionData.rounds; } }

    public SortedList<int, Fixtures> Fixtures { get { return m_competitionFixtures; } }

    /// <summary>
    /// Null means not fetched yet, so the first read triggers one database query.
    /// </summary>
    public List<CompetitionPromotionMapping> PromotionsFrom
    {
        get
        {
            if (m_promotionsFromCompetition == null)
            {
                GetPromotionsFrom();
            }
            return m_promotionsFromCompetition;
        }
    }

    public List<CompetitionPromotionMapping> PromotionsTo
    {
        get
        {
            if (m_promotionsToCompetition == null)
            {
                GetPromotionsTo();
            }
            return m_promotionsToCompetition;
        }
    }

    public StadiumData StadiumData
    {
        get
        {
            if (m_stadiumData == null)
            {
                GetStadiumData();
            }

            return m_stadiumData;
        }
    }

    void GetStadiumData()
    {
        m_stadiumData = DatabaseManager.Instance.GetDivisionStadiumData(CompetitionData.stadiumDataId);
    }

    void GetPromotionsFrom()
    {

        m_promotionsFromCompetition = DatabaseManager.Instance.GetPromotionsFromCompetition(CompetitionData.id);
        // Sorted ascending by qualificationTypeId, so DoPromotionPlaces handles negative
        // bottom-of-table positions before positive positions and the named promotion types.
        m_promotionsFromCompetition.Sort((p1, p2) => p1.qualificationTypeId.CompareTo(p2.qualificationTypeId));

    }

    void GetPromotionsTo()
    {
        m_promotionsToCompetition = DatabaseManager.Instance.GetPromotionsToCompetition(CompetitionData.id);
    }

    // Init competition as class
    public static Competition InitCompetition(int competitionId)
    {
        // Grab basic competition data
        CompetitionData compData = DatabaseManager.Instance.GetCompetition(competitionId);
        if (compData == null)
        {
            Debug.LogError("Failed to get competition data for id: " + competitionId);
            return null;
        }

        // Use that to get the extended competition data and construct the class
        switch (compData.competitionTypeId)
        {
            case CompetitionDefines.ECompetitionType.League:
                {
                    var competition = new LeagueCompetition(compData);
                    return competition;

                }
            case CompetitionDefines.ECompetitionType.Cup:
                {
                    var competition = new CupCompetition(compData);
                    return competition;
                }
            case CompetitionDefines.ECompetitionType.BestPlaced:
                break;
            case CompetitionDefines.ECompetitionType.Pool:
                break;
            case CompetitionDefines.ECompetitionType.LeagueContinuation:
                break;
            case CompetitionDefines.ECompetitionType.RegionSort:
                break;
            case CompetitionDefines.ECompetitionType.Preseason:
                throw new NotImplementedException();
            default:
                break;
        }

        return null;
    }


    public abstract void SetupCompetition();

    public abstract void SaveCompetition();

    public virtual void EndCompetition()
    {
        DatabaseManager.DynamicDB.Insert(new CompetitionEnd { competitionId = CompetitionData.id });

    }

    public abstract void SeasonEnd();
    public abstract void SeasonCleanup();

    /// <summary>
    /// Mathf.Max gives a competition with zero groups one pool, so pool 0 always exists for the
    /// league-only helpers that read m_competitionTeamPools[0].
    /// </summary>
    protected void CreateTeamPools()
    {
        int numPools = Mathf.Max(NumOfGroups, 1);

        m_competitionTeamPools = new List<TeamPool>(numPools);

        for (int i = 0; i < numPools; ++i)
        {
            m_competitionTeamPools.Add(new TeamPool(CompetitionData.id, i));
        }
    }

    /// <summary>
    /// Order matters: the pools must exist before the subclass GetCompetitionTeams fills them, and
    /// standings are generated only once pool membership is final.
    /// </summary>
    protected void CreateTeams()
    {

        CreateTeamPools();
        GetCompetitionTeams();

        foreach (TeamPool pool in m_competitionTeamPools)
        {
            pool.GenerateStandings();
        }
    }

    // For when new teams are inserted into competition for league continuation.
    public abstract void SetupNewlyPopulatedCompetition(bool saveMatchupsToDB = false);

    protected void SaveTeams()
    {
        SaveTeamMappings();
    }

    protected abstract void GetCompetitionTeams();

    /// <summary>
    /// Each mapping resolves to a team through CareerTeamDataManager.GetTeam, so a player-team
    /// mapping adds the career team object to the pool.
    /// </summary>
    protected void PopulateTeamPool(List<TeamCompetitionMapping> mappings)
    {
        foreach (TeamCompetitionMapping teamMapping in mappings)
        {
            int pool = teamMapping.groupId;
            // An out-of-range group id is logged and clamped to the last pool instead of being
            // dropped; groupId 5 with 4 pools places the team in pool 3.
            if (pool >= m_competitionTeamPools.Count)
            {
                Debug.LogError("Invalid groupId: " + pool + " for team: " + teamMapping.teamId + " in competition: " + Name);
                pool = m_competitionTeamPools.Count - 1;

            }

            m_competitionTeamPools[pool].AddTeam(CareerTeamDataManager.GetTeam(teamMapping));
        }
    }

    /// <summary>
    /// Rebuilds every mapping from current pool membership: each team's groupId is its pool index,
    /// and the continental flag comes from this competition's locale. Old database rows for the
    /// competition are deleted before the new set is queued, so the saved mappings mirror the pools
    /// exactly.
    /// </summary>
    public void SaveTeamMappings()
    {
        List<TeamCompetitionMapping> newMappings = new List<TeamCompetitionMapping>();


        for (int poolId = 0; poolId < m_competitionTeamPools.Count; ++poolId)
        {

            List<TeamData> poolTeams = m_competitionTeamPools[poolId].Teams;
            foreach (TeamData team in poolTeams)
            {
                // Skips the id-0 placeholder team that CareerTeamDataManager.GetTeam builds.
                if (team.id == 0)
                    continue;

                TeamCompetitionMapping newMapping = new TeamCompetitionMapping();
                newMapping.teamId = team.id;
                newMapping.isFillerTeam = team.isFillerTeam;
                newMapping.competitionId = CompetitionData.id;
                newMapping.groupId = poolId;
                newMapping.continentalCompetition = CompetitionLocale == CompetitionDefines.ECompetitionLocale.Continent;


                newMappings.Add(newMapping);

            }
        }

        DatabaseManager.Instance.DeleteTeamCompMappings(CompetitionData.id);

        CareerDataManager.AddTeamCompMappings(newMappings);
    }


    // Setup Fixtures
    protected virtual void CreateFixtures()
    {
        // Queues nothing when there are no fixtures; subclasses that override this can call it to
        // queue the rounds they built.
        if (m_competitionFixtures != null && m_competitionFixtures.Count > 0)
        {
            CareerDataManager.AddFixtureForSaving(m_competitionFixtures);
        }
    }

    public abstract bool Load();


    public Fixtures GetRound(int roundNum)
    {
        // Returns null for a round number with no fixtures.
        if (m_competitionFixtures.ContainsKey(roundNum))
        {
            return m_competitionFixtures[roundNum];
        }
        return null;
    }

    /// <summary>
    /// Walks rounds in ascending key order and returns the first that is not over, or null when all
    /// are over or there are none.
    /// </summary>
    public Fixtures GetFirstUnplayedRound()
    {
        if (Fixtures == null || Fixtures.Count == 0)
            return null;

        foreach (Fixtures fixture in Fixtures.Values)
        {
            if (!fixture.roundOver)
            {
                return fixture;
            }
        }

        return null;
    }

    /// <summary>
    /// Stops at the first unplayed round, so a later round already marked over is ignored. With
    /// rounds 1 and 2 over, 3 not over and 4 over, it returns round 2.
    /// </summary>
    public Fixtures GetLastPlayedRound()
    {
        if (Fixtures == null || Fixtures.Count == 0)
            return null;

        Fixtures lastFixture = null;
        foreach (Fixtures fixture in Fixtures.Values)
        {

            if (!fixture.roundOver)
            {
                break;
            }

            lastFixture = fixture;
        }


        return lastFixture;
    }

    /// <summary>
    /// Counts rounds, not matches: one per round whose key is at least currentWeek. With
    /// onlyPlayerMatch set, only rounds with a non-null PlayerMatch count. With keys 1 to 10 and
    /// currentWeek 8, it counts rounds 8, 9 and 10, giving 3.
    /// </summary>
    public int GetNumLeagueMatchesRemaining(int currentWeek, bool onlyPlayerMatch = true)
    {
        int matchesRemaining = 0;

        foreach (KeyValuePair<int, Fixtures> fixture in m_competitionFixtures)
        {
            if (fixture.Key >= currentWeek)
            {
                if (!onlyPlayerMatch || fixture.Value.PlayerMatch != null)
                {
                    matchesRemaining++;
                }
            }
        }

        return matchesRemaining;
    }

    protected void ClearFixtures()
    {
        // The database clear runs on the current collection before the field is nulled, so the
        // fixtures must be rebuilt or reloaded before GetRound or the round walks are used again.
        DatabaseManager.Instance.ClearFixtures(m_competitionFixtures);
        m_competitionFixtures = null;
    }

    /// <summary>
    /// True as soon as any round has at least one matchup.
    /// </summary>
    protected bool HasAnyMatchups()
    {
        foreach (KeyValuePair<int, Fixtures> kvp in m_competitionFixtures)
        {
            if (kvp.Value.MatchUps.Count > 0)
                return true;
        }

        return false;
    }

    protected void ClearMatchups()
    {
        foreach (KeyValuePair<int, Fixtures> kvp in m_competitionFixtures)
        {
            Fixtures f = kvp.Value;
            f.ClearMatchups();

        }
    }

    /// <summary>
    /// Preseason results never touch standings. The pool is found from the winner's membership, and
    /// a result for teams in no pool is dropped silently.
    /// </summary>
    public void RegisterWin(TeamData winningTeam, GameStatistics winningTeamStats, TeamData losingTeam, GameStatistics losingTeamStats)
    {
        if (CompetitionType == CompetitionDefines.ECompetitionType.Preseason)
        {
            return;
        }

        Standings standings = FindStandings(winningTeam, losingTeam);

        if (standings != null)
        {
            standings.RegisterWin(winningTeam.id, winningTeamStats, losingTeam.id, losingTeamStats);
        }

    }

    public void RegisterDraw(TeamData team1, GameStatistics team1Stats, TeamData team2, GameStatistics team2Stats)
    {
        if (CompetitionType == CompetitionDefines.ECompetitionType.Preseason)
        {
            return;
        }

        Standings standings = FindStandings(team1, team2);

        if (standings != null)
        {
            standings.RegisterDraw(team1.id, team1Stats, team2.id, team2Stats);
        }
    }

    /// <summary>
    /// Only team1's membership is checked; team2 is taken to be in the same pool. Returns null when
    /// team1 is in no pool.
    /// </summary>
    private Standings FindStandings(TeamData team1, TeamData team2)
    {
        foreach (TeamPool pool in m_competitionTeamPools)
        {

            if (pool.Teams.Find(t => t.id == team1.id) != null)
            {
                // Teams are in the same pool
                return pool.Standings;
            }

        }
        return null;
    }

    /// <summary>
    /// Runs in two phases. First, for leagues, each pool's team ids are recorded in sorted
    /// standings order. Then each outgoing promotion mapping is handled by its qualificationTypeId,
    /// and all writes go through PromoteTeam.
    /// </summary>
    protected virtual void DoPromotionPlaces()
    {
        Dictionary<int, List<int>> qualificationLog = new Dictionary<int, List<int>>();
        int playerTeamId = CareerManager.PlayerData.TeamId;



        // Pool count is at least 1, the same as CreateTeamPools. For non-league types no list is
        // stored, so qualificationLog stays empty.
        for (int poolId = 0; poolId < Mathf.Max(1, NumOfGroups); ++poolId)
        {
            switch (CompetitionType)
            {
                case CompetitionDefines.ECompetitionType.League:
                    {

                        qualificationLog[poolId] = new List<int>(m_competitionTeamPools[poolId].Teams.Count);

                        foreach (StandingsEntry standingsEntry in m_competitionTeamPools[poolId].Standings.GetSortedStandings())
                        {
                            qualificationLog[poolId].Add(standingsEntry.TeamID);
                        }

                        break;
                    }

                case CompetitionDefines.ECompetitionType.Cup:
                    break;
                case CompetitionDefines.ECompetitionType.BestPlaced:
                    break;
                case CompetitionDefines.ECompetitionType.Pool:
                    break;
                case CompetitionDefines.ECompetitionType.LeagueContinuation:
                    break;
                case CompetitionDefines.ECompetitionType.RegionSort:
                    break;
                default:
                    break;
            }
        }


        foreach (CompetitionPromotionMapping promotion in PromotionsFrom)
        {

            // use promotion.qualificationTypeId for knowing what division to move team to

            CompetitionData promoteTo = DatabaseManager.Instance.GetCompetition(promotion.promoteToCompId);



            int qualType = promotion.qualificationTypeId;
            // Types with a named constant are handled here or elsewhere. Any other value falls to
            // the default case and is read as a standings position.
            switch (qualType)
            {
                // National Promotion
                case CompetitionDefines.CompPromotion_Local:                // No specific, just promote to the next competition, do nothing
                case CompetitionDefines.CompPromotion_Seed:
                case CompetitionDefines.CompPromotion_Global:
                    break;

                // Won local cup
                case CompetitionDefines.CompPromotion_LocalCupWinner:
                    {
                        // Cup winners are promoted without removing their mapping to this
                        // competition.
                        List<int> cupWinners = GetResultTeams(true);
                        foreach (int teamId in cupWinners)
                        {
                            PromoteTeam(teamId, CompetitionData.id, promoteTo, false);
                        }


                    }
                    break;

                case CompetitionDefines.CompPromotion_LocalCupLoser:
                    {
                        List<int> cupLoosers = GetResultTeams(false);
                        foreach (int teamId in cupLoosers)
                        {
                            PromoteTeam(teamId, CompetitionData.id, promoteTo, false);
                        }
                    }
                    break;

                // Handled elsewhere
                case (int)CompetitionDefines.EQualificationType.WinningTeamElseLosing:
                case (int)CompetitionDefines.EQualificationType.WinningTeamElseHighestInLeague:
                case CompetitionDefines.CompPromotion_Level3League:
                case CompetitionDefines.CompPromotion_FillerTeam:
                    break;

                // Ranks teams across all pools with StandingsComparer, removes those already
                // mapped to the target competition, and promotes the first four of the rest.
                case (int)CompetitionDefines.EQualificationType.NextBestTeams:
                    {
                        // Promote the four best sorted teams that are not already in the target competition
                        List<TeamCompetitionMapping> preformedPromotions = DatabaseManager.Instance.GetTeamsOfOngoingCompetition(promotion.promoteToCompId);
                        List<int> seedTeams = GetTeamsBestSort();

                        seedTeams.RemoveAll(t => (preformedPromotions.Find(p => p.teamId == t)) != null);

                        for (int i = 0; i < 4; ++i)
                        {
                            PromoteTeam(seedTeams[i], CompetitionData.id, promoteTo, RemovePreviousLeagueMapping(promoteTo));
                        }

                    }
                    break;

                // League position promotion
                default:
                    {

                        // A non-league competition returns here, which ends the whole promotion
                        // pass and skips any later mappings.
                        if (CompetitionType != CompetitionDefines.ECompetitionType.League)
                        {
                            Debug.LogError("Trying to do league type promotion on non-league competition");
                            return;
                        }
                        else
                        {
                            bool teamPromoted = false;

                            foreach (List<int> qualifierList in qualificationLog.Values)
                            {
                                // Find the team that has the requested position
                                int standingsIndex = promotion.qualificationTypeId > 0 ? (promotion.qualificationTypeId - 1) : (qualifierList.Count + promotion.qualificationTypeId);
                                if (standingsIndex < 0 || standingsIndex >= qualifierList.Count)
                                {
                                    Debug.LogError("Invalid list index: " + standingsIndex + " Group max: " + qualifierList.Count + " qualType: " + promotion.qualificationTypeId);
                                    // break leaves the pool loop, so an invalid position also
                                    // skips the same promotion in every remaining pool.
                                    break;
                                }

                                int currentTeamID = qualifierList[standingsIndex];

                                Debug.Log("Fetch team that finished position " + promotion.qualificationTypeId + " found " + currentTeamID);
                                if (CompetitionData == null || promoteTo == null)
                                {
                                    Debug.LogError("ID: " + promotion.promoteToCompId);
                                    continue;
                                }

                                if (!teamPromoted)
                                {
                                    teamPromoted = qualifierList.Contains(playerTeamId);
                                }

                                // Store the promotion in the db
                                PromoteTeam(currentTeamID, CompetitionData.id, promoteTo, RemovePreviousLeagueMapping(promoteTo));
                            }
                        }
                    }
                    break;
            }



        }
    }

    /// <summary>
    /// The old mapping is removed only when a league team moves to a non-continental competition. A
    /// team qualifying for a continental competition keeps its domestic league mapping alongside
    /// the new one.
    /// </summary>
    private bool RemovePreviousLeagueMapping(CompetitionData promoteToComp)
    {
        return CompetitionData.competitionTypeId == CompetitionDefines.ECompetitionType.League &&
            promoteToComp.competitionLocaleId != CompetitionDefines.ECompetitionLocale.Continent;
    }

    private bool IsTeamInCompetition(int teamId)
    {
        foreach (TeamPool pool in m_competitionTeamPools)
        {

            if (pool.Teams.Find(t => t.id == teamId) != null)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Only cups can go to overtime. With single legs, any level score does. With two legs, the
    /// first unplayed round decides: a first leg returns false. Otherwise the previous round's
    /// matchup gives the first-leg score with sides reversed. For example, leg 1 A 2-1 B, then leg
    /// 2 B 2-1 A: score1 = 1+2 = 3 and score2 = 2+1 = 3. Each side also has 1 away goal, so the tie
    /// holds and overtime is played.
    /// </summary>
    public bool ShouldMatchGotoOvertime(int homeTeamId, GameStatistics homeTeamStats, int awayTeamId, GameStatistics awayTeamStats)
    {
        if (CompetitionType != CompetitionDefines.ECompetitionType.Cup)
            return false;


        // Only check non-final rounds for both results
        if (CompetitionData.legs < 2)
        {
            return homeTeamStats.Goals == awayTeamStats.Goals;
        }

        Fixtures first = null;
        foreach (Fixtures f in m_competitionFixtures.Values)
        {
            if (!f.roundOver)
            {
                if (f.leg < 2)
                {
                    return false;
                }

                if (first == null)
                {
                    Debug.LogError("No previous fixture found for overtime check!");
                    return false;
                }

                MatchUp m1 = first.FindMatch(homeTeamId, awayTeamId);

                int score1 = m1.awayTeamScore + homeTeamStats.Goals;
                int score2 = m1.homeTeamScore + awayTeamStats.Goals;

                if (score1 == score2)
                {
                    // With aggregates level, overtime is needed only if away goals are level too;
                    // otherwise away goals have already settled the tie.
                    return m1.awayTeamScore == awayTeamStats.Goals;
                }
            }

            first = f;
        }

        return false;
    }

    /// <summary>
    /// Walks rounds in order, keeping the previous round in first. Only rounds whose leg equals the
    /// competition's leg count produce results. For a bye or a single-leg cup, the matchup decides
    /// on its own. For two legs, the aggregate is used, with ties broken by away goals and then by
    /// the deciding leg's penalties.
    /// </summary>
    public List<int> GetResultTeams(bool winning)
    {

        List<int> teams = new List<int>();


        if (m_competitionFixtures == null || CompetitionData == null)
            return teams;

        Fixtures first = null;
        foreach (Fixtures f in m_competitionFixtures.Values)
        {

            if (f == null || f.MatchUps == null)
            {
                continue;
            }

            if (f.leg == CompetitionData.legs)
            {
                foreach (MatchUp m in f.MatchUps)
                {
                    if (m == null)
                        continue;


                    if (m.IsBye || CompetitionData.legs < 2)
                    {
                        int winningTeamId = winning ? m.GetWinningTeam() : m.GetLosingTeam();
                        // -1 means the matchup yields no team for the requested side, so nothing
                        // is added.
                        if (winningTeamId != -1)
                        {
                            teams.Add(winningTeamId);
                        }

                    }
                    else
                    {

                        // The previous round holds the first leg with sides reversed. Leg 1 A 1-0
                        // B and leg 2 B 2-1 A give score1 = 1+1 = 2 for A and score2 = 0+2 = 2 for
                        // B. A has 1 away goal against B's 0, so A goes through.
                        MatchUp m2 = first.FindMatch(m.homeTeamId, m.awayTeamId);

                        int score1 = m2.homeTeamScore + m.awayTeamScore;
                        int score2 = m2.awayTeamScore + m.homeTeamScore;

                        // allaway goals scored
                        if (score1 > score2)
                        {
                            teams.Add(winning ? m.awayTeamId : m.homeTeamId);
                        }
                        else if (score2 > score1)
                        {
                            teams.Add(winning ? m.homeTeamId : m.awayTeamId);
                        }
                        else
                        {
                            if (m2.awayTeamScore > m.awayTeamScore)
                            {
                                teams.Add(winning ? m2.awayTeamId : m2.homeTeamId);
                            }
                            else if (m.awayTeamScore > m2.awayTeamScore)
                            {
                                teams.Add(winning ? m.awayTeamId : m.homeTeamId);
                            }
                            else
                            {
                                // Both penalties and the winning flag are compared: with winning
                                // set, the home side is taken if it scored more penalties; without
                                // it, the home side is taken if it did not.
                                teams.Add((m.homeTeamPenaltyScore > m.awayTeamPenaltyScore) == winning ? m.homeTeamId : m.awayTeamId);
                            }
                        }
                    }

                }
            }

            first = f;
        }

        Debug.Log("Get " + teams.Count + (winning ? " winning " : " loosing ") + "teams from comp: " + CompetitionData.name);

        return teams;

    }

    /// <summary>
    /// Cups take the first team from GetResultTeams. Leagues read only pool 0's sorted standings,
    /// so in a multi-group league the winner of group 0 is returned. Failures are logged and give
    /// -1.
    /// </summary>
    public int GetWinningTeam()
    {
        if (CompetitionType == CompetitionDefines.ECompetitionType.Cup)
        {
            List<int> teams = GetResultTeams(true);
            return teams.Count > 0 ? teams[0] : -1;
        }
        else
        {
            try
            {
                if (m_competitionTeamPools.Count == 0 || m_competitionTeamPools[0].Standings == null)
                    return -1;

                var standings = m_competitionTeamPools[0].Standings.GetSortedStandings();
                return standings != null && standings.Count > 0 ? standings[0].teamId : -1;

            }
            catch (Exception e)
            {
                Debug.LogError("Failed to get winning team from league! Error: " + e.ToString());
                return -1;
            }
        }
    }

    /// <summary>
    /// Leagues take the last entry of pool 0's sorted standings. An empty or missing standings list
    /// throws inside the try and gives -1.
    /// </summary>
    public int GetLosingTeam()
    {
        if (CompetitionType == CompetitionDefines.ECompetitionType.Cup)
        {
            List<int> teams = GetResultTeams(false);
            return teams.Count > 0 ? teams[0] : -1;
        }
        else
        {
            try
            {
                List<StandingsEntry> standings = m_competitionTeamPools[0].Standings.GetSortedStandings();
                return standings[standings.Count - 1].teamId;
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to get winning team from league! Error: " + e.ToString());
                return -1;
            }
        }
    }

    /// <summary>
    /// Merges all pools' standings and sorts them with StandingsComparer, so teams are ranked
    /// across groups and not within their own group.
    /// </summary>
    protected List<int> GetTeamsBestSort()
    {
        List<int> teams = new List<int>();
        List<StandingsEntry> entries = new List<StandingsEntry>();
        foreach (TeamPool teamPool in m_competitionTeamPools)
        {
            entries.AddRange(teamPool.Standings.StandingsEntries);
        }
        entries.Sort(new StandingsComparer());

        foreach (StandingsEntry se in entries)
        {
            teams.Add(se.teamId);
        }

        return teams;

    }

    /// <summary>
    /// Deletion runs before insertion, so a team moving from a league to a non-continental
    /// competition never holds both mappings.
    /// </summary>
    protected static void PromoteTeam(int teamId, int promFromId, CompetitionData promoteTo, bool removeOldMapping)
    {
        // Delete old mapping to competition
        if (removeOldMapping)
        {
            DatabaseManager.Instance.DeleteTeamCompMapping(teamId, promFromId);
        }

        DatabaseManager.Instance.AddTeamCompMapping(teamId, promoteTo.id, promoteTo.competitionLocaleId == CompetitionDefines.ECompetitionLocale.Continent);
    }

    public bool IsPlayerLeague(CareerPlayerData playerData)
    {
        // If playerdata is null, it is not possible to check whether player is in this league.
        if (playerData == null)
        {
            return false;
        }
        // Only a league whose id matches the player's current competition counts, so cups always
        // return false.
        return CompetitionType == CompetitionDefines.ECompetitionType.League && CompetitionData.id == playerData.currentCompetitionId;
    }

    public bool IsPlayerCompetition(CareerPlayerData playerData)
    {
        if (playerData == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Needs an exact match between mapped teams and expected entrants, so both too few and too
    /// many count as not ready.
    /// </summary>
    public bool ReadyToPopulate()
    {
        var totalQualifiedTeams = DatabaseManager.Instance.CountTeamsInCompetition(CompetitionData.id);
        var slotsOpen = GetNoOfTeamsInRound();

        return totalQualifiedTeams == slotsOpen;
    }

    public void ForcePopulate()
    {
        SetupNewlyPopulatedCompetition(true);
    }

    public static Competition LoadCompetition(int competitionId)
    {
        Competition c = InitCompetition(competitionId);
        // A competition type with no class, or a failed subclass Load, both give null.
        if (c == null || !c.Load())
        {
            return null;
        }

        return c;
    }

    /// <summary>
    /// The round's fixtures are always queued. Standings of every pool are added unless
    /// onlyFixtures is set.
    /// </summary>
    public virtual void QueueSaveData(int roundNum, bool onlyFixtures = false)
    {
        // Matchups always change in a fixture, so we need to save them no matter what 
        Fixtures fixtures = GetRound(roundNum);
        CareerDataManager.AddFixtureForSaving(fixtures);

        if (!onlyFixtures)
        {
            // Standings only change if a match was played, so only store the data if we updated
            foreach (TeamPool teamPool in m_competitionTeamPools)
            {
                CareerDataManager.AddStandingsForSaving(teamPool.Standings);
            }
        }
    }

    public TeamData GetCompetitionTeam(int teamId)
    {
        foreach (TeamPool teamPool in m_competitionTeamPools)
        {
            foreach (TeamData team in teamPool.Teams)
            {
                if (team.id == teamId)
                {
                    return team;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the entry from the first pool that holds the team, or null when no pool does.
    /// </summary>
    public StandingsEntry GetTeamStandings(int teamId)
    {
        foreach (TeamPool teamPool in m_competitionTeamPools)
        {
            foreach (TeamData team in teamPool.Teams)
            {
                if (team.id == teamId)
                {
                    return teamPool.Standings.GetStandingsEntry(teamId);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Rank is a 1-based position in pool 0's sorted standings. A team not found there gets the
    /// entry count plus one, so 21 with 20 entries.
    /// </summary>
    public int GetTeamLeagueRank(int teamId)
    {
        if (CompetitionType != CompetitionDefines.ECompetitionType.League)
        {
            Debug.LogWarning("Only for leagues!");
            return -1;
        }

        int rank = 1;

        List<StandingsEntry> entries = m_competitionTeamPools[0].Standings.GetSortedStandings();
        foreach (StandingsEntry entry in entries)
        {
            if (entry.teamId != teamId)
            {
                rank++;
            }
            else
            {
                break;
            }
        }

        return rank;
    }

    /// <summary>
    /// rank is 1-based, so rank 1 reads entry 0. An out-of-range rank is caught, logged, and
    /// returns null.
    /// </summary>
    public TeamData GetTeamInRank(int rank)
    {
        if (CompetitionType != CompetitionDefines.ECompetitionType.League)
        {
            Debug.LogError("Only for leagues!");
            return null;
        }

        try
        {
            StandingsEntry entry = m_competitionTeamPools[0].Standings.GetSortedStandings()[rank - 1];
            return CareerTeamDataManager.GetTeam(entry.TeamID);
        }
        catch (Exception e)
        {
            Debug.LogError("GetTeamInRank failed! Error: " + e.ToString());
        }

        return null;
    }

    /// <summary>
    /// A national club league qualifies every team in its first pool. An international competition
    /// with no incoming promotions throws. Everything else uses GetNoOfTeamsInRound.
    /// </summary>
    public int GetNoOfQualifiers()
    {
        // National domestic league
        if (CompetitionLevel == CompetitionDefines.ECompetitionLevel.Club
            && CompetitionLocale == CompetitionDefines.ECompetitionLocale.Nation
            && CompetitionType == CompetitionDefines.ECompetitionType.League)
        {
            return m_competitionTeamPools[0].Teams.Count;
        }

        // All other competitions
        if (CompetitionLevel == CompetitionDefines.ECompetitionLevel.International && PromotionsTo.Count == 0)
        {
            throw new NotImplementedException();
        }

        return GetNoOfTeamsInRound();
    }

    /// <summary>
    /// Adds up the expected entrants from each incoming promotion mapping; some cases build the
    /// source competition and recurse into its own count.
    /// </summary>
    public int GetNoOfTeamsInRound()
    {
        // Go through all promotions and sum up all teams qualifying for this competition
        int numSum = 0;

        // We need this competition to find stuff
        Competition competition = null;

        foreach (CompetitionPromotionMapping c in PromotionsTo)
        {
            switch (c.qualificationTypeId)
            {
                // Count the teams of the same country and league rank
                case CompetitionDefines.CompPromotion_Local:
                    {
                        CompetitionData compData = DatabaseManager.Instance.GetCompetition(c.promoteFromCompId);
                        // Counts teams in the source's country and league rank. The player team is
                        // left out of the count when it is mapped to the source competition.
                        numSum += CareerTeamDataManager.CountTeamsByLeagueRank(compData.countryId,
                            compData.leagueRank,
                            DatabaseManager.Instance.IsTeamInCompetition(CareerManager.PlayerTeamId, compData.id) ? CareerManager.PlayerTeamId : -1 /* Exclude player team from counting*/);
                    }
                    break;
                case CompetitionDefines.CompPromotion_Global:
                    numSum += DatabaseManager.Instance.CountTeamsInCompNotInContinentalCompetition(c.promoteFromCompId);
                    break;
                case CompetitionDefines.CompPromotion_Seed:
                    ++numSum;
                    break;


                case CompetitionDefines.CompPromotion_LocalCupWinner:
                    {
                        competition = InitCompetition(c.promoteFromCompId);
                        // A cup yields half its own entrant count, rounded up, and at least 1: a
                        // source expecting 7 gives ceil(3.5) = 4.
                        numSum += Mathf.Max(1, Mathf.CeilToInt(competition.GetNoOfTeamsInRound() / 2.0f));
                    }
                    break;

                case CompetitionDefines.CompPromotion_LocalCupLoser:
                    {
                        competition = InitCompetition(c.promoteFromCompId);
                        numSum += Mathf.Max(1, Mathf.CeilToInt(competition.GetNoOfTeamsInRound() / 2.0f));
                    }
                    break;

                case (int)CompetitionDefines.EQualificationType.WinningTeamElseLosing:
                    numSum += 1;
                    break;

                case (int)CompetitionDefines.EQualificationType.WinningTeamElseHighestInLeague:
                    numSum += 1;
                    break;

                case CompetitionDefines.CompPromotion_Level3League:
                    numSum += DatabaseManager.Instance.CountTeamsInCompInContinentalCompetition(c.promoteFromCompId);
                    break;

                // FILL UP
                case CompetitionDefines.CompPromotion_FillerTeam:
                    numSum += c.fillerTeamCount;
                    break;

                case (int)CompetitionDefines.EQualificationType.NextBestTeams:
                    numSum += 4;
                    break;

                default:
                    competition = InitCompetition(c.promoteFromCompId);
                    // A standings-position promotion takes one team per group of the source: 1 for
                    // a league with 0 or 1 groups, 4 for 4 groups.
                    int numFromComp = Mathf.Max(competition.NumOfGroups, 1);     // Never 0 groups
                    numSum += numFromComp;
                    break;
            }
        }


        // Divide with number of rounds to get number in this round
        if (CompetitionType == CompetitionDefines.ECompetitionType.Cup && NumOfRounds > 1)
        {
            int numCupRounds = Mathf.Max(NumOfRounds, 1);
            for (int i = 0; i < numCupRounds; i++)
            {
                numSum = numSum / 2;
            }
        }

        return numSum;
    }

    public string GetRoundString(int weekNum, bool addName = true)
    {
        return Name;
    }

    public int GetTotalNoOfRounds()
    {
        return CompetitionData.GetTotalNoOfRounds();
    }

    public int GetRoundNo()
    {
        return CompetitionData.GetRoundNo();
    }

    public override string ToString()
    {
        return Name;
    }
}
