 /*
  * Builds and runs a knock-out cup on top of Competition. It gathers entrants from the
  * competitions listed in PromotionsTo, deals them round-robin into team pools, and pairs them
  * into MatchUps held in Fixtures objects keyed by week number in m_competitionFixtures.
  * SetupCompetition drives first-time creation through CreateTeams, CreateFixtures and SaveTeams.
  * SetupNewlyPopulatedCompetition rebuilds pools and pairings from team mappings already stored in
  * the database, deleting each week's old matchups before inserting new ones. Load restores pools,
  * standings and fixtures from the database. EndCompetition settles promotion places and, when
  * IsCupFinal holds, registers a win if the player's team is among the result teams.
  */
 using System;
using System.Collections.Generic;
 using UnityEngine;
using BravoRo.Utilities.Data;
using BravoRo.Utilities.Starfruit;
using SimpleSQL;
using System.Linq;
using Random = UnityEngine.Random;

namespace BravoRo.Competition.Cups
{
    public class CupCompetition : global::Competition
    {
        /// <summary>
        /// Cached result of IsCupFinalCheck; null until IsCupFinal is first called, and never reset
        /// afterwards.
        /// </summary>
        private bool? m_isCupFinal;

        public CupCompetition(CompetitionData competitionData)
            : base(competitionData)
        {
        }

        /// <summary>
        /// Which steps run depends on level and locale. Club cups in a nation or on a continent
        /// create teams and fixtures, and a club cup with World locale creates neither.
        /// International cups create fixtures either after CreateTeams (no PromotionsTo mappings)
        /// or after CreateTeamPools alone. SaveTeams runs in every case.
        /// </summary>
        public override void SetupCompetition()
        {
            switch (CompetitionLevel)
            {
                case CompetitionDefines.ECompetitionLevel.Club:
                    {
                        if (CompetitionLocale == CompetitionDefines.ECompetitionLocale.Nation || CompetitionLocale == CompetitionDefines.ECompetitionLocale.Continent)
                        {
                            CreateTeams();
                            CreateFixtures();
                        }
                    }
                    break;
                case CompetitionDefines.ECompetitionLevel.International:
                    {
                        if (PromotionsTo.Count == 0)
                        {
                            // World Cup type full-field cup
                            CreateTeams();
                        }
                        else
                        {
                            // Euros style
                            CreateTeamPools();

                        }
                        CreateFixtures();
                    }
                    break;
            }

            SaveTeams();
        }

        /// <summary>
        /// Only pools whose Standings exist are saved, keyed by competition id and the pool's
        /// GroupNum; pools without standings are skipped without notice.
        /// </summary>
        public override void SaveCompetition()
        {
            foreach (TeamPool t in m_competitionTeamPools)
            {
                if (t.Standings != null)
                {
                    // instead of standings cupPiles should be used => each KO round has a pile which can be derived from either the team schedule and/or fixtures
                    t.Standings.SaveNewStandings(CompetitionData.id, t.GroupNum);
                }
            }
        }

