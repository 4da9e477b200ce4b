using SimpleSQL;

/// <summary>
/// The career of the player (dynamic table CareerPlayerData, one row): which cup, season and
/// week, and the player's team.
/// </summary>
public class CareerPlayerData
{
    private SummaryData m_summaryData;

    [PrimaryKey]
    public int id { get; set; }
    public int startCompetitionId { get; set; }
    public string teamName { get; set; }
    public int TeamId { get; set; }
    public int seasonNumber { get; set; }
    public int weekNumber { get; set; }
    public int currentCompetitionId { get; set; }

    [Ignore]
    public PlayerTeam Team { get; private set; }

    /// <summary>
    /// This season's summary, loaded from the dynamic database or made and stored there.
    /// </summary>
    [Ignore]
    public SummaryData SummaryData
    {
        get
        {
            if (m_summaryData == null || m_summaryData.seasonNumber != seasonNumber)
            {
                m_summaryData = DatabaseManager.Instance.LoadSummaryData(seasonNumber);
                if (m_summaryData == null)
                {
                    m_summaryData = new SummaryData(this);
                    DatabaseManager.Instance.InsertObject(m_summaryData);
                }
            }
            return m_summaryData;
        }
    }

    public CareerPlayerData()
    {
    }

    public CareerPlayerData(int startCompetitionId, string teamName)
    {
        this.startCompetitionId = startCompetitionId;
        this.currentCompetitionId = startCompetitionId;
        this.teamName = teamName;
    }

    public void AssignTeam(PlayerTeam team)
    {
        Team = team;
        TeamId = team.id;
    }

    /// <summary>
    /// Reads the player's team and its squad back from the dynamic database.
    /// </summary>
    public void LoadPlayerTeam()
    {
        Team = DatabaseManager.Instance.LoadPlayerTeam();
        Team.Players = DatabaseManager.Instance.LoadPlayerPlayers();
        foreach (PlayerData player in Team.Players)
        {
            player.SetFormations();
        }
    }

    public void Save()
    {
        DatabaseManager.Instance.UpdateObject(this);
        DatabaseManager.Instance.SavePlayerTeam(Team);
    }
}
