 /*
  * Runs a league on top of Competition: teams are gathered into one or more team pools, one
  * Fixtures per week is created from startWeek, and GenerateMatchups fills those weeks with a
  * rotation schedule per pool. SetupCompetition creates teams, then fixtures, then saves teams.
  * SetupNewlyPopulatedCompetition rebuilds pools from stored team mappings, saves fresh standings
  * and pairs again into the existing weeks. Load restores pools, standings and fixtures from the
  * database. IsTopDivision and IsBottomDivision classify the league from its promotion mappings,
  * and the former is cached after its first check.
  */
 using SimpleSQL;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BravoRo.Utilities.Data;
using BravoRo.Utilities.Starfruit;

namespace BravoRo.Competition
{
    public class LeagueCompetition : global::Competition
    {
        private bool? m_isTopDivision;

        public LeagueCompetition(CompetitionData competitionData)
            : base(competitionData)
        {
            
        }

        public bool IsBottomDivision
        {
            get { return this.PromotionsTo.Count == 0; }
        }

        public bool IsTopDivision
        {
            get
            {
                if (!m_isTopDivision.HasValue)
                {
                    m_isTopDivision = this.IsTopDivisionCheck();
                }
                return m_isTopDivision.Value;
            }
        }

        public override void SetupCompetition()
        {
            CreateTeams();
            CreateFixtures();
            SaveTeams();
        }

        public override void SaveCompetition()
        {
            // Unlike the cup version there is no null check, so every pool must have Standings
            // generated before this is called.
            foreach (TeamPool t in m_competitionTeamPools)
            {
                // new comp i.e. Preseason, this is not registered as an ongoing comp so new standings are required
                t.Standings.SaveNewStandings(CompetitionData.id, t.GroupNum);
            }
        }

        /// <summary>
        /// Groups are assigned round-robin as in the cup. Every pool must then hold at least max(4,
        /// size of pool 0) teams, or an exception is thrown: with 6 teams in pool 0, a pool of 5
        /// fails, and any pool under 4 fails. The new matchups are appended to whatever Fixtures
        /// m_competitionFixtures already holds.
        /// </summary>
        public override void SetupNewlyPopulatedCompetition(bool saveMatchupsToDB = false)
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
            
            int sizePerPool = Mathf.Max(4, m_competitionTeamPools[0].Teams.Count);
            foreach (TeamPool t in m_competitionTeamPools)
            {
                if (t.Teams.Count < sizePerPool)
                {
                    throw new Exception("Filler teams shouldn't be needed!");
                }
                t.GenerateStandings();
                // new comp i.e. Preseason, this is not registered as an ongoing comp so new standings are required
                t.Standings.SaveNewStandings(CompetitionData.id, t.GroupNum);
            }

            this.GenerateMatchups(saveMatchupsToDB);
        }

        public override void EndCompetition()
        {
            DoPromotionPlaces();

            base.EndCompetition();
        }

        public override void SeasonEnd()
        {
            
        }

        public override void SeasonCleanup()
        {
            
        }

        protected override void GetCompetitionTeams()
        {
            switch (CompetitionLevel)
            {
                case CompetitionDefines.ECompetitionLevel.Club:
                    this.GetClubTeams();
                    break;
                case CompetitionDefines.ECompetitionLevel.International:
                    this.GetInternationalTeams();
                    break;
            }
        }

        /// <summary>
        /// A World locale and the empty continental branch add no teams.
        /// </summary>
        private void GetClubTeams()
        {
            switch (CompetitionLocale)
            {
                case CompetitionDefines.ECompetitionLocale.Nation:
                    this.GetNationalLeagueTeams();
                    break;
                case CompetitionDefines.ECompetitionLocale.Continent:
                    this.GetContinentalLeagueTeams();
                    break;
                case CompetitionDefines.ECompetitionLocale.World:
                    break;
            }
        }