        /// <summary>
        /// Rebuilds the cup from entrants already recorded for this competition. Mapping k goes to
        /// group k % max(1, NumOfGroups), so with 3 groups mappings 0..5 land in groups
        /// 0,1,2,0,1,2, and that group is written back to the database. Standings are generated and
        /// saved before any pairing. Every existing week's matchups are then deleted and replaced
        /// with freshly paired ones.
        /// </summary>
        public override void SetupNewlyPopulatedCompetition(bool saveMatchupsToDB)
        {
            CreateTeamPools();

            var teams = DatabaseManager.Instance.GetTeamsOfOngoingCompetition(CompetitionData.id);
            bool playerIsPresent = false;
            for (int k = 0; k < teams.Count; k++)
            {
                var t = teams[k];
                t.groupId = k % Mathf.Max(1, NumOfGroups);
                m_competitionTeamPools[t.groupId].AddTeam(CareerTeamDataManager.GetTeam(t.teamId));
                DatabaseManager.Instance.UpdateTeamGroup(t.id, t.groupId);

                if (!playerIsPresent)
                {
                    playerIsPresent = (t.teamId == CareerManager.PlayerTeamId);
                }
            }

            foreach (TeamPool t in m_competitionTeamPools)
            {
                t.GenerateStandings();
                // instead of standing cupPiles should be used
                t.Standings.SaveNewStandings(CompetitionData.id, t.GroupNum);
            }

            foreach (Fixtures f in m_competitionFixtures.Values)
            {
                // ClearMatchups deletes this week's stored MatchUp rows as well as the in-memory
                // list, so the insert at the end of the loop does not leave old rows beside the
                // new ones.
                f.ClearMatchups();

                foreach (TeamPool tPool in m_competitionTeamPools)
                {
                    // An odd pool gets a placeholder team with id 0 so every team has an opponent;
                    // the padding stays in tPool.Teams, so later weeks in this loop see an even
                    // count and add no more placeholders.
                    if ((tPool.Teams.Count % 2) != 0)
                    {
                        tPool.Teams.Add(new TeamData() { id = 0, name = "Footy", leagueRank = 0 });
                        Debug.LogError("Footy TEAM ADDED -> SHOULD NEVER HAPPEN!");
                    }

                    // In this mode the first-listed team is always home, whatever f.leg is; only
                    // the adjacent-pair branch below swaps home and away by leg.
                    if (CompetitionData.firstMeetLastMode)
                    {
                        // Pairs the pool as two blocks: the first Count-4 teams are split into
                        // halves of groupPairCount and crossed, and the last four are paired outer
                        // with outer and inner with inner. For 8 teams groupPairCount is 2, the
                        // loop gives (0,3) and (1,2), and the tail with n = 4 gives (4,7) and
                        // (6,5), so each index 0..7 appears once.
                        int groupPairCount = Mathf.Max(tPool.Teams.Count - 4, 0) / 2;
                        // Each pass emits two pairs and advances k by 2, and k + 1 <
                        // groupPairCount stops before a pass would run past the first block. For
                        // 12 teams groupPairCount is 4 and the passes give (0,5), (1,4), (2,7),
                        // (3,6).
                        for (int k = 0; k + 1 < groupPairCount; k += 2)
                        {
                            {
                                TeamData t1 = tPool.Teams[k];
                                TeamData t2 = tPool.Teams[groupPairCount + k + 1];

                                f.AddMatchUp(new MatchUp(f.weekNum, CompetitionData.id, t1.id, t2.id, -1, -1, 0, 0));
                            }

                            {
                                TeamData t1 = tPool.Teams[1 + k];
                                TeamData t2 = tPool.Teams[groupPairCount + k];

                                f.AddMatchUp(new MatchUp(f.weekNum, CompetitionData.id, t1.id, t2.id, -1, -1, 0, 0));
                            }
                        }
                        // An odd pair count leaves one pair after the loop: with 6 teams, (0,1).
                        if (groupPairCount % 2 != 0)
                        {
                            // For 10 teams groupPairCount is 3: the loop gives (0,4) and (1,3),
                            // and this adds (2,5) before the tail pairs 6 to 9.
                            TeamData t1 = tPool.Teams[groupPairCount - 1];
                            TeamData t2 = tPool.Teams[2 * groupPairCount - 1];

                            f.AddMatchUp(new MatchUp(f.weekNum, CompetitionData.id, t1.id, t2.id, -1, -1, 0, 0));
                        }
                        // The last four indices n..n+3 are paired first with fourth and third with
                        // second; with exactly 4 teams n is 0 and the block above added nothing. A
                        // 2-team pool plays its only pair, and an empty pool gets no matchups.
                        if (tPool.Teams.Count >= 4)
                        {
                            int n = tPool.Teams.Count - 4;
                            {
                                TeamData t1 = tPool.Teams[n];
                                TeamData t2 = tPool.Teams[n + 3];

                                f.AddMatchUp(new MatchUp(f.weekNum, CompetitionData.id, t1.id, t2.id, -1, -1, 0, 0));
                            }

                            {
                                TeamData t1 = tPool.Teams[n + 2];
                                TeamData t2 = tPool.Teams[n + 1];

                                f.AddMatchUp(new MatchUp(f.weekNum, CompetitionData.id, t1.id, t2.id, -1, -1, 0, 0));
                            }
                        }
                        else if (tPool.Teams.Count == 2)
                        {
                            TeamData t1 = tPool.Teams[0];
                            TeamData t2 = tPool.Teams[1];

                            f.AddMatchUp(new MatchUp(f.weekNum, CompetitionData.id, t1.id, t2.id, -1, -1, 0, 0));
                        }
                    }
                    else
                    {
                        // Adjacent teams are paired, (0,1), (2,3) and so on; leg 1 keeps the
                        // listed order for home and away and any other leg reverses it.
                        for (int k = 0; k < tPool.Teams.Count; k += 2)
                        {
                            TeamData t1 = tPool.Teams[k];
                            TeamData t2 = tPool.Teams[k + 1];

                            if (f.leg == 1)
                            {
                                f.AddMatchUp(new MatchUp(f.weekNum, CompetitionData.id, t1.id, t2.id, -1, -1, 0, 0));
                            }
                            else
                            {
                                f.AddMatchUp(new MatchUp(f.weekNum, CompetitionData.id, t2.id, t1.id, -1, -1, 0, 0));
                            }
                        }
                    }
                }

                // All of the week's matchups, across every pool, are inserted in one call after
                // the pool loop.
                DatabaseManager.Instance.InsertObjects(f.MatchUps);
            }
        }

