 /*
  * Holds one week's MatchUps for a competition and leg as a SimpleSQL row, whose [Ignore] members
  * stay in memory only. The matchup list loads lazily from the database by weekNum and
  * competitionId on first read. AddMatchUp appends and tracks the player's match, and
  * ClearMatchups deletes the stored rows as well as the list. Team news raised after the fixture
  * is collected alongside.
  */
 using System.Collections.Generic;
 using UnityEngine;
using BravoRo.Utilities.Data;
using BravoRo.Utilities.Starfruit;
using SimpleSQL;

namespace BravoRo.Competition
{
    public class Fixtures
    {
    	private List<MatchUp> m_matchUps;
        private MatchUp m_playerMatch;
    	private List<TeamNews> m_postFixtureTeamNews = new List<TeamNews>();
        
        public Fixtures()
        {
        }

        /// <summary>
        /// Starts with an empty list, so MatchUps never triggers a database load for a fixture
        /// built this way; the parameterless constructor leaves the list null for lazy loading.
        /// </summary>
        public Fixtures(int weekNum, int competitionId, int leg)
        {
            this.competitionId = competitionId;
            this.weekNum = weekNum;
            this.leg = leg;
            m_matchUps = new List<MatchUp>();
        }

        /// <summary>
        /// the unique field ID
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int fixtureId { get; set; }
        [Indexed]
        public int weekNum { get; private set; }
        public int competitionId { get; private set; }
        public int leg { get; set; }
        public bool roundOver { get; set; }
        [Ignore]
        public MatchUp PlayerMatch
        {
            // A null result is not cached, so a fixture with no player match rescans the list on
            // every read.
            get
            {
                if (m_playerMatch == null)
                {
                    m_playerMatch = this.FindPlayerMatch();
                }
                return m_playerMatch;
            }
            private set
            {
                m_playerMatch = value;
            }
        }
        [Ignore]
        public List<MatchUp> MatchUps
        {
            get
            {
                if (m_matchUps == null)
                {
                    LoadMatchUps();
                }
                return m_matchUps;
            }
        }
        [Ignore]
        public List<TeamNews> PostFixtureTeamNews
        {
            get
            {
                return m_postFixtureTeamNews;
            }
        }

        /// <summary>
        /// Each non-AI matchup replaces PlayerMatch, so with several the last one added wins, while
        /// FindPlayerMatch returns the first.
        /// </summary>
        public void AddMatchUp(MatchUp matchUp)
        {
            if (m_matchUps == null)
            {
                m_matchUps = new List<MatchUp>();
            }
            m_matchUps.Add(matchUp);
            if (!matchUp.IsAIMatch)
            {
                this.PlayerMatch = matchUp;
            }
        }

        /// <summary>
        /// Reads the field directly rather than MatchUps, so the list must already exist through
        /// the three-argument constructor, AddMatchUp or a read of MatchUps.
        /// </summary>
        public void ClearMatchups()
        {
            if (m_matchUps.Count > 0)
            {
                DatabaseManager.Instance.DeleteObjects(m_matchUps);
                m_matchUps.Clear();
            }
        }

        public MatchUp FindPlayerMatch()
        {
            foreach (MatchUp m in this.MatchUps)
            {
                if (!m.IsAIMatch)
                {
                    return m;
                }
            }
            return null;
        }

        public MatchUp FindMatch(int team1, int team2)
        {
            foreach (MatchUp m in this.MatchUps)
            {
                // Matches the pair in either home/away order and returns the first hit, or null
                // when none matches.
                if ((m.homeTeamId == team1 && m.awayTeamId == team2) || (m.homeTeamId == team2 && m.awayTeamId == team1))
                {
                    return m;
                }
            }
            return null;
        }

    	private void LoadMatchUps()
    	{
            m_matchUps = DatabaseManager.Instance.LoadMatchUps(weekNum, competitionId);
            if (m_matchUps == null)
            {
                m_matchUps = new List<MatchUp>();
            }
    	}

        public void AddPostMatchTeamNews(TeamNews teamNews)
        {
            if (teamNews == null)
            {
                return;
            }
    		m_postFixtureTeamNews.Add(teamNews);
        }

        /// <summary>
        /// Both a null list and an empty list are ignored.
        /// </summary>
        public void AddPostMatchTeamNews(List<TeamNews> teamNews)
        {
            if (teamNews == null)
            {
                return;
            }
            if (teamNews.Count > 0)
            {
                m_postFixtureTeamNews.AddRange(teamNews);
            }
        }
    }
}