        /// <summary>
        /// Uses this league's stored entrants when there are any, otherwise every team of its
        /// country and league rank; both paths add teams to pool 0 only.
        /// </summary>
        private void GetNationalLeagueTeams()
        {
            // get teams from previous comp
            var teamCompetitionMappings = DatabaseManager.Instance.GetTeamsOfOngoingCompetition(CompetitionData.id);
            if (teamCompetitionMappings.Count > 0)
            {
                List<int> teamIds = new List<int>();
                foreach (TeamCompetitionMapping tcm in teamCompetitionMappings)
                {
                    teamIds.Add(tcm.teamId);
                }
                var teams = CareerTeamDataManager.GetTeams(teamIds);
                foreach(var t in teams)
                {
                    m_competitionTeamPools[0].AddTeam(t);
                }
            }
            else
            {
                // n.b. only one league pool
                var teams = CareerTeamDataManager.GetTeamsByLeagueRank(CompetitionData.countryId, CompetitionData.leagueRank);
                foreach (TeamData t in teams)
                {
                    m_competitionTeamPools[0].AddTeam(t);
                }
            }
        }

        private void GetInternationalTeams()
        {
            // Shuffled, then dealt round-robin so team i joins pool i % max(1, NumOfGroups), added
            // straight to the Teams list rather than through AddTeam.
            List<TeamData> competitionTeams = DatabaseManager.Instance.GetTeamsFromCompetitionMappings(CompetitionData.id);
            competitionTeams.Shuffle();
            for (int i = 0; i < competitionTeams.Count; i++)
            {
                m_competitionTeamPools[i % Mathf.Max(1, NumOfGroups)].Teams.Add(competitionTeams[i]);
            }
        }

        private void GetContinentalLeagueTeams()
        {
            
        }

        /// <summary>
        /// creates a SortedList of fixtures keyed by week number
        /// </summary>
        protected override void CreateFixtures()
        {
            // Creates one week per opponent for a single round. The count per pool comes from the
            // integer division t / max(1, NumOfGroups), done before the float cast, so CeilToInt
            // never rounds up: 20 teams in one group give 19 weeks, and 18 teams in 4 groups give
            // 18/4 = 4, so 3 weeks. Each week gets a leg-1 Fixtures keyed by its week number;
            // GenerateMatchups then fills them and base.CreateFixtures runs last.
            int t = 0;
        	foreach (TeamPool tp in m_competitionTeamPools)
        	{
        		t += tp.Teams.Count;
        	}

			// How many weeks a game is scheduled for? (Given CompType)
			int weekCount = Mathf.CeilToInt((float)(t / Mathf.Max(1, NumOfGroups))) - 1; // -1 as a team never plays itself
            Fixtures f = null;
			
            // m_competitionFixtures associates a weekNum with the fixtures of that week
            m_competitionFixtures = new SortedList<int, Fixtures>(weekCount);
            for (int i = CompetitionData.startWeek; i < CompetitionData.startWeek + weekCount; i++)
            {
				f = new Fixtures(i, CompetitionData.id, 1);
                m_competitionFixtures[f.weekNum] = f;
            }

            this.GenerateMatchups(true);
            
            base.CreateFixtures();
        }

        /// <summary>
        /// Pairs each pool's shuffled teams week by week with a rotation. In week index m, pair i
        /// joins index m + 2i with the index max(1, m) ahead, wrapping modulo the team count, with
        /// a one-step shift for pair 1 in week index 2. For 4 teams this gives (0,1),(2,3), then
        /// (1,2),(3,0), then (2,0),(3,1), so each pair meets once. Matchups from every pool go into
        /// the same weekly Fixtures, and an odd pool throws. The returned list is the last pool's
        /// shuffled copy.
        /// </summary>
        private List<TeamData> GenerateMatchups(bool saveMatchupsToDB = false)
        {
            int divisionNum = Mathf.Max(1, NumOfGroups);
            List<TeamData> shuffledTeams = null;
            for (int d = 0; d < divisionNum; d++)
            {
                shuffledTeams = new List<TeamData>(m_competitionTeamPools[d].Teams);

                shuffledTeams.Shuffle();

                if ((shuffledTeams.Count % 2) != 0)
                {
                    throw new Exception("Invalid team count!");
                }

                int matchUpIndex = 0;
                int matchUpsPerWeek = shuffledTeams.Count / 2;
                foreach (Fixtures f in m_competitionFixtures.Values)
                {
                    for (int i = 0; i < matchUpsPerWeek; i++)
                    {
                        int homeTeamIndex = matchUpIndex + i * 2;
                        int zigZagOffset;
                        // Without the shift, 4 teams in week index 2 would get (2,0) and (0,2),
                        // and teams 1 and 3 would never meet.
                        if (matchUpIndex == 2 && i == 1)
                        {
                            zigZagOffset = 1;
                        }
                        else
                        {
                            zigZagOffset = 0;
                        }
                        int awayTeamIndex = homeTeamIndex - zigZagOffset + Mathf.Max(1, matchUpIndex);
                        if (awayTeamIndex >= shuffledTeams.Count)
                        {
                            awayTeamIndex %= shuffledTeams.Count;
                        }
                        // m + 2i reaches the team count for later pairs (6 teams, week index 2,
                        // pair 2 gives 6, which wraps to 0), so the home index is wrapped too.
                        TeamData homeTeamData = shuffledTeams[(homeTeamIndex - zigZagOffset) % shuffledTeams.Count];
                        TeamData awayTeamData = shuffledTeams[awayTeamIndex];
                        MatchUp m = new MatchUp(f.weekNum, CompetitionData.id, homeTeamData.id, awayTeamData.id, -1, -1, 0, 0);
                        f.AddMatchUp(m);
                    }
                    matchUpIndex++;
                }
            }
            return shuffledTeams;
        }

