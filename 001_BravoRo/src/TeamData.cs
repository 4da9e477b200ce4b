/*
 * Maps a team row and adds runtime-only state: the selected formation, a skill modifier, and AI
 * settings fetched by league rank on first use. Subclasses can override IsPlayerTeam and
 * GetFullTeamData.
 */
using System.Linq;
using SmartLocalization;
using UnityEngine;
using SimpleSQL;

public class TeamData
{    
    private CompetitionAISettings m_aiSettings;

    #region DB VARIABLES
    [PrimaryKey]
    public int id { get; set; }
    public string name { get; set; }
    public string abbrevation { get; set; }
    public int leagueRank { get; set; }
    public int startCompetitionid { get; set; }
    public int countryId { get; set; }
    public EFormationType defaultFormation { get; protected set; }
    public int skillStars { get; set; }
    public int classicTeamId { get; set; }
    /// <summary>
    /// SkipBuild keeps this column out of DatabaseHelper.BuildInsertStatement, though it remains a
    /// table column.
    /// </summary>
    [SkipBuild]
    public bool isFillerTeam { get; set; }
    #endregion

    [Ignore]
    public EFormationType selectedFormation { get; set; }

    [Ignore]
    public int skillModifier;

    [Ignore]
    public virtual bool IsPlayerTeam { get { return false; } }

    [Ignore]
    public CompetitionAISettings AISettings
    {
        get
        {
            // The settings are fetched once by leagueRank and then cached, so changing leagueRank
            // later does not refresh them.
            if (m_aiSettings == null) {
                GetAISettings();
            }
            return m_aiSettings;
        }
    }

    public TeamData()
    {
        isFillerTeam = false;
        selectedFormation = defaultFormation;
    }

    public virtual FullTeamData GetFullTeamData()
    {
        return CareerTeamDataManager.GetFullTeamData(id);
    }

    private void GetAISettings()
    {
        m_aiSettings = DatabaseManager.Instance.GetCompetitionAISettings(leagueRank);
    }

    /// <summary>
    /// Negative ids mark filler teams.
    /// </summary>
    public static bool IsFillerTeam(int teamId)
    {
        return teamId < 0;
    }

    /// <summary>
    /// Looks up "teamname." plus the name without " XI", then adds " XI" back: "Legends XI" uses
    /// the key "teamname.Legends" and returns its text plus " XI". A missing key returns "E:
    /// teamname.Legends XI".
    /// </summary>
    public string GetTranslatedName()
    {
        string nName = name;
        bool hasXI = nName.Contains("XI");
        if (hasXI) {
            nName = nName.Replace(" XI", string.Empty);
        }
        nName = "teamname."+nName;

        if (LanguageManager.Instance.HasKey(nName))
        {
            return LanguageManager.Instance.GetTextValue(nName) + (hasXI ? " XI" : string.Empty);
        }

        return "E: " + nName + (hasXI ? " XI" : string.Empty);
    }

    public override string ToString()
    {
        return string.Format("{0} ({1})", name, id);
    }
}