        /// <summary>
        /// Promotion places are settled before the final check, and base.EndCompetition runs last.
        /// IsCupFinal is passed true here, but its cached value follows whichever argument the
        /// first call used.
        /// </summary>
        public override void EndCompetition()
        {
            DoPromotionPlaces();

            if (this.IsCupFinal(true))
            {
                // The result teams are compared as ids with the player's team, and a match
                // registers the competition win.
                var winners = this.GetResultTeams(true);
                foreach (var w in winners)
                {
                    if (w == CareerManager.PlayerTeamId)
                    {
                        AchievementHandler.RegisterCompetitionWin(this);
                    }
                }
            }

            base.EndCompetition();
        }

        /// <summary>
        /// Cups do no extra work at season end.
        /// </summary>
        public override void SeasonEnd()
        {
            
        }

        /// <summary>
        /// Cups do no extra work at season cleanup.
        /// </summary>
        public override void SeasonCleanup()
        {
            
        }

        /// <summary>
        /// Collects entrants, then shuffles them and deals them into the pools. Club cups on a
        /// continent count their slots from PromotionsTo and fill them from stored entrants or from
        /// random draws out of the source leagues. Every other cup, including international ones,
        /// gathers whole sets of teams per qualification type from the database.
        /// </summary>
        protected override void GetCompetitionTeams()
        {
            List<TeamData> competitionTeams = new List<TeamData>();
            List<TeamCompetitionMapping> teamCompetitionMappings = null;
            if (CompetitionLevel == CompetitionDefines.ECompetitionLevel.Club && CompetitionLocale == CompetitionDefines.ECompetitionLocale.Continent)
            {
                // continental competitions from teams within that continent
                int teamNum = 0;
                bool addToTeamNum = true;
                int fillerTeamsNum = 0;
                // Counts one slot for each mapping whose type is outside the set AllTeams,
                // AllWinningTeams, AllLosingTeams, ClubsInContinentalCups and FillerTeams. Types
                // with no case, such as NextBestTeams, keep addToTeamNum true and also count.
                // Example: mappings of types TeamsNotInContinentalCup, AllTeams and
                // WinningTeamElseLosing give teamNum 2.
                foreach (CompetitionPromotionMapping pm in PromotionsTo)
                {
                    addToTeamNum = true;
                    switch ((CompetitionDefines.EQualificationType)pm.qualificationTypeId)
                    {
                        case CompetitionDefines.EQualificationType.AllTeams:
                            addToTeamNum = false;
                            break;
                        case CompetitionDefines.EQualificationType.TeamsNotInContinentalCup:
                            break;
                        case CompetitionDefines.EQualificationType.HighestTeamNotInContinentalCup:
                            break;
                        case CompetitionDefines.EQualificationType.AllWinningTeams:
                            addToTeamNum = false;
                            break;
                        case CompetitionDefines.EQualificationType.AllLosingTeams:
                            addToTeamNum = false;
                            break;
                        case CompetitionDefines.EQualificationType.WinningTeamElseLosing:
                            break;
                        case CompetitionDefines.EQualificationType.WinningTeamElseHighestInLeague:
                            break;
                        case CompetitionDefines.EQualificationType.ClubsInContinentalCups:
                            addToTeamNum = false;
                            break;
                        case CompetitionDefines.EQualificationType.FillerTeams:
                            addToTeamNum = false;
                            // Filler counts are totalled only so that the check after selection
                            // can reject them.
                            fillerTeamsNum += pm.fillerTeamCount;
                            break;
                    }
                    if (addToTeamNum)
                    {
                        teamNum++;
                    }
                }

                // Stored entrants come first and are capped at teamNum; stored mappings beyond
                // that cap are ignored.
                teamCompetitionMappings = DatabaseManager.Instance.GetTeamsOfOngoingCompetition(CompetitionData.id);
                TeamData td;
                bool hasStoredEntrants = true;
                if (teamCompetitionMappings.Count == 0)
                {
                    hasStoredEntrants = false;
                }
                else
                {
                    foreach (TeamCompetitionMapping tcm in teamCompetitionMappings)
                    {
                        if (competitionTeams.Count < teamNum)
                        {
                            td = CareerTeamDataManager.GetTeam(tcm.teamId);
                            competitionTeams.Add(td);
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // Remaining slots are drawn at random. Each counting mapping whose source
                // competition is national adds at most one team, and the loop walks PromotionsTo
                // again from the start until the target is met. Mappings from sources that are not
                // national add nothing.
                if (competitionTeams.Count < teamNum)
                {
                    TeamData candidate = null;

                    // Candidate lists are cached per source competition id, and every drawn team
                    // is removed from its cached list, so two mappings sharing a source never draw
                    // the same team.
                    Dictionary<int, List<TeamData>> competitionTeamsCache = new Dictionary<int, List<TeamData>>();
                    List<TeamData> cachedTeams = null;
                    foreach (CompetitionPromotionMapping pm in PromotionsTo)
                    {
                        addToTeamNum = true;
                        switch ((CompetitionDefines.EQualificationType)pm.qualificationTypeId)
                        {
                            case CompetitionDefines.EQualificationType.AllTeams:
                                addToTeamNum = false;
                                break;
                            case CompetitionDefines.EQualificationType.TeamsNotInContinentalCup:
                                break;
                            case CompetitionDefines.EQualificationType.HighestTeamNotInContinentalCup:
                                break;
                            case CompetitionDefines.EQualificationType.AllWinningTeams:
                                addToTeamNum = false;
                                break;
                            case CompetitionDefines.EQualificationType.AllLosingTeams:
                                addToTeamNum = false;
                                break;
                            case CompetitionDefines.EQualificationType.WinningTeamElseLosing:
                                break;
                            case CompetitionDefines.EQualificationType.WinningTeamElseHighestInLeague:
                                break;
                            case CompetitionDefines.EQualificationType.ClubsInContinentalCups:
                                addToTeamNum = false;
                                break;
                            case CompetitionDefines.EQualificationType.FillerTeams:
                                addToTeamNum = false;
                                break;
                        }
                        if (addToTeamNum)
                        {
                            CompetitionData promoteFromCompData = DatabaseManager.Instance.GetCompetition(pm.promoteFromCompId);
                            if (promoteFromCompData.competitionLocaleId == CompetitionDefines.ECompetitionLocale.Nation)
                            {
                                if (!competitionTeamsCache.TryGetValue(promoteFromCompData.id, out cachedTeams))
                                {
                                    cachedTeams = CareerTeamDataManager.GetTeamsByLeagueRank(promoteFromCompData.countryId, promoteFromCompData.leagueRank, -1, -1, false);
                                    competitionTeamsCache[promoteFromCompData.id] = cachedTeams;
                                }
                                // Keeps drawing until it finds a team not already in a continental
                                // competition; rejected teams are removed too and are not tried
                                // again. If the list runs out first, an error is logged and the
                                // break that follows ends all further drawing.
                                do 
                                {
                                    if (cachedTeams.Count == 0)
                                    {
                                        Debug.LogError("No more foreign teams! Competition: " + CompetitionData.name);
                                        candidate = null;
                                        break;
                                    }
                                    candidate = cachedTeams.RandomElement();
                                    cachedTeams.Remove(candidate);
                                }
                                while (DatabaseManager.Instance.IsTeamInContinentalCompetition(candidate.id));

                                if (candidate != null)
                                {
                                    competitionTeams.Add(candidate);
                                    candidate = null;
                                }
                                else
                                {
                                    break;
                                }
                                if (competitionTeams.Count >= teamNum)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                // The throw comes only after all selection work, so any FillerTeams mapping on a
                // continental club cup makes the whole call fail.
                if (fillerTeamsNum > 0)
                {
                    throw new System.Exception("SHOULD NEVER ADD FILLER TEAMS TO COMPETITION!");
                }
            }
            else
            {
                // national competitions from teams within a nation
                foreach (CompetitionPromotionMapping pm in PromotionsTo)
                {
                    // Each mapping appends the teams its qualification type selects from the
                    // source competition; types without a body contribute nothing here.
                    switch ((CompetitionDefines.EQualificationType)pm.qualificationTypeId)
                    {
                        case CompetitionDefines.EQualificationType.AllTeams:
                            {
                                // Prefers the source competition's stored entrants, and with none
                                // stored falls back to every team of that competition's country
                                // and league rank. The fallback assigns a new list to
                                // competitionTeams instead of appending to it, so anything added
                                // by earlier mappings is replaced.
                                teamCompetitionMappings = DatabaseManager.Instance.GetTeamsOfOngoingCompetition(pm.promoteFromCompId);
                                if (teamCompetitionMappings.Count != 0)
                                {
                                    foreach (TeamCompetitionMapping tcm in teamCompetitionMappings)
                                    {
                                        competitionTeams.Add(CareerTeamDataManager.GetTeam(tcm.teamId));
                                    }
                                }
                                else
                                {
                                    var cd = DatabaseManager.Instance.GetCompetition(pm.promoteFromCompId);
                                    competitionTeams = CareerTeamDataManager.GetTeamsByLeagueRank(cd.countryId, cd.leagueRank);
                                }
                            }
                            break;
                        case CompetitionDefines.EQualificationType.TeamsNotInContinentalCup:
                            {
                                teamCompetitionMappings = DatabaseManager.Instance.GetTeamsOfOngoingCompetitionNotInContinentalComp(pm.promoteFromCompId);
                                foreach (TeamCompetitionMapping tcm in teamCompetitionMappings)
                                {
                                    competitionTeams.Add(CareerTeamDataManager.GetTeam(tcm.teamId));
                                }
                            }
                            break;
                        case CompetitionDefines.EQualificationType.HighestTeamNotInContinentalCup:
                            break;
                        case CompetitionDefines.EQualificationType.AllWinningTeams:
                            break;
                        case CompetitionDefines.EQualificationType.AllLosingTeams:
                            break;
                        case CompetitionDefines.EQualificationType.WinningTeamElseLosing:
                            break;
                        case CompetitionDefines.EQualificationType.WinningTeamElseHighestInLeague:
                            break;
                        case CompetitionDefines.EQualificationType.ClubsInContinentalCups:
                            {
                                teamCompetitionMappings = DatabaseManager.Instance.GetTeamsOfOngoingCompetitionInContinentalComp(pm.promoteFromCompId);
                                foreach (TeamCompetitionMapping tcm in teamCompetitionMappings)
                                {
                                    competitionTeams.Add(CareerTeamDataManager.GetTeam(tcm.teamId));
                                }
                            }
                            break;
                        case CompetitionDefines.EQualificationType.FillerTeams:
                            // FillerTeams mappings are rejected outright for these cups.
                            throw new System.Exception("NO FILLER TEAMS TO BE ADDED FROM DB DATA!");
                    }
                }
            }

            // Shuffling before the round-robin deal randomises group membership: team i goes to
            // pool i % max(1, NumOfGroups). With 10 teams and 4 groups the pools get 3, 3, 2 and 2
            // teams, which logs the warning but still deals every team.
            competitionTeams.Shuffle();

            if (competitionTeams.Count % Mathf.Max(1, NumOfGroups) != 0)
            {
                Debug.LogWarning("CupCompetition.GetCompetitionTeams: teams are not divided evenly among the groups");
            }
            for (int i = 0; i < competitionTeams.Count; i++)
            {
                m_competitionTeamPools[i % Mathf.Max(1, NumOfGroups)].AddTeam(competitionTeams[i]);
            }
        }

        /// <summary>
        /// Builds one Fixtures per leg, spaced interval weeks apart from startWeek. Teams are
        /// paired only when GetNoOfTeamsInRound equals the number of teams in the pools; otherwise
        /// that leg's Fixtures is stored empty. Example: startWeek 10, duration 12, NumOfRounds 4
        /// and 2 legs give interval 3 and fixtures at weeks 10 and 13. The weeks must differ,
        /// because SortedList.Add throws on a duplicate key, so a two-leg cup whose duration is
        /// below NumOfRounds (interval 0) fails.
        /// </summary>
        protected override void CreateFixtures()
        {
            m_competitionFixtures = new SortedList<int, Fixtures>();
            Fixtures f = null;

            int n = GetNoOfTeamsInRound();
            int t = 0;
            foreach (TeamPool tp in m_competitionTeamPools)
            {
                t += tp.Teams.Count;
            }

            int legs = Mathf.Max(CompetitionData.legs, 1);
            int curWeekNum = CompetitionData.startWeek;
            int interval = NumOfRounds > 0 ? (CompetitionData.duration / NumOfRounds) : 1;
            // build the fixtures, i.e. games to be played weeks & teams for a given comp
            for (int j = 1; j <= legs; j++)
            {
                f = new Fixtures(curWeekNum, CompetitionData.id, j);
                if (n == t)
                {
                    foreach (var tp in m_competitionTeamPools)
                    {
                        // The placeholder with id 0 is added during leg 1 and stays in the pool,
                        // so later legs pair the same padded list.
                        if ((tp.Teams.Count % 2) != 0)
                        {
                            // NOT EVEN NUMBER OF TEAMS -> ADD SOME DUMMY TEAMS
                            tp.Teams.Add(new TeamData() { id = 0, name = "Footy", leagueRank = 0 });
                            Debug.LogWarning("Forced to add a dummy team to cup: " + this.Name);
                        }

                        // First Meet Last i.e. the first team plays the last, the second plays the second last etc
                        if (CompetitionData.firstMeetLastMode)
                        {
                            // Pairs index i with lastTeamIndex as both move inward, while k only
                            // counts Count/2 pairs: 8 teams give (0,7), (1,6), (2,5), (3,4).
                            // Unlike the same mode in SetupNewlyPopulatedCompetition, legs after
                            // the first swap home and away here.
                            int i = 0;
                            int lastTeamIndex = tp.Teams.Count - 1;
                            for (int k = 0; k < tp.Teams.Count; k += 2)
                            {
                                TeamData t1 = tp.Teams[i];
                                TeamData t2 = tp.Teams[lastTeamIndex];
                                if (j == 1)
                                {
                                    f.AddMatchUp(new MatchUp(f.weekNum, CompetitionData.id, t1.id, t2.id, -1, -1, 0, 0));
                                }
                                else
                                {
                                    f.AddMatchUp(new MatchUp(f.weekNum, CompetitionData.id, t2.id, t1.id, -1, -1, 0, 0));
                                }
                                i++;
                                lastTeamIndex--;
                            }
                        }
                        else
                        {
                            for (int k = 0; k < tp.Teams.Count; k += 2)
                            {
                                TeamData t1 = tp.Teams[k];
                                TeamData t2 = tp.Teams[k + 1];
                                if (j == 1)
                                {
                                    f.AddMatchUp(new MatchUp(f.weekNum, CompetitionData.id, t1.id, t2.id, -1, -1, 0, 0));
                                }
                                else
                                {
                                    f.AddMatchUp(new MatchUp(f.weekNum, CompetitionData.id, t2.id, t1.id, -1, -1, 0, 0));
                                }
                            }
                        }
                    }
                }

                m_competitionFixtures.Add(f.weekNum, f);
                curWeekNum += interval;
            }
            // The base implementation runs only after every leg's Fixtures is in
            // m_competitionFixtures.
            base.CreateFixtures();
        }

        /// <summary>
        /// Restores state in dependency order: pools are created and filled from stored mappings,
        /// each pool's standings are generated and then loaded by pool index j, and stored fixtures
        /// are keyed by week. A duplicate week number makes SortedList.Add throw; the exception is
        /// logged and Load returns false, leaving m_competitionFixtures partly filled.
        /// </summary>
        public override bool Load()
        {
            var teams = DatabaseManager.Instance.GetTeamsOfOngoingCompetition(CompetitionData.id);

            CreateTeamPools();

            PopulateTeamPool(teams);

            for (int j = 0; j < m_competitionTeamPools.Count; j++)
            {
                TeamPool tp = m_competitionTeamPools[j];

                tp.GenerateStandings();
                tp.Standings.LoadStandings(CompetitionData.id, j);
            }

            var fixtures = DatabaseManager.Instance.LoadFixtures(CompetitionData.id);
            
            m_competitionFixtures = new SortedList<int, Fixtures>(fixtures.Count);
            try
            {
                foreach (Fixtures f in fixtures)
                {
                    m_competitionFixtures.Add(f.weekNum, f);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The first call decides the cached answer, so a later call with a different
        /// includePlayoffs still gets the first result.
        /// </summary>
        public bool IsCupFinal(bool includePlayoffs = true)
        {
            if (!m_isCupFinal.HasValue)
            {
                m_isCupFinal = this.IsCupFinalCheck(includePlayoffs);
            }
            return m_isCupFinal.Value;
        }

        /// <summary>
        /// Decides from the competitions this cup promotes into, read through promoteToCompId, and
        /// treats a cup with no such mapping as the final. A national club cup stops at the first
        /// mapping whose target is national: it is the final only when includePlayoffs is set and
        /// that target is a League. A continental club cup decides from its first mapping: it is
        /// the final when the target is missing or not continental, otherwise only when the target
        /// starts earlier than this cup. Every other case leaves the default true.
        /// </summary>
        private bool IsCupFinalCheck(bool includePlayoffs)
        {
            if (PromotionsFrom.Count == 0)
            {
                return true;
            }

            bool isCupFinal = true;
            CompetitionData cd = null;
            foreach (CompetitionPromotionMapping pm in PromotionsFrom)
            {
                if (CompetitionLevel == CompetitionDefines.ECompetitionLevel.Club)
                {
                    if (CompetitionLocale == CompetitionDefines.ECompetitionLocale.Nation)
                    {
                        cd = DatabaseManager.Instance.GetCompetition(pm.promoteToCompId);
                        if (cd.competitionLocaleId == CompetitionDefines.ECompetitionLocale.Nation)
                        {
                            if (includePlayoffs && cd.competitionTypeId == CompetitionDefines.ECompetitionType.League)
                            {
                                return true;
                            }
                            return false;
                        }
                    }
                    else if (CompetitionLocale == CompetitionDefines.ECompetitionLocale.Continent)
                    {
                        if (CompetitionLocale == CompetitionDefines.ECompetitionLocale.Continent)
                        {
                            cd = DatabaseManager.Instance.GetCompetition(pm.promoteToCompId);
                            if (cd == null || cd.competitionLocaleId != CompetitionDefines.ECompetitionLocale.Continent)
                            {
                                return true;
                            }
                            else
                            {
                                return cd != null ? (cd.startWeek < CompetitionData.startWeek) : true;
                            }
                        }
                    }
                    else if (CompetitionLocale == CompetitionDefines.ECompetitionLocale.World)
                    {
                        
                    }
                }
                else if (CompetitionLevel == CompetitionDefines.ECompetitionLevel.International)
                {
                    
                }
            }
            return isCupFinal;
        }
    }
}
