/// <summary>
/// AI tuning for the teams of one league rank (table CompetitionAISettings).
/// </summary>
public class CompetitionAISettings
{
    public int leagueRankId { get; set; }

    public static CompetitionAISettings GetDefaultSettings()
    {
        return new CompetitionAISettings();
    }
}
