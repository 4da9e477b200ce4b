/*
 * Represents one player row. Mapped columns hold names, team, skills, appearance and the formation
 * strings, while Ignore-marked members hold runtime state that is not stored. SetFormations turns
 * the stored formationData and startPosition strings into enum positions, and the
 * FormationPosition setter writes the enum back into formationData so the two stay in step.
 * Per-match state lives in a PlayerDynamicInfo that is built on first access, from saved data in
 * career mode or empty otherwise.
 */
using System;
using System.Linq;
using UnityEngine;
using SimpleSQL;

public class PlayerData
{
    /// <summary>
    /// Created lazily by DynamicInfo, or replaced by LoadOrCreateDynamicInfo and
    /// CreateEmptyDynamicInfo.
    /// </summary>
    private PlayerDynamicInfo m_playerDynamicInfo;

    #region DB VARIABLES
    [PrimaryKey]
    public int id { get; set; }
    public int realId { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public string shirtName { get; set; }
    public int teamId { get; set; }
    public int startDivision { get; set; }
    public int speed { get; set; }
    public int strength { get; set; }
    public int stamina { get; set; }
    public int tackling { get; set; }
    public int technique { get; set; }
    public int passing { get; set; }
    public int shooting { get; set; }
    public int heading { get; set; }
    public int mentality { get; set; }
    public int flair { get; set; }
    public int age { get; set; }
    public int value { get; set; }
    public int levelNeeded { get; set; }
    public string nationality { get; set; }
    public string formationData { get; set; }
    public string startPosition { get; set; }
    public int shirtNumber { get; set; }
    public string skinColor { get; set; }
    public string hairColor { get; set; }
    public string bootsColor { get; set; }
    public string hairColorSWOS { get; set; }
    #endregion

    [Ignore]
    public bool isYouthPlayer { get; set; }

    [Ignore]
    public PlayerDynamicInfo DynamicInfo
    {
        get
        {
            // Loading runs only while the field is null, so in career mode the first read fetches
            // saved data once and later reads reuse the same object.
            if (m_playerDynamicInfo == null)
            {
                LoadOrCreateDynamicInfo();
            }
            return m_playerDynamicInfo;
        }
    }

    /// <summary>
    /// Backing field shared by BestPosition and FormationPosition; it is filled by SetFormations or
    /// by the FormationPosition setter.
    /// </summary>
    private EFormationPosition formationPosition;

    [Ignore]
    public EFormationPosition BestPosition
    {
        get
        {
            return formationPosition;
        }
    }

    [Ignore]
    public EFormationPosition StartPosition { get; set; }

    [Ignore]
    public EFormationPosition FormationPosition
    {
        get
        {
            return formationPosition;
        }
        // Assigning a position also rewrites formationData with the enum's name, which is what
        // GetPositionsString later returns uppercased.
        set
        {
            formationPosition = value;
            formationData = value.ToString();
        }
    }

    [Ignore]
    public string FormationData
    {
        get
        {
            return formationData;
        }
    }

    public void LoadOrCreateDynamicInfo(bool useRecordData = false)
    {
        // Outside career mode no saved data is read and useRecordData is ignored, which gives the
        // same result as CreateEmptyDynamicInfo. Calling this again replaces any existing info.
        m_playerDynamicInfo = GameMode.IsCareer() ? new PlayerDynamicInfo(this, DatabaseManager.Instance.LoadPlayerDynamicSaveData(this.id),useRecordData) : new PlayerDynamicInfo(this, null,false);
    }

    public void CreateEmptyDynamicInfo()
    {
        m_playerDynamicInfo = new PlayerDynamicInfo(this, null, false);
    }

    public PlayerData()
    {
        // New players start with realId -1 until a value is assigned.
        realId = -1;
    }

    /// <summary>
    /// Copies the stored columns listed below. Parsed positions and dynamic info are not copied, so
    /// the copy rebuilds them through SetFormations and DynamicInfo.
    /// </summary>
    public PlayerData(PlayerData obj)
    {
        this.id = obj.id;
        this.firstName = obj.firstName;
        this.lastName = obj.lastName;
        this.shirtName = obj.shirtName;
        this.teamId = obj.teamId;
        this.startDivision = obj.startDivision;
        this.speed = obj.speed;
        this.strength = obj.strength;
        this.stamina = obj.stamina;
        this.tackling = obj.tackling;
        this.technique = obj.technique;
        this.passing = obj.passing;
        this.shooting = obj.shooting;
        this.heading = obj.heading;
        this.mentality = obj.mentality;
        this.age = obj.age;
        this.value = obj.value;
        this.levelNeeded = obj.levelNeeded;
        this.nationality = obj.nationality;
        this.formationData = obj.formationData;
        this.startPosition = obj.startPosition;
        this.shirtNumber = obj.shirtNumber;
        this.skinColor = obj.skinColor;
        this.hairColor = obj.hairColor;
        this.bootsColor = obj.bootsColor;
        this.hairColorSWOS = obj.hairColorSWOS;
    }

    public void SetFormations()
    {
        try
        {
            // A failed parse is only logged and leaves formationPosition at its previous value;
            // the start position is still parsed afterwards.
            formationPosition = FormationPositionHelper.ParseFormationPosition(formationData);
        }
        catch (Exception)
        {
            Debug.LogError(string.Format("Failed to convert '{0}' to EFormationPosition!", formationData));
        }

        ParseStartPosition();
    }

    public void ParseStartPosition()
    {
        // A null or empty startPosition means the player starts on the bench. A string that fails
        // to parse is logged and leaves StartPosition unchanged.
        if (!string.IsNullOrEmpty(startPosition))
        {
            try
            {
                StartPosition = FormationPositionHelper.ParseFormationPosition(startPosition);
            }
            catch (Exception)
            {
                Debug.LogError(string.Format("Failed to convert startPosition '{0}' to EFormationPosition!", startPosition));
            }
        }
        else
        {
            StartPosition = EFormationPosition.Benched;
        }
    }

    /// <summary>
    /// When one name is empty, the other is returned alone. Otherwise "John" and "Smith" give
    /// "J.Smith" by default and "John Smith" when shortenFirstname is false; shortenDoubleLastName
    /// passes the last name through FormatLastName.
    /// </summary>
    public string GetFullName(bool shortenFirstname = true, bool shortenDoubleLastName = false) {
        if (firstName.Length == 0 && lastName.Length == 0)
            return "NO NAME";
        else if (firstName.Length == 0)
            return lastName;
        else if (lastName.Length == 0)
            return firstName;

        return string.Format("{0}{2}{1}",shortenFirstname ? firstName[0].ToString() : firstName, shortenDoubleLastName ? FormatLastName(lastName): lastName,shortenFirstname ? "." : " ");
    }

    /// <summary>
    /// Names under 10 characters are kept. Longer ones are cut after the first letter that follows
    /// a hyphen, else a space, else at 10 characters, and then "." is added. So "Smith-Rowebottom"
    /// becomes "Smith-R." (hyphen at index 5, Substring(0, 7)), and "Van Der Berghe" becomes "Van
    /// D.".
    /// </summary>
    private string FormatLastName(string playerName) {
        if (playerName.Length < 10) {
            return playerName;
        }

        if (playerName.Contains("-")) {
            return playerName.Substring(0,playerName.IndexOf("-")+2)+".";
        }

        if (playerName.Contains(" ")) {
            return playerName.Substring(0, playerName.IndexOf(" ")+2) + ".";
        }

        return playerName.Substring(0, 10) + ".";
    }

    public string GetOneName()
    {
        // Prefers the last name and falls back to the first name only when the last name is empty.
        return lastName.Length == 0 ? firstName : lastName;
    }

    /// <summary>
    /// With every skill at 5, the offensive sum (five skills doubled) is 50, the defensive sum
    /// (four skills doubled) is 40, and GetSkillSum gives 8×5+29 = 69. Mentality and flair count in
    /// none of them.
    /// </summary>
    public int GetOffensiveSum()
    {
        return (speed + passing + shooting + heading + technique) * 2;
    }

    public int GetDefensiveSum()
    {
        return (speed + stamina + strength + tackling) * 2;
    }

    public int GetSkillSum()
    {
        return (speed + passing + shooting + heading + technique + stamina + strength + tackling) + 29;
    }

    public string GetPositionsString()
    {
        // Returns the raw formationData string uppercased, not the parsed enum.
        return formationData.ToUpper();
    }

    /// <summary>
    /// Scales nine stats with Mathf.RoundToInt, which rounds halves to the nearest even number: at
    /// scale 0.5, a speed of 7 becomes 4 and a speed of 5 becomes 2. Flair, age and value are not
    /// touched.
    /// </summary>
    public void ScaleSkill(float scale)
    {
        speed = Mathf.RoundToInt(speed * scale);
        strength = Mathf.RoundToInt(strength * scale);
        stamina = Mathf.RoundToInt(stamina * scale);
        tackling = Mathf.RoundToInt(tackling * scale);
        technique = Mathf.RoundToInt(technique * scale);
        passing = Mathf.RoundToInt(passing * scale);
        shooting = Mathf.RoundToInt(shooting * scale);
        heading = Mathf.RoundToInt(heading * scale);
        mentality = Mathf.RoundToInt(mentality * scale);
    }

    public override string ToString()
    {
        // Reads DynamicInfo, so printing a player can trigger loading its dynamic info.
        return string.Format("{0} - {1} ({2})", GetOneName(), DynamicInfo.CurrentPosition.ToString(), DynamicInfo.PitchIndex);
    }
}