        /// <summary>
        /// Follows the same order as the cup's Load, except that standings are loaded for max(1,
        /// NumOfGroups) pools rather than for however many pools exist; duplicate stored week
        /// numbers are logged and make it return false.
        /// </summary>
        public override bool Load()
        {
            var teams = DatabaseManager.Instance.GetTeamsOfOngoingCompetition(CompetitionData.id);

            CreateTeamPools();

            PopulateTeamPool(teams);

            for (int j = 0; j < Mathf.Max(1, NumOfGroups); j++)
            {
                // generate the Standings
                m_competitionTeamPools[j].GenerateStandings();
                m_competitionTeamPools[j].Standings.LoadStandings(CompetitionData.id, j);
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
        /// Gets all games for a round, where roundNum = weekNum
        /// </summary>
        /// <param name="roundNum"></param>
        /// <returns></returns>
        public Fixtures GetRoundNum(int roundNum)
        {
            // Logs every lookup; the key must be a week number present in Fixtures.
            Debug.Log("GetRoundNum: roundNum " + roundNum);
            return this.Fixtures[roundNum];
        }

        /// <summary>
        /// A league is top unless one of its PromotionsFrom mappings with qualificationTypeId 1
        /// leads to a competition of the same type, or a LeagueContinuation, in the same country
        /// and locale; a league with no mappings at all is top.
        /// </summary>
        private bool IsTopDivisionCheck()
        {
            if (PromotionsFrom.Count == 0)
            {
                return true;
            }

            bool isTopDivision = true;
            CompetitionData cd = null;
            foreach(CompetitionPromotionMapping pm in PromotionsFrom)
            {
                if (pm.qualificationTypeId == 1)
                {
                    cd = DatabaseManager.Instance.GetCompetition(pm.promoteToCompId);
                    if (cd.competitionTypeId == this.CompetitionData.competitionTypeId || cd.competitionTypeId == CompetitionDefines.ECompetitionType.LeagueContinuation)
                    {
                        if (cd.countryId == this.CompetitionData.countryId && cd.competitionLocaleId == this.CompetitionData.competitionLocaleId)
                        {
                            isTopDivision = false;
                            break;
                        }
                    }
                }
            }
            return isTopDivision;
        }

        /// <summary>
        /// Moves list1[1] to the front of list2 and list2's last team to the end of list1, leaving
        /// list1[0] fixed. Example: [A,B,C] and [D,E] become [A,C,E] and [B,D]. Returns false
        /// without change when list1 has fewer than two teams or list2 is empty.
        /// </summary>
        private bool RotateTeams(ref List<TeamData> list1, ref List<TeamData> list2)
        {
            if (list1.Count < 2 || list2.Count == 0)
            {
                return false;
            }
            TeamData moveFromList1 = list1[1];
            list1.Remove(moveFromList1);
            TeamData moveFromList2 = list2[list2.Count - 1];
            list2.Remove(moveFromList2);
            list1.Add(moveFromList2);
            list2.Insert(0, moveFromList1);

            return true;
        }
    }
}
