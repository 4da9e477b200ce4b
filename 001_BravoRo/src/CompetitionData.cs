using BravoRo.Competition;
using SimpleSQL;

/// <summary>
/// One competition of the static database: a group stage (league) or a knock-out stage (cup) of
/// a tournament. The stages of one tournament are chained by CompetitionPromotionMapping.
/// </summary>
public class CompetitionData
{
    [PrimaryKey]
    public int id { get; set; }
    public string name { get; set; }
    public string shortName { get; set; }
    public int countryId { get; set; }
    public int leagueRank { get; set; }
    public CompetitionDefines.ECompetitionType competitionTypeId { get; set; }
    public CompetitionDefines.ECompetitionLevel competitionLevelId { get; set; }
    public CompetitionDefines.ECompetitionLocale competitionLocaleId { get; set; }
    public int groups { get; set; }
    public int rounds { get; set; }
    public int legs { get; set; }
    public int startWeek { get; set; }
    public int duration { get; set; }
    public int stadiumDataId { get; set; }
    public bool isVisibleToUser { get; set; }
    public bool skipFirstSeason { get; set; }
    public bool firstMeetLastMode { get; set; }

    /// <summary>
    /// The number of weeks the competition is played over.
    /// </summary>
    public int GetTotalNoOfRounds()
    {
        return duration;
    }

    /// <summary>
    /// The number of knock-out rounds held in this competition.
    /// </summary>
    public int GetRoundNo()
    {
        return rounds;
    }
}
