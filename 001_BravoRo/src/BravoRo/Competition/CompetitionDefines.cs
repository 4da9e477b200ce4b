 using UnityEngine;
using  BravoRo.Competition;
using  BravoRo.Competition.Cups;
using  BravoRo.Announcements;
using  BravoRo.Starfruit;
using  BravoRo.Utilities;
using  BravoRo.Utilities.Data;
 using SmartLocalization;
 using SimpleSQL;
 using System.Xml.Serialization;

namespace BravoRo.Competition
{
	public class CompetitionDefines
	{
        public enum ECompetitionLevel
        {
            Club = 0,           // club teams
            International       // international teams
        }

        public enum ECompetitionLocale
        {
            Nation = 0,         // within a country
            Continent,          // spans over a continent
            World               // spans over the globe
        }
     
        public enum ECompetitionType
        {
            League = 0,         // standard league comp
            Cup,                // knock-out cup comp
            BestPlaced,         // select top placed teams
            Pool,               // statically defined teams
            LeagueContinuation, // i.e. continental round robin
            RegionSort,         // sort teams into regions based on geographical metrics
            /// <summary>
            /// Set well apart from the other values, so adding more ordinary competition types
            /// never collides with it.
            /// </summary>
            Preseason = 100
        }

        /// <summary>
        /// Values start at 100 and are compared with the stored qualificationTypeId cast to this
        /// enum; ids outside these values match no case and are skipped by every switch over them.
        /// </summary>
        public enum EQualificationType
        {
            AllTeams = 100,
            TeamsNotInContinentalCup = 101,
            HighestTeamNotInContinentalCup = 102,
            AllWinningTeams = 103,
            AllLosingTeams = 104,
            WinningTeamElseLosing = 105,
            WinningTeamElseHighestInLeague = 106,
            ClubsInContinentalCups = 107,
            NextBestTeams = 108,
            /// <summary>
            /// Counted separately from the other types: its fillerTeamCount adds to a filler total
            /// rather than to the qualifying-team count.
            /// </summary>
            FillerTeams = 200,
        }

        // Qualification type ids under the names Competition.cs reads them by.
        public const int CompPromotion_Local = (int)EQualificationType.AllTeams;
        public const int CompPromotion_Global = (int)EQualificationType.TeamsNotInContinentalCup;
        public const int CompPromotion_Seed = (int)EQualificationType.HighestTeamNotInContinentalCup;
        public const int CompPromotion_LocalCupWinner = (int)EQualificationType.AllWinningTeams;
        public const int CompPromotion_LocalCupLoser = (int)EQualificationType.AllLosingTeams;
        public const int CompPromotion_Level3League = (int)EQualificationType.ClubsInContinentalCups;
        public const int CompPromotion_FillerTeam = (int)EQualificationType.FillerTeams;
    }
}
