/*
 * Keeps one long-lived MonoBehaviour that owns four SimpleSQL databases: static game content, the
 * dynamic working copy of the current career save, lifetime data shared by all saves, and
 * multiplayer data. Other code reaches them through the static accessors, which throw until Awake
 * has registered the instance. Career saves are separate files in Application.persistentDataPath
 * that are copied into and out of the dynamic database's working file. GameSaveInfo rows in the
 * lifetime database record which save was loaded last, and a PlayerPrefs key plus a backup file
 * mark a match that is still being applied. Multi-row writes to the dynamic database go between
 * BeginTransaction and Commit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BravoRo.Competition;
using SimpleSQL;
using UnityEngine;

/// <summary>
/// Needs to sit on a scene object so Awake registers it before anything reads Instance or the
/// static database accessors; after that it stays alive across scene loads.
/// </summary>
public class DatabaseManager : MonoBehaviour
{
    /// <summary>
    /// Set only in Awake and cleared only in Destroy, so it is non-null only between those two
    /// calls.
    /// </summary>
    private static DatabaseManager s_instance = null;
    public static DatabaseManager Instance
    {
        get
        {
            // Throws a UnityException when no instance is registered, so callers get an error here
            // instead of a null reference later.
            Validate();

            return s_instance;
        }
    }

    /// <summary>
    /// Lets callers test for the instance without the exception that Instance and the database
    /// accessors throw.
    /// </summary>
    public static bool HasInstance
    {
        get { return s_instance != null; }
    }

    /// <summary>
    /// Content that ships with the game, such as teams, players, competitions and settings. This
    /// class only queries it and never writes to it.
    /// </summary>
    public SimpleSQLManager m_staticDatabase;

    /// <summary>
    /// Working database of the active career. Its file on disk is what SaveGameSaveDB copies out
    /// and SelectGameSaveDB overwrites.
    /// </summary>
    public SimpleSQLManager m_dynamicDatabase;

    /// <summary>
    /// Holds data that does not have a reset mechanism, such as game settings, gamesave infos and conpleted competitions
    /// </summary>
    public SimpleSQLManager m_lifetimeDatabase;

    /// <summary>
    /// Its tables are created by CreateInitialMultiplayerData the first time that runs.
    /// </summary>
    public SimpleSQLManager m_multiplayerDatabase;

    private static void Validate()
    {
        if (s_instance == null)
        {
            throw new UnityException("No DatabaseManager!");
        }
    }

    /// <summary>
    /// Closes the static and dynamic databases before destroying the GameObject, then clears the
    /// reference so a later Awake can register a new instance. The reference is cleared even when
    /// there was no instance.
    /// </summary>
    public static void Destroy()
    {
        if (s_instance != null)
        {
            s_instance.Close();
            Destroy(s_instance.gameObject);
        }
        s_instance = null;
    }

    /// <summary>
    /// A second DatabaseManager in any scene throws instead of replacing the first, so the
    /// registered databases stay the same for the whole session.
    /// </summary>
    void Awake()
    {
        if (s_instance != null)
        {
            throw new UnityException("DatabaseManager: Only one instance allowed!");
        }

        // Must be assigned before DontDestroyOnLoad so the static accessors work for any script
        // that runs after this Awake.
        s_instance = this;

        DontDestroyOnLoad(gameObject);
    }

    //--------------- STATIC --------------//
    public static SimpleSQLManager StaticDB
    {
        get
        {
            Validate();

            return s_instance.m_staticDatabase;
        }
    }

    //--------------- DYNAMIC --------------//

    public static SimpleSQLManager DynamicDB
    {
        get
        {
            Validate();

            return s_instance.m_dynamicDatabase;
        }
    }

    //--------------- LIFETIME --------------//

    public static SimpleSQLManager LifeTimeDB
    {
        get
        {
            Validate();

            return s_instance.m_lifetimeDatabase;
        }
    }

    /// <summary>
    /// Same guard as the other accessors: it throws when Awake has not run yet, so it never returns
    /// a value from a missing instance.
    /// </summary>
    public static SimpleSQLManager MultiplayerDB
    {
        get
        {
            Validate();

            return s_instance.m_multiplayerDatabase;
        }
    }

    //--------------- GENERAL --------------//
    public bool IsInTransaction
    {
        // Reports only the dynamic database, because every transaction in this class is opened on
        // that database.
        get { return m_dynamicDatabase.IsInTransaction; }
    }

    void Start()
    {
        // The static and dynamic databases are force-initialized at startup. The lifetime and
        // multiplayer databases are not initialized here.
        m_staticDatabase.Initialize(force: true);
        m_dynamicDatabase.Initialize(force: true);
    }

    private string GetGameSaveFilename(GameSaveInfo info, bool isBackup = false)
    {
        // For id 7 this gives "gamesave_7.bytes", and with isBackup "gamesave_7_b.bytes". Each
        // save has at most these two files.
        return string.Format("gamesave_{0}{1}.bytes", info.id, isBackup ? "_b" : string.Empty);
    }

    public void RemoveGameSaveDB(GameSaveInfo info)
    {
        // Deletes only the main save file. The "_b" backup file for the same save is left on disk.
        string savePath = Path.Combine(Application.persistentDataPath, GetGameSaveFilename(info));

        if (File.Exists(savePath))
        {
            File.Delete(savePath);
        }
    }

    public void SaveGameSaveDB(GameSaveInfo info, bool isBackup = false)
    {
        // Finds the dynamic database's working file: the trimmed workingName when
        // changeWorkingName is set, otherwise the asset name plus ".bytes". SelectGameSaveDB
        // resolves the same path so that both copies act on the same file.
        string currentDBPath = Path.Combine(Application.persistentDataPath, m_dynamicDatabase.changeWorkingName ? m_dynamicDatabase.workingName.Trim() : m_dynamicDatabase.databaseFile.name + ".bytes");
        if(File.Exists(currentDBPath))
        {
            // Overwrites any existing save file of that name. When the working file does not exist
            // yet, nothing is written and no error is raised.
            File.Copy(currentDBPath, Path.Combine(Application.persistentDataPath, GetGameSaveFilename(info, isBackup)), overwrite: true);
        }        
    }

    // Should be run on game modification start, specifically when the player is about to execute a match
    public void GameModificationStart()
    {
        // With no save marked as last loaded there is no save to protect, so no flag is set and no
        // backup is made.
        GameSaveInfo saveInfo = GetLastLoadedGameSave();

        if (saveInfo == null)
        {
            return;
        }

        // Marks that a game modification has been started
        PlayerPrefs.SetInt(string.Format("gamesave_{0}", saveInfo.id), 1);
        // The flag is written before the backup copy, so a crash during the copy still leaves the
        // modification marked as unfinished.
        BackupCurrentSave(saveInfo);
    }

    // Should be run on game modification end, specifically when the stats has been applied
    public void GameModificationEnd()
    {
        // Uses the same last-loaded save as GameModificationStart, so the key it removes matches
        // the one that method set, provided no other save was selected in between.
        GameSaveInfo saveInfo = GetLastLoadedGameSave();

        if (saveInfo == null)
        {
            return;
        }

        // Deletes the key, signaling the game modification has finished
        PlayerPrefs.DeleteKey(string.Format("gamesave_{0}", saveInfo.id));
    }

    // Should be run on game initiation to check if game modifications has finished
    public bool HasModificationedEnded(GameSaveInfo info)
    {
        // True when no "gamesave_{id}" key exists. A key left behind by GameModificationStart
        // without a matching GameModificationEnd makes this false, which is the case where
        // LoadBackupSave restores the copy made before the match.
        return PlayerPrefs.HasKey(string.Format("gamesave_{0}", info.id)) == false;
    }

    /// <summary>
    /// Writes the current working database to the "_b" file of the given save, overwriting any
    /// earlier backup.
    /// </summary>
    private void BackupCurrentSave(GameSaveInfo info)
    {
        SaveGameSaveDB(info, isBackup: true);
    }

    public bool LoadBackupSave()
    {
        // Restores the backup of whichever save is currently flagged as last loaded.
        GameSaveInfo saveInfo = GetLastLoadedGameSave();

        string backupFile = Path.Combine(Application.persistentDataPath, GetGameSaveFilename(saveInfo, isBackup: true));

        // Returns false and changes nothing when no backup exists. The working database then keeps
        // its current contents.
        if (!File.Exists(backupFile))
        {
            return false;
        }

        // Goes through the normal selection path: the backup is copied over the working file, the
        // database is reinitialized, and the save is marked as last loaded again.
        SelectGameSaveDB(saveInfo, isBackup: true);

        return true;
    }

    public void SelectGameSaveDB(GameSaveInfo info, bool isBackup = false)
    {
        // Picks the main or "_b" file of this save. Example: id 3 with isBackup false resolves to
        // persistentDataPath/gamesave_3.bytes.
        string availableDBPath = Path.Combine(Application.persistentDataPath, GetGameSaveFilename(info, isBackup));
        if (File.Exists(availableDBPath))
        {
            string currentDBPath = Path.Combine(Application.persistentDataPath, m_dynamicDatabase.changeWorkingName ? m_dynamicDatabase.workingName.Trim() : m_dynamicDatabase.databaseFile.name + ".bytes");
            // The copy has to finish before the Initialize call below so the database opens on the
            // save's data and not on the previous career.
            File.Copy(availableDBPath, currentDBPath, overwrite: true);
        }
        // If there's no save file, the database will be initialized and filled with default data
        m_dynamicDatabase.Initialize(force: true);

        // Selecting a save always updates the lastLoaded flags, even when no file existed and
        // defaults were loaded.
        MarkGameSaveAsLastLoaded(info);
    }

    public void SwitchGameSaveDB(GameSaveInfo from, GameSaveInfo to)
    {
        // Closes the current, active database, which the players is using
        m_dynamicDatabase.Close();

        // Makes sure the current active database is also saved as it is
        if (from != null)
        {
            // Writes the outgoing career to its own save file after the database is closed, so the
            // copy is taken from the file as last written. A null "from" skips this for the first
            // load of a session.
            SaveGameSaveDB(from);
        }

        // Then loads the target save into the working file and flags it as last loaded.
        SelectGameSaveDB(to);
    }

    public void AddGameSave(GameSaveInfo info)
    {
        // Adds the save's row only; no file is created until SaveGameSaveDB runs.
        m_lifetimeDatabase.Insert(info);
    }

    // Run this when user is creating a new career
    public bool HasGameSavesFor(int startCompetitionId)
    {
        bool foundRecord;
        // True when at least one GameSaveInfo row has this startCompetitionId.
        return m_lifetimeDatabase.QueryFirstRecord<GameSaveInfo>(out foundRecord, "SELECT * FROM GameSaveInfo WHERE startCompetitionId = ?", startCompetitionId) != null;
    }

    // To be used when loading a career
    public GameSaveInfo GetLastLoadedGameSave()
    {
        bool foundRecord;

        // MarkGameSaveAsLastLoaded keeps at most one row with lastLoaded = 1. When none is
        // flagged, the result is what QueryFirstRecord returns for no match, and callers here
        // treat that as null.
        GameSaveInfo info = m_lifetimeDatabase.QueryFirstRecord<GameSaveInfo>(out foundRecord, "SELECT * FROM GameSaveInfo WHERE lastLoaded = 1");

        return info;
    }

    public void MarkGameSaveAsLastLoaded(GameSaveInfo info)
    {
        // Clears the flag on every row first and then sets it on the given save, so only one save
        // stays flagged afterwards.
        m_lifetimeDatabase.QueryGeneric("UPDATE GameSaveInfo SET lastLoaded = 0");
        info.lastLoaded = true;
        // Writes the flag through UpdateTable, which needs the row for this info to exist already.
        UpdateGameSave(info);
    }

    // Run this when the user wants to delete a save completely from the system
    public void RemoveGameSave(GameSaveInfo info)
    {
        // The file is removed before the row. Both steps use only the info's id, so the order does
        // not affect what is deleted.
        RemoveGameSaveDB(info);

        m_lifetimeDatabase.Delete(info);
    }

    public void UpdateGameSave(GameSaveInfo info)
    {
        m_lifetimeDatabase.UpdateTable(info);
    }

    // Used to get all game saves that can be used for a certain season range, primarily, the currently selection availible seasons
    public List<GameSaveInfo> GetGameSaves(int startCompetitionId)
    {
        try
        {
            // Returns every save row whose startCompetitionId matches. The parameter is bound as a
            // value and not joined into the text.
            return m_lifetimeDatabase.Query<GameSaveInfo>("SELECT * FROM GameSaveInfo WHERE startCompetitionId=?", startCompetitionId);
        }
        catch (Exception e)
        {
            // If the query fails, the code tries to create the GameSaveInfo table so the next call
            // can succeed. This call returns null in both cases, so callers must handle null.
            try
            {
                // Some people might run an older version of the game or is simply invited to beta.
                // This allows us to help them by creating the needed table for them.
                m_lifetimeDatabase.CreateTable<GameSaveInfo>();
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to get game saves! First error: " + e.ToString());
                Debug.LogError("Second error: " + ex.ToString());
            }
            // Returned whether or not the table was created. The first error is logged only when
            // creating the table also fails.
            return null;
        }
    }

    private void Close()
    {
        // Only the static and dynamic databases are closed here. The lifetime and multiplayer
        // databases are left as they are.
        m_staticDatabase.Close();
        m_dynamicDatabase.Close();
    }

    public void InsertObject(object dbObject)
    {
        // The object is written to the dynamic database. Its table is chosen by SimpleSQL from the
        // object's type.
        m_dynamicDatabase.Insert(dbObject);
    }

    public void DeleteObject(object dbObject)
    {
        m_dynamicDatabase.Delete(dbObject);
    }

    public void DeleteObjects(IEnumerable dbObjects)
    {
        // Deletes one by one without opening a transaction; callers that need all-or-nothing must
        // wrap the call in BeginTransaction and EndTransaction.
        foreach (object dbObject in dbObjects)
        {
            DeleteObject(dbObject);
        }
    }

    public void DeleteAllObjects(string tableName)
    {
        // The table name is placed in the statement as given, so it must be an exact, unquoted
        // table name.
        m_dynamicDatabase.Execute("DELETE FROM " + tableName);
    }

    public void DeleteAllObjects(Type objectType)
    {
        // Assumes the table has the class's name, the same assumption
        // DropIfExists(typeof(TeamFormationData).Name) relies on later.
        DeleteAllObjects(objectType.Name);
    }

    public void InsertObjects(IEnumerable dbObjects)
    {
        // Delegates the whole sequence to SimpleSQL's InsertAll in a single call.
        m_dynamicDatabase.InsertAll(dbObjects);
    }

    public void InsertOrReplace(object dbObject)
    {
        // Passes "OR REPLACE" to the insert, so a row whose primary key already exists is replaced
        // instead of causing a constraint error. SavePlayerPlayers depends on this to write save
        // data for players that may already have a row.
        m_dynamicDatabase.Insert(dbObject, "OR REPLACE");
    }

    public void UpdateObject(object dbObject)
    {
        // Writes the object's current field values over its row in the dynamic database.
        m_dynamicDatabase.UpdateTable(dbObject);
    }

    public void UpdateObjects(IEnumerable dbObjects)
    {
        // Like DeleteObjects, this runs without its own transaction; SavePlayerTeam and
        // SaveFixtures provide one around it.
        foreach (object dbObject in dbObjects)
        {
            m_dynamicDatabase.UpdateTable(dbObject);
        }
    }

    public StadiumData GetDivisionStadiumData(int stadiumDataId)
    {
        bool foundRecord = false;
        // Returns null when no row has this id, so callers can test the result directly without
        // the foundRecord flag.
        StadiumData data = m_staticDatabase.QueryFirstRecord<StadiumData>(out foundRecord, "SELECT * FROM StadiumData WHERE id = " + stadiumDataId);

        return foundRecord ? data : null;
    }

    public CompetitionAISettings GetCompetitionAISettings(int leagueRank)
    {
        bool foundRecord = false;
        // The rank is bound as a parameter. A rank with no settings row gives null.
        CompetitionAISettings data = m_staticDatabase.QueryFirstRecord<CompetitionAISettings>(out foundRecord,
            "SELECT * FROM CompetitionAISettings WHERE leagueRankId = ?", leagueRank);

        return foundRecord ? data : null;
    }

    /// <summary>
    /// Collects all the competitions from the static DB, with provided filters if any.
    /// </summary>
    /// <param name="isFirstSeason">If True, will only return competitions which should be used in the first season of a career.</param>
    /// <param name="onlyVisibleToUser">If True, will only return competitions fit for user's eyes, preventing Loners to apear in the competition list.</param>
    /// <returns>A list of competitions from the static SQL db</returns>
    public List<CompetitionData> GetAllCompetitions(bool isFirstSeason, bool onlyVisibleToUser = false)
    {
        // Without filters this reads every competition. Filters are appended as plain text, so the
        // spacing in each piece matters.
        string statement = "SELECT * FROM CompetitionData";

        // If the query should apply filters
        if (isFirstSeason || onlyVisibleToUser)
        {
            // Added only when at least one filter applies, so an unfiltered call never ends up
            // with an empty WHERE.
            statement += " WHERE";

            // If first season is applicable - and should be filtered on
            if (isFirstSeason)
            {
                // With isFirstSeason only, the statement becomes "SELECT * FROM CompetitionData
                // WHERE skipFirstSeason=0".
                statement += " skipFirstSeason=0";
            }

            // If the is both to filter on (both first season and visibily to user) we need to add an " AND" for the second expression
            if (isFirstSeason && onlyVisibleToUser)
            {
                // With both flags the result is "... WHERE skipFirstSeason=0 AND
                // isVisibleToUser=1".
                statement += " AND isVisibleToUser=1";
            }
            // If only "is visible to user" should be applied we need to skip the " AND" - this check could be combined with the above very check,
            // but would require use of a "nasty" int value and then switch/case for the value to decide which sub text to add
            else if (onlyVisibleToUser)
            {
                // With only onlyVisibleToUser the result is "... WHERE isVisibleToUser=1", with no
                // leading AND.
                statement += " isVisibleToUser=1";
            }
        }

        // The statement has no parameters; every filter value is already in the text.
        return m_staticDatabase.Query<CompetitionData>(statement);
    }

    public List<CompetitionData> GetAllCompetitions(bool isFirstSeason, int countryId, bool onlyVisibleToUser = false)
    {
        // Rows with countryId 0 are returned together with the requested country's rows. Because a
        // WHERE already exists, each later filter can always start with " AND".
        string statement = "SELECT * FROM CompetitionData WHERE (countryId=? OR countryId=0)";

        // If the query should apply filters
        if (isFirstSeason || onlyVisibleToUser)
        {
            // If first season is applicable - and should be filtered on
            if (isFirstSeason)
            {
                // Example: isFirstSeason with countryId 5 gives "... WHERE (countryId=? OR
                // countryId=0) AND skipFirstSeason=0", with 5 bound to the placeholder.
                statement += " AND skipFirstSeason=0";
            }

            // If the is both to filter on (both first season and visibily to user) we need to add an " AND" for the second expression
            if (onlyVisibleToUser)
            {
                // Appended after the season filter when both apply, so both filters must hold.
                statement += " AND isVisibleToUser=1";
            }
        }

        // The one "?" receives countryId; both the country rows and the countryId 0 rows pass.
        return m_staticDatabase.Query<CompetitionData>(statement, countryId);
    }

    public CompetitionData GetCompetition(int competitionId)
    {
        // Same lookup as GetDivisionStadiumData but on CompetitionData, with the id placed in the
        // text and null when no row matches.
        bool foundRecord = false;
        CompetitionData competition = m_staticDatabase.QueryFirstRecord<CompetitionData>(out foundRecord, "SELECT * FROM CompetitionData WHERE id = " + competitionId);
        return foundRecord ? competition : null;
    }

    public CompetitionData GetCompetition(int countryId, int leagueRank)
    {
        bool foundRecord = false;
        // Returns the first competition that matches both country and league rank. Both values are
        // bound as parameters.
        CompetitionData competition = m_staticDatabase.QueryFirstRecord<CompetitionData>(out foundRecord, "SELECT * FROM CompetitionData WHERE countryId=? AND leagueRank=?", countryId, leagueRank);
        return foundRecord ? competition : null;
    }

    /// <summary>
    /// Retrieves an end/finales competition based on the name. The competition needs to end with "Final" and also start with the same name as passed in the argument.
    /// </summary>
    /// <param name="competitionName">The competition name for the finales competition of the Championship</param>
    /// <returns>The competition end level competition, if there's any</returns>
    public CompetitionData GetEndCompetition(string competitionName)
    {
        // strip down the name to only contain the first word of the competition name
        int spaceIndex = competitionName.IndexOf(" ");
        // Only the first word is kept. "Premier League" becomes "Premier", while a name without a
        // space is used whole.
        if (spaceIndex >= 0)
        {
            competitionName = competitionName.Substring(0, spaceIndex);
        }

        // retrieve the specified competition; only select 
        bool foundRecord = false;
        // The LIKE pattern is word + "%Final". For "Premier" it matches names that start with
        // "Premier" and end with "Final", such as "Premier Cup Final". When several rows match,
        // the first returned wins.
        CompetitionData competition = m_staticDatabase.QueryFirstRecord<CompetitionData>(out foundRecord, "SELECT * FROM CompetitionData WHERE name LIKE ?", competitionName + "%Final");
        return foundRecord ? competition : null;
    }

    public List<CompetitionData> GetCompetitions(string[] competitionIds)
    {
        // Builds one "?" per id so each id is bound separately. Three ids give "WHERE id IN
        // (?,?,?)".
        string[] placeholders = new string[competitionIds.Length];
        for (int i = 0; i < placeholders.Length; i++)
        {
            placeholders[i] = "?";
        }

        // The string array is cast to object[] so each element fills one placeholder in order,
        // instead of the whole array being bound as one value.
        return m_staticDatabase.Query<CompetitionData>(string.Format("SELECT * FROM CompetitionData WHERE id IN ({0})", string.Join(",", placeholders)), (object[])competitionIds);
    }

    public bool GetCompetitionEndResult(int firstCompetitionId, out CompetitionData lastCompetition)
    {
        // Get the first competition we're in
        bool foundRecord = false;
        // Reads the competition the player's chain started in. The chain below is built from this
        // row.
        CompetitionData comp = m_staticDatabase.QueryFirstRecord<CompetitionData>(out foundRecord, "SELECT * FROM CompetitionData WHERE id=?", firstCompetitionId);

        // Get all comps we've been in
        List<CompetitionData> comps = DatabaseManager.Instance.GetChainedCompetitions(comp);
        // GetChainedCompetitions returns the later stages in order without the start competition,
        // so the start is inserted at index 0 to make the list run from first stage to last.
        comps.Insert(0, comp);

        // The ids are copied before the filtering below so that competitionIds keeps the full
        // chain length and its last entry stays the final stage.
        List<int> competitionIds = new List<int>();
        foreach (CompetitionData competitionData in comps)
        {
            competitionIds.Add(competitionData.id);
        }

        // Get all matchups from those comps where we're participating
        List<MatchUp> matchups = GetMatchupsByTeam(competitionIds, CareerManager.PlayerTeamId);

        // Remove all comps where we didn't play
        comps.RemoveAll(c => matchups.Find(m => m.competitionId == c.id) == null);

        // Store last comp we were in
        lastCompetition = comps[comps.Count - 1];

        // If the last comp we were in is the finals and we won the finals, return that we won the competition
        if (comps.Count == competitionIds.Count)
        {
            // Reached only when the player has a matchup in every stage of the chain. Example:
            // chain ids 10, 11, 12 with the player appearing in all three takes the first matchup
            // found in 12 and compares its winner with the player's team. If the player dropped
            // out after 11, the filtered list holds 10 and 11, lastCompetition is 11, and false is
            // returned.
            MatchUp finalsMatchup = matchups.Find(m => m.competitionId == competitionIds[competitionIds.Count - 1]);

            // A final reached and lost also falls through to false, while lastCompetition still
            // points to the final.
            if (finalsMatchup.GetWinningTeam() == CareerManager.PlayerTeamId)
            {
                return true;
            }
        }

        // otherwise return false
        return false;
    }

    public Dictionary<int, bool> GetOngoingCompetitions()
    {
        // Get all competitions with Fixtures
        List<Fixtures> fixtures = m_dynamicDatabase.Query<Fixtures>("SELECT competitionId FROM Fixtures GROUP BY competitionId");

        // and a list with all ended competitions
        List<CompetitionEnd> endedCompetitions = m_dynamicDatabase.Query<CompetitionEnd>("SELECT * FROM CompetitionEnd");

        // create a dictionary to store ongoing comps in
        Dictionary<int, bool> ongoingCompetitions = new Dictionary<int, bool>();

        // for each competition with a fixture,
        foreach (Fixtures fix in fixtures)
        {
            // check if there's any duplicates
            if (ongoingCompetitions.ContainsKey(fix.competitionId))
            {
                // GROUP BY already makes ids unique. This guard keeps Dictionary.Add from throwing
                // if a duplicate key turns up anyway.
                continue;
            }

            // check if the competition has an end (winner)
            CompetitionEnd endInfo = endedCompetitions.Find(c => c.competitionId == fix.competitionId);

            // store to dictionary, true if an end winner has been found, otherwise false
            ongoingCompetitions.Add(fix.competitionId, endInfo != null);
        }

        // Every competition that has fixtures gets a key. Its value is true when a CompetitionEnd
        // row exists for it and false when none does.
        return ongoingCompetitions;
    }

    public TeamCompetitionMapping GetTeamCompetitionMapping(int teamId)
    {
        bool foundRecord = false;
        // A team can have several mappings, for example a league and a continental competition.
        // Only the first row found is returned.
        TeamCompetitionMapping mapping = m_dynamicDatabase.QueryFirstRecord<TeamCompetitionMapping>(out foundRecord, "SELECT * FROM TeamCompetitionMapping WHERE teamId=?", teamId);

        return mapping;
    }

    public List<TeamCompetitionMapping> GetTeamCompetitionMappings(List<int> competitionIds)
    {
        // ChangeType converts the ids to strings, which are joined into a literal list. Ids 3 and
        // 9 give "competitionId IN (3,9)".
        return m_dynamicDatabase.Query<TeamCompetitionMapping>(string.Format("SELECT * FROM TeamCompetitionMapping WHERE competitionId IN ({0})", string.Join(",", competitionIds.ChangeType<int, string>().ToArray())));
    }

    public List<TeamCompetitionMapping> GetTeamsOfOngoingCompetition(int competitionId)
    {
        // Sorted by mapping id, so teams come back in the order their mappings were inserted.
        return m_dynamicDatabase.Query<TeamCompetitionMapping>("SELECT * FROM TeamCompetitionMapping WHERE competitionId = ? ORDER BY id", competitionId);
    }

    public List<TeamCompetitionMapping> GetTeamsOfOngoingCompetitionNotInContinentalComp(int competitionId)
    {
        // Keeps teams in this competition that have no other mapping with continentalCompetition =
        // 1. Example: team 5 mapped to league 3 and to continental competition 40 is left out here
        // but returned by GetTeamsOfOngoingCompetitionInContinentalComp(3).
        string statement = "SELECT * FROM TeamCompetitionMapping T WHERE competitionId = ? AND " +
            "NOT EXISTS (SELECT teamId FROM TeamCompetitionMapping WHERE teamId = T.teamId AND competitionId <> T.competitionId AND continentalCompetition = 1)";

        return m_dynamicDatabase.Query<TeamCompetitionMapping>(statement, competitionId);
    }

    public List<TeamCompetitionMapping> GetTeamsOfOngoingCompetitionInContinentalComp(int competitionId)
    {
        // The mirror of the previous query. EXISTS in place of NOT EXISTS means each team in the
        // competition appears in exactly one of the two results.
        string statement = "SELECT * FROM TeamCompetitionMapping T WHERE competitionId = ? AND " +
            "EXISTS (SELECT teamId FROM TeamCompetitionMapping WHERE teamId = T.teamId AND competitionId <> T.competitionId AND continentalCompetition = 1)";

        return m_dynamicDatabase.Query<TeamCompetitionMapping>(statement, competitionId);
    }

    public List<TeamCompetitionMapping> GetAllTeampCompetitionMappings()
    {
        // Returns every mapping in the dynamic database, across all competitions.
        return m_dynamicDatabase.Query<TeamCompetitionMapping>("SELECT * FROM TeamCompetitionMapping");
    }

    public List<CompetitionPromotionMapping> GetAllPromotions()
    {
        // Promotion links are static data. Each row links a promoteFromCompId to a
        // promoteToCompId.
        return m_staticDatabase.Query<CompetitionPromotionMapping>("SELECT * FROM CompetitionPromotionMapping");
    }

    public List<CompetitionPromotionMapping> GetPromotionsFromCompetition(int competitionId)
    {
        // Rows where this competition is the source: the competitions its teams move on to.
        return m_staticDatabase.Query<CompetitionPromotionMapping>("SELECT * FROM CompetitionPromotionMapping WHERE promoteFromCompId = " + competitionId);
    }

    public List<CompetitionPromotionMapping> GetPromotionsToCompetition(int competitionId)
    {
        // Rows where this competition is the target: the competitions that feed into it.
        return m_staticDatabase.Query<CompetitionPromotionMapping>("SELECT * FROM CompetitionPromotionMapping WHERE promoteToCompId = " + competitionId);
    }

    public void AddTeamCompMapping(int teamId, int competitionId, bool continentalComp)
    {
        // Inserts by column, so the id and any columns not listed take their table defaults.
        string statement = "INSERT INTO TeamCompetitionMapping (teamId, competitionId, continentalCompetition) VALUES (?,?,?)";
        m_dynamicDatabase.Execute(statement, teamId, competitionId, continentalComp);
    }

    public void AddTeamCompMapping(TeamCompetitionMapping mapping)
    {
        m_dynamicDatabase.Insert(mapping);
    }

    public void UpdateTeamCompMapping(TeamCompetitionMapping mapping)
    {
        // The update is keyed on teamId and competitionId, not on the mapping id. If that pair
        // appears in more than one row, all of those rows are changed.
        m_dynamicDatabase.Execute("UPDATE TeamCompetitionMapping SET groupId=?, continentalCompetition=? WHERE teamId=? AND competitionId=?",
            mapping.groupId, mapping.continentalCompetition, mapping.teamId, mapping.competitionId);
    }

    public bool IsTeamInCompetition(int teamId, int competitionId)
    {
        bool foundRecord = false;
        // Only the foundRecord flag is used; the returned row is thrown away.
        m_dynamicDatabase.QueryFirstRecord<TeamCompetitionMapping>(out foundRecord, "SELECT * FROM TeamCompetitionMapping WHERE teamId = ? AND competitionId = ?", teamId, competitionId);
        return foundRecord;
    }

    public bool IsTeamInContinentalCompetition(int teamId)
    {
        bool foundRecord = false;
        // True when the team has any mapping flagged as continental, whatever competition that
        // mapping is for.
        m_dynamicDatabase.QueryFirstRecord<TeamCompetitionMapping>(out foundRecord, "SELECT * FROM TeamCompetitionMapping WHERE teamId = ? AND continentalCompetition = 1", teamId);
        return foundRecord;
    }

    public void UpdateTeamGroup(int mappingId, int group)
    {
        // Unlike UpdateTeamCompMapping, this targets one row by its mapping id.
        m_dynamicDatabase.Execute("UPDATE TeamCompetitionMapping SET groupId = ? WHERE id = ? ", group, mappingId);
    }

    public int DeleteTeamCompMappings()
    {
        // Returns the number of rows deleted, as reported by Execute.
        return m_dynamicDatabase.Execute("DELETE FROM TeamCompetitionMapping");
    }

    public int DeleteTeamCompMappings(int competitionId)
    {
        string statement = "DELETE FROM TeamCompetitionMapping WHERE competitionId = ?";
        // Clears the mappings of one competition only and returns how many rows were removed.
        return m_dynamicDatabase.Execute(statement, competitionId);
    }

    public void DeleteTeamCompMapping(int teamId, int competitionId)
    {
        string statement = "DELETE FROM TeamCompetitionMapping WHERE teamId = ? AND competitionId = ?";
        // Deletes the row or rows for this team and competition pair. Other mappings of the same
        // team are kept.
        m_dynamicDatabase.Execute(statement, teamId, competitionId);
    }

    public List<CompetitionData> GetChainedCompetitions(int endCompetitionId, bool includeEndCompetition, CompetitionDefines.EQualificationType type)
    {
        // To avoid crashing due to nullpointer on CompetitionData/id
        bool foundRecord = false;
        // The walk goes backwards: each step looks for the competition that promotes into the
        // current id.
        int id = endCompetitionId;

        // Filled from the end competition backwards and reversed at the end, so the first stage
        // comes first and the end competition, when included, comes last.
        List<CompetitionData> comps = new List<CompetitionData>();

        // Get end CompetitionData
        CompetitionData endCompetition = m_staticDatabase.QueryFirstRecord<CompetitionData>(out foundRecord, "SELECT * FROM CompetitionData WHERE id=?", endCompetitionId);

        // If we not only should get the chained ones, but also the "end competition", add it
        if (includeEndCompetition)
        {
            // The end competition is added only when its row was found. Otherwise the error is
            // logged and the walk still runs from the given id.
            if (foundRecord && endCompetition != null)
            {
                comps.Add(endCompetition);
            }
            else
            {
                Debug.LogError("Failed to get CompetitionData for endCompetitionId!");
            }
        }

        // Stops when no earlier stage exists, when the name check fails, or when that check
        // throws.
        while (true)
        {
            // get the first matching promotion competition from end competition and back
            CompetitionData comp = m_staticDatabase.QueryFirstRecord<CompetitionData>(out foundRecord,
                "SELECT c.* FROM CompetitionData c, CompetitionPromotionMapping cpm WHERE (c.competitionTypeId = 1 OR c.groups > 0)" +
                " AND c.id=cpm.promoteFromCompId AND cpm.promoteToCompId=?", id);

            // if there's none, we're done
            if (!foundRecord)
            {
                // No competition of type 1 and no grouped competition promotes into the current
                // id, so the chain has reached its first stage.
                break;
            }

            // safety to fix cases where promotion leagues are not configured per competition correctly (i.e. first competition a generic one, not country specific)
            try
            {
                // check that the competition is from the same countries plus a bit of hack to assert tournaments are from the same competition
                if (!endCompetition.name.Contains(comp.name.Split(' ')[0]))
                {
                    // The earlier stage's first name word must appear in the end competition's
                    // name. For "Euro Final", a source named "Euro Semi" passes and "Domestic Cup"
                    // ends the walk.
                    break;
                }
            }
            catch
            {
                // Reached when the name check throws, for example when endCompetition was not
                // found. The chain gathered so far is still returned.
                Debug.LogError("Failed to validate competition name in chain!");
                break;
            }

            // add competition found to chained comps
            comps.Add(comp);
            // The found competition becomes the next target, so the following query finds the
            // stage before it.
            id = comp.id;
        }

        // reverse to get "top level" first
        comps.Reverse();

        // Example: end id 30 "Euro Final" with links 20→30 and 10→20 gives [10, 20, 30] when the
        // end competition is included.
        return comps;
    }

    public List<CompetitionData> GetChainedCompetitions(CompetitionData startCompetition)
    {
        // This overload walks forwards from the start competition, following promoteFromCompId to
        // promoteToCompId. The start itself is not added to the result.
        int id = startCompetition.id;
        List<CompetitionData> comps = new List<CompetitionData>();

        while (true)
        {
            // get the first matching promotion competition from end competition and back
            bool foundRecord;
            // Selects the competition the current id promotes into, restricted to competitions of
            // type 1 or with groups.
            CompetitionData comp = m_staticDatabase.QueryFirstRecord<CompetitionData>(out foundRecord,
                "SELECT c.* FROM CompetitionData c, CompetitionPromotionMapping cpm WHERE (c.competitionTypeId = 1 OR c.groups > 0)" +
                " AND c.id=cpm.promoteToCompId AND cpm.promoteFromCompId=?", id);

            // if there's none, we're done
            if (!foundRecord)
            {
                // No further stage: the list ends at the last stage reached.
                break;
            }

            // safety to fix cases where promotion leagues are not configured per competition correctly (i.e. first competition a generic one, not country specific)
            try
            {
                // check that the competition is from the same countries plus a bit of hack to assert tournaments are from the same competition
                if (!startCompetition.name.Contains(comp.name.Split(' ')[0]))
                {
                    // The name check uses the start competition's name, so every stage must
                    // contain the first word of the stage's own name within the start name.
                    break;
                }
            }
            catch
            {
                // A null name or similar failure logs and ends the chain without throwing.
                Debug.LogError("Failed to validate competition name in chain!");
                break;
            }

            // if the comp is the start competition or allready stored in chain - break
            if (startCompetition.id == comp.id || comps.Find(d => d.id == comp.id) != null)
            {
                // Stops if the links loop back to the start or to a stage already collected, so
                // cyclic promotion data cannot make the loop run forever.
                break;
            }

            // add competition found to chained comps
            comps.Add(comp);
            // Continues from the newly added stage. The list is not reversed, so it reads from the
            // nearest stage to the furthest.
            id = comp.id;
        }

        // Example: start 10 with links 10→20 and 20→30 gives [20, 30], which
        // GetCompetitionEndResult prefixes with 10.
        return comps;
    }

    public int CountTeamsInCompetition(int competitionId)
    {
        // Counts through SimpleSQL's table query rather than raw SQL. It counts every team mapped
        // to the competition, continental or not.
        return m_dynamicDatabase.Table<TeamCompetitionMapping>().Where(c => c.competitionId == competitionId).Count();
    }

    public int CountTeamsInCompNotInContinentalCompetition(int competitionId)
    {
        // Fetches the full rows only to count them. The result matches the NOT EXISTS query above.
        List<TeamCompetitionMapping> allComps = GetTeamsOfOngoingCompetitionNotInContinentalComp(competitionId);
        return allComps.Count;
    }

    public int CountTeamsInCompInContinentalCompetition(int competitionId)
    {
        // Count of the teams in this competition that also hold a continental mapping elsewhere.
        List<TeamCompetitionMapping> allComps = GetTeamsOfOngoingCompetitionInContinentalComp(competitionId);
        return allComps.Count;
    }

    public List<FormationData> GetFormationData()
    {
        return m_staticDatabase.Query<FormationData>("SELECT * FROM FormationData");
    }

    public FormationData GetLevelUnlockFormation(int level)
    {
        bool foundRecord = false;
        // Needs an exact match on requiredLevel, so only a formation unlocked at exactly this
        // level is returned.
        return m_staticDatabase.QueryFirstRecord<FormationData>(out foundRecord, "SELECT * FROM FormationData WHERE requiredLevel = ?", level);
    }

    public TeamFormationData GetTeamFormationData(int teamId, EFormationType formationType)
    {
        bool foundRecord = false;
        // The enum is cast to int because the column holds the numeric value.
        return m_dynamicDatabase.QueryFirstRecord<TeamFormationData>(out foundRecord, "SELECT * FROM TeamFormationData WHERE teamId=? AND formationType=?", teamId, (int)formationType);
    }

    public List<TeamData> GetAllTeams()
    {
        // Only four columns are selected, so the other TeamData fields keep their default values
        // in the result.
        return m_staticDatabase.Query<TeamData>("SELECT id, name, leagueRank, countryId FROM TeamData");
    }

    public TeamData GetTeam(int teamId)
    {
        // TeamData.IsFillerTeam decides from the id alone whether the team lives in the dynamic
        // FillerTeamData table or in static TeamData.
        if (TeamData.IsFillerTeam(teamId))
        {
            return GetFillerTeam(teamId);
        }
        else
        {
            return GetStaticTeam(teamId);
        }
    }

    public List<FullTeamData> GetUnlockedTeams()
    {
        // Unlocked team ids come from the lifetime database, and the team rows come from the
        // static database.
        List<UnlockedTeams> table = LifeTimeDB.Query<UnlockedTeams>("SELECT teamId FROM UnlockedTeams");

        // The capacity is set to the row count since every row adds one id.
        List<string> teamIds = new List<string>(table.Count);
        foreach (UnlockedTeams entry in table)
        {
            teamIds.Add(entry.teamId.ToString());
        }

        // The ids are joined into a literal list. Teams 4 and 12 give "WHERE id IN(4,12) ORDER BY
        // name ASC".
        string query = string.Format("SELECT * FROM TeamData WHERE id IN({0}) ORDER BY name ASC", string.Join(",", teamIds.ToArray()));

        // Full team rows are returned sorted by name. Ids without a row in TeamData are skipped.
        return StaticDB.Query<FullTeamData>(query);
    }

    public TeamData GetTeam(string teamName)
    {
        bool foundRecord = false;
        // Matches the exact stored name; the first row is returned when names repeat.
        TeamData teamData = m_staticDatabase.QueryFirstRecord<TeamData>(out foundRecord, "SELECT * FROM TeamData WHERE name = ?", teamName);
        return teamData;
    }

    public List<TeamData> GetTeamsFromCompetitionMappings(int competitionId)
    {
        // Joins static teams with their CompetitionTeamMapping rows for this competition and sorts
        // them by team name.
        string statement = "SELECT t.* " +
            "FROM TeamData t, CompetitionTeamMapping ctm " +
            "WHERE ctm.competitionId=? AND t.id=ctm.teamId " +
            "ORDER BY t.name ASC";
        return m_staticDatabase.Query<TeamData>(statement, competitionId);
    }

    public List<TeamData> GetTeamsRandom(int numTeams)
    {
        // The count is appended as text. SQLite's RANDOM() ordering gives a different selection on
        // each call.
        return m_staticDatabase.Query<TeamData>("SELECT * FROM TeamData ORDER BY RANDOM() LIMIT " + numTeams);
    }

    public List<TeamData> GetTeams(List<int> teamIds)
    {
        // Ids are split by IsFillerTeam because filler teams sit in the dynamic database and the
        // rest in the static one.
        List<string> staticTeams = new List<string>();
        List<string> fillerTeams = new List<string>();

        foreach (int teamId in teamIds)
        {
            if (TeamData.IsFillerTeam(teamId))
            {
                fillerTeams.Add(teamId.ToString());
            }
            else
            {
                staticTeams.Add(teamId.ToString());
            }
        }

        // Filler rows get a constant 1 in the isFillerTeam column. The query is skipped when there
        // are no filler ids, which avoids an empty IN list.
        List<TeamData> filler = fillerTeams.Count > 0 ? m_dynamicDatabase.Query<TeamData>("SELECT id,name, leagueRank, countryId, 1 as isFillerTeam FROM FillerTeamData WHERE id IN (" + string.Join(",", fillerTeams.ToArray()) + ")") : null;
        // Static rows get a constant 0 so callers can tell the two sources apart.
        List<TeamData> nonFiller = staticTeams.Count > 0 ? m_staticDatabase.Query<TeamData>("SELECT id,name, leagueRank, countryId, 0 as isFillerTeam FROM TeamData WHERE id IN (" + string.Join(",", staticTeams.ToArray()) + ")") : null;

        // The result lists filler teams first and then static teams. It does not follow the order
        // of teamIds.
        List<TeamData> teams = new List<TeamData>();

        if (filler != null)
        {
            teams.AddRange(filler);
        }

        if (nonFiller != null)
        {
            teams.AddRange(nonFiller);
        }

        return teams;
    }

    public TeamData GetStaticTeam(int teamId)
    {
        bool foundRecord = false;
        // Selects only id, name and leagueRank, plus isFillerTeam set to 0. countryId is not read
        // here.
        TeamData teamData = m_staticDatabase.QueryFirstRecord<TeamData>(out foundRecord, "SELECT id,name,leagueRank, 0 as isFillerTeam FROM TeamData WHERE id = " + teamId);

        return foundRecord ? teamData : null;
    }

    public TeamData GetFillerTeam(int teamId)
    {
        bool foundRecord = false;
        // Same shape as GetStaticTeam but read from FillerTeamData in the dynamic database, with
        // isFillerTeam set to 1.
        TeamData teamData = m_dynamicDatabase.QueryFirstRecord<TeamData>(out foundRecord, "SELECT id,name,leagueRank, 1 as isFillerTeam FROM FillerTeamData WHERE id = " + teamId);

        return foundRecord ? teamData : null;
    }

    public List<TeamData> GetFillerTeams(List<int> teamIds)
    {
        // An empty id list gives "IN ( )". Callers should pass at least one id.
        return m_dynamicDatabase.Query<TeamData>("SELECT id,name,leagueRank, 1 as isFillerTeam FROM FillerTeamData WHERE id IN ( " + string.Join(",", teamIds.ChangeType<int, string>().ToArray()) + ")");
    }

    public TeamData GetTeam(TeamCompetitionMapping mapping)
    {
        // Uses the mapping's own isFillerTeam flag; when it is false the call goes through
        // GetTeam(int), which checks the id again.
        return mapping.isFillerTeam ? GetFillerTeam(mapping.teamId) : GetTeam(mapping.teamId);
    }

    public List<TeamData> GetTeamsOfCountry(int countryId)
    {
        // Selects the same four columns as GetAllTeams, limited to one country.
        List<TeamData> teamDatas = m_staticDatabase.Query<TeamData>("SELECT id,name, leagueRank, countryId FROM TeamData WHERE countryId = " + countryId);
        return teamDatas;
    }

    public List<TeamData> GetTeamsByLeagueRank(int countryId, int leagueRank, int ignoreTeamId = -1, int numTeams = -1, bool randomOrder = false)
    {
        // leagueRank is the only bound parameter. The other filters are appended as text.
        string statement = "SELECT * FROM TeamData WHERE leagueRank=?";
        // A value of -1 turns off the country, ignore, and limit filters.
        if (countryId > -1)
        {
            statement += " AND countryId =" + countryId;
        }

        if (ignoreTeamId > -1)
        {
            statement += " AND id !=" + ignoreTeamId;
        }

        // ORDER BY has to come before LIMIT in SQL, so random ordering is appended before the
        // limit. Example: country 2, rank 1, ignore 7, 5 teams, random gives "... leagueRank=? AND
        // countryId =2 AND id !=7 ORDER BY RANDOM() LIMIT 5".
        if (randomOrder)
        {
            statement += " ORDER BY RANDOM()";
        }

        if (numTeams > -1)
        {
            statement += " LIMIT " + numTeams;
        }

        // The single "?" receives leagueRank.
        List<TeamData> teams = m_staticDatabase.Query<TeamData>(statement, leagueRank);
        return teams;
    }

    public FullTeamData GetFullTeamData(int teamId)
    {
        // The id decides the source, as in GetTeam(int), but this returns full team data with
        // players loaded.
        if (TeamData.IsFillerTeam(teamId))
        {
            return GetFillerFullTeamData(teamId);
        }
        else
        {
            return GetStaticFullTeamData(teamId);
        }
    }

    public FullTeamData GetStaticFullTeamData(int teamId)
    {
        bool foundRecord = false;

        // Reads every column, unlike GetStaticTeam, so the full team record is filled.
        FullTeamData teamData = m_staticDatabase.QueryFirstRecord<FullTeamData>(out foundRecord, "SELECT * FROM TeamData WHERE id = " + teamId);

        if (foundRecord)
        {
            // Loads the team's players. The second argument is false for a static team;
            // GetFillerFullTeamData passes true.
            teamData.GetPlayers(false, false);
            return teamData;
        }

        return null;
    }

    public FullTeamData GetFillerFullTeamData(int teamId)
    {
        bool foundRecord = false;        
        // Filler teams come from the dynamic database because that is where FillerTeamData is
        // stored.
        FullTeamData teamData = m_dynamicDatabase.QueryFirstRecord<FullTeamData>(out foundRecord, "SELECT * FROM FillerTeamData WHERE id = " + teamId);

        if (foundRecord)
        {
            teamData.GetPlayers(false, true);
            return teamData;
        }

        return null;
    }

    public List<PlayerData> GetBestPlayers(int count)
    {
        // Adds up the ten skill columns for each player. GROUP BY id gives one row per player, so
        // each total covers a single player's skills. Players are sorted by that total, highest
        // first.
        string statement = "SELECT *, sum(speed + strength + technique + stamina + tackling + passing + shooting + heading + mentality + flair) as totalSkills " +
            "FROM PlayerData GROUP BY id ORDER BY totalSkills DESC LIMIT ?";

        // count fills the LIMIT placeholder.
        return m_staticDatabase.Query<PlayerData>(statement, count);
    }

    public List<PlayerData> GetAllPlayers()
    {
        // Reads every player row in the static database without any filter.
        var playerDatas = m_staticDatabase.Query<PlayerData>("SELECT * FROM PlayerData");
        return playerDatas;
    }

    public List<PlayerData> GetPlayers(List<int> players, List<int> skipPlayers)
    {
        // A null or empty list returns null, not an empty list, because an empty IN clause would
        // be built otherwise.
        if (players == null || players.Count == 0)
        {
            return null;
        }

        string playerIds = string.Empty;

        // Every id is followed by a comma; the last comma is cut off when the statement is built.
        foreach (int playerId in players)
        {
            playerIds += playerId + ",";
        }

        string skipSql = string.Empty;

        // The skip list is optional; without it, no NOT IN clause is added.
        if(skipPlayers != null)
        {         
            for (int i = 0; i < skipPlayers.Count; i++)
            {
                skipSql += skipPlayers[i].ToString() + ",";
            }
        }

        // Only players with a first or last name are returned. Example: players [3,8] and skip [8]
        // give "... AND id IN (3,8) AND id NOT IN (8) ORDER BY formationData".
        string statement = string.Format("SELECT * FROM PlayerData WHERE (length(firstName) > 0 OR length(lastName) > 0) AND id IN ({0}) {1} ORDER BY formationData",
            playerIds.Substring(0, playerIds.LastIndexOf(",")), skipSql.Length > 0 ? string.Format("AND id NOT IN ({0})", skipSql.Substring(0, skipSql.LastIndexOf(','))) : string.Empty);

        return m_staticDatabase.Query<PlayerData>(statement);
    }

    public List<PlayerData> GetPlayers(int minLevel, int maxLevel, List<int> skipPlayers, int count, int offset, List<int> skipTeams, params string[] positions)
    {
        string formationPositions = string.Empty;
        // Each position is put in single quotes with any embedded quote doubled, and a null entry
        // becomes ''. "GK" and "DF" give "'GK','DF',".
        if (positions != null)
        {
            for (int i = 0; i < positions.Length; i++)
            {
                formationPositions += string.Format("'{0}',", (positions[i] ?? string.Empty).Replace("'", "''"));
            }
        }

        // Comma-terminated list of ids to leave out; it stays empty when skipPlayers is null.
        string skipSql = string.Empty;

        if (skipPlayers != null)
        {
            for (int i = 0; i < skipPlayers.Count; i++)
            {
                skipSql += skipPlayers[i].ToString() + ",";
            }
        }

        // Each filter is added in turn, and " AND " goes in front only when something is already
        // there, so the finished text never starts with AND.
        string statement = string.Empty;

        // Team exclusion comes first when any team ids are given.
        statement += skipTeams != null && skipTeams.Count > 0 ? string.Format("teamId NOT IN ({0})", string.Join(",", skipTeams.ChangeType<int, string>().ToArray())) : string.Empty;
        statement += formationPositions.Length > 0 ? string.Format("{0} formationData IN ({1})", (statement.Length > 0 ? " AND " : string.Empty), formationPositions.Substring(0, formationPositions.LastIndexOf(','))) : string.Empty;
        statement += skipSql.Length > 0 ? string.Format("{0} id NOT IN ({1})", (statement.Length > 0 ? " AND " : string.Empty), skipSql.Substring(0, skipSql.LastIndexOf(','))) : string.Empty;
        // The level range is added only when both bounds are zero or more. A negative bound turns
        // the range filter off.
        statement += minLevel >= 0 && maxLevel >= 0 ? string.Format("{0} levelNeeded >= {1} AND levelNeeded <= {2}", (statement.Length > 0 ? " AND " : string.Empty), minLevel, maxLevel) : string.Empty;

        // A positive count adds SQLite's "LIMIT offset,count". Example: offset 20, count 10 gives
        // rows 21 to 30 in formation, then value, order. With count 0 or less every match is
        // returned.
        string query = string.Format("SELECT * FROM PlayerData WHERE (length(firstName) > 0 OR length(lastName) > 0) {0} ORDER BY formationData ASC, value ASC {1}",
            statement.Length > 0 ? " AND " + statement : string.Empty, count > 0 ? string.Format("LIMIT {0},{1}", offset, count) : string.Empty);

        return m_staticDatabase.Query<PlayerData>(query);
    }

    public List<PlayerData> GetPlayers(int minLevel, int maxLevel, List<PlayerData> skipPlayers, int count, int offset, params string[] positions)
    {
        // Stays null when skipPlayers is null, so no NOT IN clause is built.
        List<int> playerIdsToSkip = null;

        if (skipPlayers != null)
        {
            playerIdsToSkip = new List<int>();

            foreach (PlayerData player in skipPlayers)
            {
                playerIdsToSkip.Add(player.id);
            }
        }

        // Passes null for skipTeams, so this overload never filters by team.
        return GetPlayers (minLevel, maxLevel, playerIdsToSkip, count, offset, null, positions);
    }

    public int GetNumAffordablePlayers(int cash, string formationData, List<int> skipTeams, List<int> skipPlayers)
    {
        // Built the same way as in GetPlayers: ids with trailing commas, cut at the last comma.
        string skipSql = string.Empty;

        if (skipPlayers != null)
        {
            for (int i = 0; i < skipPlayers.Count; i++)
            {
                skipSql += skipPlayers[i].ToString() + ",";
            }
        }

        string statement = string.Empty;
        statement += skipTeams != null && skipTeams.Count > 0 ? string.Format("teamId NOT IN ({0})", string.Join(",", skipTeams.ChangeType<int, string>().ToArray())) : string.Empty;
        statement += skipSql.Length > 0 ? string.Format("{0} id NOT IN ({1})", (statement.Length > 0 ? " AND " : string.Empty), skipSql.Substring(0, skipSql.LastIndexOf(','))) : string.Empty;

        // " AND " is added only when a filter exists, since this text follows the fixed WHERE
        // clause.
        if (statement.Length > 0)
        {
            statement = " AND " + statement;
        }

        // Counts players in one formation whose value is at most cash. cash is placed in the text
        // and formationData is bound to the "?".
        SimpleDataTable table =
            m_staticDatabase.QueryGeneric(string.Format("SELECT count(*) FROM PlayerData WHERE value <= {0} AND formationData = ? {1}", cash, statement), formationData);

        if (table.rows.Count > 0)
        {
            // The count is the first field of the first row, converted to int.
            return Convert.ToInt32(table.rows[0].fields[0]);
        }

        // Returns 0 when the query produces no rows.
        return 0;
    }

    public List<PlayerData> GetYouthPlayers(List<EFormationPosition> positions)
    {
        // Get "count" amount of random youth players
        List<PlayerData> players = m_staticDatabase.Query<PlayerData>(string.Format("SELECT * FROM YouthPlayerData ORDER BY RANDOM() LIMIT {0}", positions.Count));

        // If we didn't get enough, return null
        if(players.Count < positions.Count)
        {
            // Returns null when the table has fewer rows than positions requested, so callers
            // never get a partly filled list.
            Debug.LogError("FAILED TO GET ENOUGH PLAYERS!");
            return null;
        }

        // Customize the players to fit inside the team
        for(int index = 0; index < positions.Count; index++)
        {
            // Get player and position for player
            PlayerData player = players[index];
            // Positions are assigned in list order, so the player at index i takes position i.
            EFormationPosition position = positions[index];

            // Modify name and id so IDs doesn't collide with exisitng players
            player.id = 5000000 + player.id;
            // The id is offset by 5000000 so it does not clash with ids of regular players: youth
            // row 12 becomes 5000012. The name gets a " (Y)" suffix.
            player.lastName += " (Y)";
            // Marks the player as a youth player for the code that reads this flag.
            player.isYouthPlayer = true;

            // Set position
            player.StartPosition = player.DynamicInfo.CurrentPosition = player.FormationPosition = position;
        }

        // The returned players are changed copies of the row values; nothing is written back to
        // the database.
        return players;
    }

    public int GetNumPlayers(int minLevel, int maxLevel, List<int> skipPlayers, List<int> skipTeams, params string[] positions)
    {
        // Same position quoting as GetPlayers: each entry in single quotes, embedded quotes
        // doubled.
        string formationPositions = string.Empty;
        if (positions != null)
        {
            for (int i = 0; i < positions.Length; i++)
            {
                formationPositions += string.Format("'{0}',", (positions[i] ?? string.Empty).Replace("'", "''"));
            }
        }

        string skipSql = string.Empty;

        if (skipPlayers != null)
        {
            for (int i = 0; i < skipPlayers.Count; i++)
            {
                skipSql += skipPlayers[i].ToString() + ",";
            }
        }

        // Builds the same filters as the paged GetPlayers but without the name check, so the count
        // can include unnamed rows that GetPlayers would leave out.
        string statement = string.Empty;

        statement += skipTeams != null && skipTeams.Count > 0 ? string.Format("teamId NOT IN ({0})", string.Join(",", skipTeams.ChangeType<int, string>().ToArray())) : string.Empty;
        statement += formationPositions.Length > 0 ? string.Format("{0} formationData IN ({1})", (statement.Length > 0 ? " AND " : string.Empty), formationPositions.Substring(0, formationPositions.LastIndexOf(','))) : string.Empty;
        statement += skipSql.Length > 0 ? string.Format("{0} id NOT IN ({1})", (statement.Length > 0 ? " AND " : string.Empty), skipSql.Substring(0, skipSql.LastIndexOf(','))) : string.Empty;
        statement += minLevel >= 0 && maxLevel >= 0 ? string.Format("{0} levelNeeded >= {1} AND levelNeeded <= {2}", (statement.Length > 0 ? " AND " : string.Empty), minLevel, maxLevel) : string.Empty;

        // The WHERE keyword is added only when a filter exists, because there is no fixed
        // condition to attach filters to.
        string query = string.Format("SELECT count(id) FROM PlayerData {0}", statement.Length > 0 ? "WHERE " + statement : string.Empty);

        SimpleDataTable table = m_staticDatabase.QueryGeneric(query);

        if (table.rows.Count > 0)
        {
            // The count is the first field of the first row; with no rows, 0 is returned below.
            return Convert.ToInt32(table.rows[0].fields[0]);
        }

        return 0;
    }

    public List<PlayerData> GetPlayersOfTeam(int teamId, bool isFillerTeam)
    {
        if (!isFillerTeam)
        {
            // Static players of a regular team, sorted by startPosition, highest first.
            string statement = "SELECT * FROM PlayerData WHERE teamId = " + teamId + " ORDER BY startPosition DESC";
            return m_staticDatabase.Query<PlayerData>(statement);
        }
        else
        {
            // Filler players are read from FillerPlayerData in the dynamic database and mapped
            // onto PlayerData.
            string statement = "SELECT * FROM FillerPlayerData WHERE teamId = " + teamId + " ORDER BY startPosition DESC";
            return m_dynamicDatabase.Query<PlayerData>(statement);
        }
    }

    public List<FillerPlayerName> GetFillerPlayerNames(int numNames, int countryId = -1)
    {
        // Picks numNames random players that have at least one name part. A countryId above -1
        // restricts them to teams of that country.
        List<PlayerData> names = m_staticDatabase.Query<PlayerData>("SELECT firstName, lastName FROM PlayerData WHERE length(firstName) > 0 OR length(lastName) > 0 " +
            (countryId > -1 ? "AND teamId IN (SELECT id FROM TeamData WHERE countryId=" + countryId + ") " : string.Empty)
            + "ORDER BY RANDOM() LIMIT " + numNames);

        // Returns null when there are fewer source rows than names needed.
        if (names.Count < numNames)
        {
            Debug.LogError("Failed to get enough players to build names from!");
            return null;
        }

        List<FillerPlayerName> fillerNames = new List<FillerPlayerName>();
        // Each loop uses two source players and makes two names, so numNames 5 gives 2 loops and 4
        // names.
        int loops = Mathf.FloorToInt(numNames * 0.5f);
        for (int i = 0; i < loops; i++)
        {
            // The two picks are independent and may land on the same row. Random.Range with int
            // bounds excludes the upper bound, so every index is valid.
            PlayerData firstSource = names[UnityEngine.Random.Range(0, names.Count)];
            PlayerData secondSource = names[UnityEngine.Random.Range(0, names.Count)];

            // Used sources are removed from the pool. If both picks were the same row, one row is
            // removed.
            names.Remove(firstSource);
            names.Remove(secondSource);

            // A roll above 50 (51 to 99) uses the firstName. Otherwise the lastName is used.
            int firstNameChance = UnityEngine.Random.Range(0, 100);
            int secondNameChance = UnityEngine.Random.Range(0, 100);

            // The first name swaps the parts of both sources: one part from the first source
            // followed by one part from the second.
            fillerNames.Add(new FillerPlayerName() { firstName = firstNameChance > 50 ? firstSource.firstName : firstSource.lastName, lastName = secondNameChance > 50 ? secondSource.firstName : secondSource.lastName });
            // The second name takes the parts the first name did not use, so both parts of each
            // source end up in the pair.
            fillerNames.Add(new FillerPlayerName() { firstName = firstNameChance > 50 ? firstSource.lastName : firstSource.firstName, lastName = secondNameChance > 50 ? secondSource.lastName : secondSource.firstName });
        }

        // 0 when numNames is even and 1 when it is odd, since each loop adds two names.
        int leftToGet = numNames - fillerNames.Count;

        // The pool started with numNames rows and each loop removed at most two, so enough rows
        // remain for the leftover names.
        if (fillerNames.Count < numNames && names.Count >= leftToGet)
        {
            for (int i = 0; i < leftToGet; i++)
            {
                PlayerData firstSource = names[UnityEngine.Random.Range(0, names.Count)];
                // Both parts of a leftover name come from one source. Each part is firstName or
                // lastName by its own roll, so both parts can be the same.
                fillerNames.Add(new FillerPlayerName() { firstName = UnityEngine.Random.Range(0, 100) > 50 ? firstSource.firstName : firstSource.lastName, lastName = UnityEngine.Random.Range(0, 100) > 50 ? firstSource.firstName : firstSource.lastName });
            }
        }

        // Last check before returning; a short list is logged and becomes null.
        if(fillerNames.Count < numNames)
        {
            Debug.LogError("Failed to build enough names!");
            return null;
        }

        return fillerNames;
    }

    /// <summary>
    /// Retrives players that is asked to transfer to the specified team, based on team level. Also retrieves players from lower leagues.
    /// Will return set of players for both the team's primary formation, as well as surrounding (its brothers, if there's any).
    /// So asking to get 3 per formation would give you 6 players at the most.
    /// </summary>
    /// <param name="team">The team requested the players</param>
    /// <param name="minLevel">The min level of player retrived</param>
    /// <param name="maxLevel">The max level of player retrived</param>
    /// <param name="skipPlayers">The players which should not be included in the search</param>
    /// <param name="countPerCategory">The amount of players to retrive per formation</param>
    /// <param name="countPerCategoryNext">The amount of players to retrive from the next category</param>
    public List<PlayerData> GetInterestedPlayers(PlayerTeam team, int minLevel, int maxLevel, List<int> skipPlayers, int countPerCategory, int countPerCategoryNext)
    {
        // countPerCategory must be positive. countPerCategoryNext is not checked.
        if (countPerCategory <= 0)
        {
            Debug.LogError("CountPerCategory can not be zero or less!");
            return null;
        }

        // When using GetPlayers, we want to convert the `min-max` range from the game (where 0 is lowest possible, not 1) to where DB get Players can work with
        if (minLevel == 1)
        {
            // Only 1 is changed to 0. All other values pass through unchanged.
            minLevel = 0;
        }

        // The team's first mapping is used, and its competition sets the league rank for the
        // search.
        TeamCompetitionMapping mapping = GetTeamCompetitionMapping(team.id);

        if (mapping == null)
        {
            Debug.LogError("Failed to get interested players since the player is not in a competition!");
            return null;
        }

        int leagueRank = 0;
        // Reads only the leagueRank column of that competition.
        SimpleDataTable table = m_staticDatabase.QueryGeneric("SELECT leagueRank FROM CompetitionData WHERE id=?", mapping.competitionId);
        if (table.rows.Count < 1)
        {
            Debug.LogError("Failed to get league rank!");
            return null;
        }

        leagueRank = Convert.ToInt32(table.rows[0].fields[0]);

        // Candidate competitions are the team's own competition plus every competition with the
        // same rank or with a rank one lower. Example: rank 3 takes in all rank 3 and rank 2
        // competitions.
        List<CompetitionData> possibleCompetitions = m_staticDatabase.Query<CompetitionData>(string.Format("SELECT * FROM CompetitionData WHERE id={0} OR leagueRank={1} OR leagueRank={2}", mapping.competitionId,
            leagueRank, leagueRank - 1));

        List<int> competitionIds = new List<int>();
        foreach (CompetitionData compData in possibleCompetitions)
        {
            competitionIds.Add(compData.id);
        }

        List<string> leagueRankThisTeams = new List<string>();
        List<string> leagueRankBelowTeams = new List<string>();
        // Mappings in the dynamic database show which teams actually play in each candidate
        // competition this career.
        List<TeamCompetitionMapping> teamsWithMappedComps = GetTeamCompetitionMappings(competitionIds);

        // Sort out teams NOT in a competition by using a TeamCompetitionMapping
        foreach (TeamCompetitionMapping teamMapping in teamsWithMappedComps)
        {
            // Every mapping came from the candidate ids, so a missing match means inconsistent
            // data and the whole call returns null.
            CompetitionData compData = possibleCompetitions.Find(c => c.id == teamMapping.competitionId);

            if (compData == null)
            {
                Debug.LogError("Failed to get competition data from data query was based on...");
                return null;
            }

            // The requesting team never supplies its own players.
            if (teamMapping.teamId == team.id)
            {
                continue;
            }

            // Teams in competitions with the same rank fill the main list. Teams from the lower
            // rank fill the list used for the extra formation.
            if (compData.leagueRank == leagueRank)
            {
                leagueRankThisTeams.Add(teamMapping.teamId.ToString());
            }
            else
            {
                leagueRankBelowTeams.Add(teamMapping.teamId.ToString());
            }

            // Once a competition's mappings have been seen, its id is removed, so the fallback
            // below only covers competitions with no mappings.
            competitionIds.RemoveAll(id => id == teamMapping.competitionId);
        }

        // Sort out teams ARE in a competition by using only CompetitionData, since that data currently contains team ids
        if (competitionIds.Count > 0)
        {
            // Competitions without mappings fall back to static teams of the same country and
            // league rank.
            for (int i = 0; i < competitionIds.Count; i++)
            {
                CompetitionData foundCompetition = possibleCompetitions.Find(c => c.id == competitionIds[i]);

                if (foundCompetition == null)
                {
                    Debug.LogError("Failed to get competition from id!");
                    continue;
                }

                // The team's own id is passed as ignoreTeamId, so it is already excluded from this
                // list.
                List<TeamData> competitionTeams = DatabaseManager.Instance.GetTeamsByLeagueRank(foundCompetition.countryId, foundCompetition.leagueRank, team.id);
                foreach (TeamData teamData in competitionTeams)
                {
                    if (teamData.id == team.id)
                    {
                        continue;
                    }

                    if (teamData.leagueRank == leagueRank)
                    {
                        leagueRankThisTeams.Add(teamData.id.ToString());
                    }
                    else
                    {
                        leagueRankBelowTeams.Add(teamData.id.ToString());
                    }
                }
            }
        }

        // skipPlayers is joined into a literal id list for the NOT IN clause.
        List<string> skipPlayersStrings = new List<string>();
        string skipPlayersSQL = string.Empty;
        foreach (int playerId in skipPlayers)
        {
            skipPlayersStrings.Add(playerId.ToString());
        }

        skipPlayersSQL = string.Join(",", skipPlayersStrings.ToArray());

        List<PlayerData> interestedPlayers = new List<PlayerData>();

        // Get random crappy players
        EDBListedFormations[] formations = (EDBListedFormations[])Enum.GetValues(typeof(EDBListedFormations));
        // One formation is chosen at random to also draw players from the lower-rank teams.
        EDBListedFormations currentFormation = formations[UnityEngine.Random.Range(0, formations.Length)];

        foreach (EDBListedFormations formation in formations)
        {
            // Pass 0 draws countPerCategory players from same-rank teams. Pass 1 draws
            // countPerCategoryNext players from lower-rank teams and runs only for the chosen
            // formation.
            for (int index = 0; index < 2; index++)
            {
                bool isNextFormationLoop = index > 0;
                if (isNextFormationLoop && formation != currentFormation)
                {
                    continue;
                }

                List<string> teamSQLIds = isNextFormationLoop ? leagueRankBelowTeams : leagueRankThisTeams;
                int numTransferCandidates = isNextFormationLoop ? countPerCategoryNext : countPerCategory;

                // levelNeeded uses "?" markers bound in the Query call. The id lists, formation
                // name and limit go into the text through format indexes 2 to 5.
                string query = string.Format("SELECT * FROM PlayerData WHERE (length(firstName) > 0 OR length(lastName) > 0) AND levelNeeded >= ? AND levelNeeded <= ? AND id NOT IN ({2}) AND teamId IN({3}) AND formationData = '{4}' " +
                    "ORDER BY RANDOM() LIMIT {5}", minLevel, maxLevel, skipPlayersSQL, string.Join(",", teamSQLIds.ToArray()), formation.ToString(), numTransferCandidates);

                List<PlayerData> players = m_staticDatabase.Query<PlayerData>(query, minLevel, maxLevel);

                // Only the main pass is checked for a full set; a short result logs a warning and
                // is still used.
                if (isNextFormationLoop == false && players.Count != countPerCategory)
                {
                    Debug.LogWarning("Did not get a full set of players!");
                }

                interestedPlayers.AddRange(players);
            }
        }

        // Players are sorted by formation so those of the same formation sit next to each other.
        interestedPlayers.Sort((p1, p2) => p1.formationData.CompareTo(p2.formationData));

        return interestedPlayers;
    }

    public List<ColorDataDB> GetColorSettings()
    {
        try
        {
            // Any failure reading the colour table is logged and null is returned.
            return m_staticDatabase.Query<ColorDataDB>("SELECT * FROM game_colors");
        }
        catch (System.Exception e)
        {
            Debug.LogError("COLORFAI: " + e);
        }

        return null;
    }

    public List<SummaryData> GetAllSummaryData()
    {
        // Leaves out seasons with no matches played and orders by season, then by archived flag
        // with unarchived rows first.
        return m_dynamicDatabase.Query<SummaryData>("SELECT * FROM SummaryData WHERE matchesPlayed > 0 ORDER BY seasonNumber ASC, isArchived ASC");
    }

    public int GetTotalMatchesPlayed()
    {
        try
        {
            // Sums matchesPlayed over every SummaryData row, archived or not.
            SimpleDataTable table = m_dynamicDatabase.QueryGeneric("SELECT sum(matchesPlayed) FROM SummaryData");

            if (table == null || table.rows.Count == 0)
            {
                return 0;
            }

            // Exceptions from the query or the conversion are caught below, logged, and give 0.
            return Convert.ToInt32(table.rows[0].fields[0]);
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to get matches played! Error: " + e.ToString());
        }

        return 0;
    }

    public List<GameSettings.Settings> GetGameSettings()
    {
        // Reads every row of game_settings from the static database.
        return m_staticDatabase.Query<GameSettings.Settings>("SELECT * FROM game_settings");
    }

    public GameSimulationData GetSimulationData(int id)
    {
        bool foundRecord;
        // Returns the row with this id from SimulationData, or the no-match result of
        // QueryFirstRecord.
        return m_staticDatabase.QueryFirstRecord<GameSimulationData>(out foundRecord, "SELECT * FROM SimulationData WHERE id=?", id);
    }

    public void CreateInitialCareerData(CareerPlayerData playerData)
    {
        // The whole career setup runs in one transaction on the dynamic database. Commit runs only
        // after every step below has returned.
        m_dynamicDatabase.BeginTransaction();

        // Goes first because it also creates the player team, player and formation tables.
        CreateInitialCareerPlayerDataTransaction(playerData);

        CreateInitialStandingsTransaction();

        CreateInitialScheduleTransaction();

        CreateInitialCompMappingTransaction();

        //Recreate table instead of DropIfExists and CreateTable - earlier versions of the table did not have the correct primary key structure
        m_dynamicDatabase.Execute(DropIfExists("CompetitionEnd"));
        // Created right after the drop so the new table has the current primary key layout.
        m_dynamicDatabase.CreateTable<CompetitionEnd>();

        //We need to delete the WeekNewsData since the id may differ between new versions so new things will not be added correctly if the db is not dropped
        m_dynamicDatabase.Execute(DropIfExists("WeekNewsData"));
        m_dynamicDatabase.CreateTable<WeekNewsData>();

        // Commits every table drop, creation and insert made since BeginTransaction.
        m_dynamicDatabase.Commit();
    }

    private void CreateInitialCompMappingTransaction()
    {
        // Clears all team-to-competition mappings from any earlier career.
        m_dynamicDatabase.Execute(DropIfExists("TeamCompetitionMapping"));
        m_dynamicDatabase.CreateTable<TeamCompetitionMapping>();
    }

    private void CreateInitialStandingsTransaction()
    {
        // Any earlier standings are dropped together with their table.
        m_dynamicDatabase.Execute(DropIfExists("StandingsEntry"));
        m_dynamicDatabase.CreateTable<StandingsEntry>();
    }

    public void CreateInitialLifetimeData()
    {
        // Uses sqlite_master to see if GameSaveInfo exists. When it does, setup is taken as done
        // and nothing else is created.
        var result = m_lifetimeDatabase.QueryGeneric("SELECT name FROM sqlite_master WHERE type='table' AND name='GameSaveInfo'");
        if (result.rows.Count > 0)
        {
            // Already created
            return;
        }

        m_lifetimeDatabase.CreateTable<GameSaveInfo>();
        m_lifetimeDatabase.CreateTable<UnlockedTeams>();
        m_lifetimeDatabase.CreateTable<UnlockedCompetitions>();
        // SummaryData is created in the dynamic database even though this method otherwise sets up
        // lifetime tables.
        m_dynamicDatabase.CreateTable<SummaryData>();

        // Unlocks the teams and competitions stored in the static data under competitionId -1.
        UnlockCompetitionsAndTeams(-1);
    }

    public void CreateInitialMultiplayerData()
    {
        // Setup is skipped when the OpponentLocal table already exists; the other two tables are
        // not checked.
        var result = m_multiplayerDatabase.QueryGeneric("SELECT name FROM sqlite_master WHERE type='table' AND name='OpponentLocal'");
        if (result.rows.Count > 0)
        {
            // Already created
            return;
        }

        m_multiplayerDatabase.CreateTable<OpponentLocal>();
        m_multiplayerDatabase.CreateTable<MatchupLocal>();
        m_multiplayerDatabase.CreateTable<MatchupTeamResult>();
    }

    private void UnlockCompetitionsAndTeams(int competitionId)
    {
        // Applies the team unlocks and competition unlocks tied to the same competition id.
        UnlockTeams(competitionId);
        UnlockCompetition(competitionId);
    }

    private void UnlockTeams(int competitionId)
    {
        // Teams unlocked by finishing this competition, read from the static TeamUnlock table.
        List<TeamUnlockInfo> unlockedTeams = m_staticDatabase.Query<TeamUnlockInfo>("SELECT * FROM TeamUnlock WHERE competitionId=?", competitionId);

        if (unlockedTeams.Count == 0)
        {
            return;
        }

        List<UnlockedTeams> teams = new List<UnlockedTeams>();
        foreach (TeamUnlockInfo unlockInfo in unlockedTeams)
        {
            // Only the teamId is set on each new row.
            teams.Add(new UnlockedTeams() { teamId = unlockInfo.teamId });
        }

        // Writes all unlocks to the lifetime database so they last beyond any one save.
        m_lifetimeDatabase.InsertAll(teams);
    }

    public void UnlockTeam(int teamId)
    {
        // Adds a single unlock row without checking if one already exists.
        m_lifetimeDatabase.Insert(new UnlockedTeams() { teamId = teamId });
    }

    public bool IsTeamUnlocked(int teamId)
    {
        bool foundRecord;
        // True when a row exists; the foundRecord flag is not used.
        return m_lifetimeDatabase.QueryFirstRecord<UnlockedTeams>(out foundRecord, "SELECT * FROM UnlockedTeams WHERE teamId=?", teamId) != null;
    }

    public void UnlockCompetition(int competitionId)
    {
        // Each row lists a competition that finishing competitionId unlocks.
        List<CompetitionUnlockInfo> unlockedCompetitions = m_staticDatabase.Query<CompetitionUnlockInfo>("SELECT * FROM CompetitionUnlock WHERE competitionId=?", competitionId);

        if (unlockedCompetitions.Count == 0)
        {
            return;
        }

        List<UnlockedCompetitions> competitions = new List<UnlockedCompetitions>();
        foreach (CompetitionUnlockInfo unlockInfo in unlockedCompetitions)
        {
            // The stored id is the unlocked competition, not the one that was finished.
            competitions.Add(new UnlockedCompetitions() { competitionId = unlockInfo.unlocksCompetitionId });
        }

        // Written to the lifetime database, as with team unlocks.
        m_lifetimeDatabase.InsertAll(competitions);
    }

    public bool IsCompetitionUnlocked(int competitionId, out CompetitionData neededCompetitionData)
    {
        // Find out if the competition has been unlocked
        bool foundRecord = false;
        // Checks the lifetime unlock table first; only the found flag matters.
        m_lifetimeDatabase.QueryFirstRecord<UnlockedCompetitions>(out foundRecord, "SELECT * FROM UnlockedCompetitions WHERE competitionId=?", competitionId);

        // If the competition is unlocked, there is no need to find the needed competition, but return directly said competition is unlocked.
        if (foundRecord)
        {
            // An unlocked competition needs no prerequisite, so the out value is null.
            neededCompetitionData = null;
            return true;
        }

        // Find the needed competitionId
        CompetitionUnlockInfo info = m_staticDatabase.QueryFirstRecord<CompetitionUnlockInfo>(out foundRecord, "SELECT * FROM CompetitionUnlock WHERE unlocksCompetitionId=?", competitionId);
        // The out value is the competition whose completion unlocks this one, found through the
        // reverse CompetitionUnlock lookup.
        neededCompetitionData = GetCompetition(info.competitionId);
        return false;
    }

    public SummaryData LoadSummaryData(int season)
    {
        bool foundRecord = false;
        // Returns only the non-archived summary for the season.
        SummaryData summaryData = m_dynamicDatabase.QueryFirstRecord<SummaryData>(out foundRecord, "SELECT * FROM SummaryData WHERE seasonNumber = ? AND isArchived=0", season);
        return foundRecord ? summaryData : null;
    }

    // CAREER SPECIFIC: Initial career data

    #region CAREER PLAYER DATA

    public void CreateInitialCareerPlayerDataTransaction(CareerPlayerData data)
    {
        // Meant to run inside the transaction opened by CreateInitialCareerData; it does not start
        // one of its own.
        m_dynamicDatabase.Execute(DropIfExists("CareerPlayerData"));
        m_dynamicDatabase.CreateTable<CareerPlayerData>();

        // The career player row is inserted into the table that was just recreated, so it becomes
        // the only row LoadPlayerData can find.
        InsertObject(data);

        // The team setup runs after the player row and recreates the team, player and formation
        // tables.
        CreateInitialPlayerTeamTransaction(data.Team);
    }

    #endregion CAREER PLAYER DATA

    #region PLAYER TEAM

    private void CreateInitialPlayerTeamTransaction(FullTeamData fullTeamData)
    {
        // Recreates PlayerTeam and inserts the chosen team as its single row.
        m_dynamicDatabase.Execute(DropIfExists("PlayerTeam"));
        m_dynamicDatabase.CreateTable<PlayerTeam>();

        m_dynamicDatabase.Insert(fullTeamData);

        m_dynamicDatabase.Execute(DropIfExists("PlayerData"));
        // The dynamic PlayerData table holds only the career team's players, copied from the
        // team's list.
        m_dynamicDatabase.CreateTable<PlayerData>();

        m_dynamicDatabase.InsertAll(fullTeamData.Players);

        m_dynamicDatabase.Execute(DropIfExists("PlayerDynamicSaveData"));
        // Save data and formations start empty and are filled as the career goes on.
        m_dynamicDatabase.CreateTable<PlayerDynamicSaveData>();

        m_dynamicDatabase.Execute(DropIfExists(typeof(TeamFormationData).Name));
        m_dynamicDatabase.CreateTable<TeamFormationData>();
    }

    public CareerPlayerData LoadPlayerData()
    {
        bool foundRecord = false;
        // Returns the single career player row, or null when none exists.
        CareerPlayerData playerData = m_dynamicDatabase.QueryFirstRecord<CareerPlayerData>(out foundRecord, "SELECT * FROM CareerPlayerData");
        return foundRecord ? playerData : null;
    }

    public void SavePlayerTeam(PlayerTeam data)
    {
        // The team row and every player row are written in one transaction so they stay in step.
        m_dynamicDatabase.BeginTransaction();

        UpdateObject(data);

        SavePlayerPlayers(data.Players);

        m_dynamicDatabase.Commit();
    }

    private void SavePlayerPlayers(List<PlayerData> players)
    {
        // Updates existing player rows; players without a row are not inserted.
        UpdateObjects(players);

        foreach (PlayerData playerData in players)
        {
            if (playerData.DynamicInfo != null)
            {
                // Uses insert-or-replace because a player's dynamic save row may or may not exist
                // yet.
                InsertOrReplace(playerData.DynamicInfo.CreateSaveData());
            }
        }
    }

    public PlayerTeam LoadPlayerTeam()
    {
        bool foundRecord;
        // Returns the first PlayerTeam row, which CreateInitialPlayerTeamTransaction sets up as
        // the only one.
        PlayerTeam playerData = m_dynamicDatabase.QueryFirstRecord<PlayerTeam>(out foundRecord, "SELECT * FROM PlayerTeam");
        return foundRecord ? playerData : null;
    }

    public List<PlayerData> LoadPlayerPlayers()
    {
        // Same order as GetPlayersOfTeam: highest startPosition first.
        return m_dynamicDatabase.Query<PlayerData>("SELECT * FROM PlayerData ORDER BY startPosition DESC");
    }

    public void RemovePlayerData(int playerId)
    {
        // Removes the player from four tables. PlayerModification is keyed by playerId and the
        // other three by id.
        m_dynamicDatabase.Execute("DELETE FROM PlayerData WHERE id = ?", playerId);
        m_dynamicDatabase.Execute("DELETE FROM PlayerDynamicSaveData WHERE id = ?", playerId);
        m_dynamicDatabase.Execute("DELETE FROM PlayerModification WHERE playerId = ?", playerId);
        m_dynamicDatabase.Execute("DELETE FROM ReplacementPlayerData WHERE id = ?", playerId);
    }

    #endregion PLAYER TEAM

    #region PLAYER DYNAMIC SAVE DATA

    public PlayerDynamicSaveData GetFirstDynamcSaveData()
    {
        bool foundRecord;
        // Returns whichever save data row the query gives first, with no filter.
        PlayerDynamicSaveData saveData = m_dynamicDatabase.QueryFirstRecord<PlayerDynamicSaveData>(out foundRecord, "SELECT * FROM PlayerDynamicSaveData ");
        return foundRecord ? saveData : null;
    }

    public PlayerDynamicSaveData LoadPlayerDynamicSaveData(int playerId)
    {
        bool foundRecord = false;
        // Returns the player's dynamic save row, or null if it has none.
        PlayerDynamicSaveData playerData = m_dynamicDatabase.QueryFirstRecord<PlayerDynamicSaveData>(out foundRecord, "SELECT * FROM PlayerDynamicSaveData WHERE id = " + playerId);
        return foundRecord ? playerData : null;
    }

    public List<PlayerDynamicSaveData> GetPlayerDynamicSaveData(int teamId)
    {
        // Returns every dynamic save row for the team, in no set order.
        return m_dynamicDatabase.Query<PlayerDynamicSaveData>("SELECT * FROM PlayerDynamicSaveData WHERE teamId = " + teamId);
    }

    public void DeletePlayerStatMod(int playerId)
    {
        // Removes all stat modifications for this player.
        m_dynamicDatabase.Execute("DELETE FROM PlayerStatModifications WHERE playerId = ?", playerId);
    }

    #endregion PLAYER DYNAMIC SAVE DATA

    /// <summary>
    /// Create needed tables for schedule entries, if not already created
    /// </summary>
    public void CreateInitialScheduleTransaction()
    {
        // Drops the schedule tables. Only Fixtures and MatchUp are recreated below; IncidentData
        // is only removed.
        m_dynamicDatabase.Execute(DropIfExists("Fixtures"));
        m_dynamicDatabase.Execute(DropIfExists("MatchUp"));
        m_dynamicDatabase.Execute(DropIfExists("IncidentData"));
        
        m_dynamicDatabase.CreateTable<Fixtures>();
        m_dynamicDatabase.CreateTable<MatchUp>();
    }

    /// <summary>
    /// One call inserts new fixtures or updates existing ones, and their matchups are handled the
    /// same way.
    /// </summary>
    public void SaveFixtures(List<Fixtures> fixtures, bool insert)
    {
        List<Fixtures> fixturesList = new List<Fixtures>();
        List<MatchUp> matchupList = new List<MatchUp>();

        foreach (Fixtures fixture in fixtures)
        {
            fixturesList.Add(fixture);
            // Every matchup of every fixture is collected so both lists can be written in one
            // transaction.
            matchupList.AddRange(fixture.MatchUps);
        }

        m_dynamicDatabase.BeginTransaction();

        // Fixtures are written before their matchups in both branches.
        if (insert)
        {
            InsertObjects(fixturesList);
            InsertObjects(matchupList);
        }
        else
        {
            UpdateObjects(fixturesList);
            UpdateObjects(matchupList);
        }

        m_dynamicDatabase.Commit();
    }

    public List<Fixtures> LoadFixtures(int competitionId)
    {
        var fixturesList = new List<Fixtures>();

        //Load fixtures
        fixturesList = m_dynamicDatabase.Query<Fixtures>("SELECT * FROM Fixtures WHERE competitionId = ?", competitionId);

        // Returns every fixture of the competition in the order the query gives.
        return fixturesList;
    }

    /// <summary>
    /// Returns the matchups of one week in one competition.
    /// </summary>
    public List<MatchUp> LoadMatchUps(int weekNum, int competitionId)
    {
        var matchupList = new List<MatchUp>();

        //Retrieve the matches for that week
        matchupList = m_dynamicDatabase.Query<MatchUp>("SELECT * FROM MatchUp WHERE competitionId = ? AND weekNum = ?", competitionId, weekNum);

        return matchupList;
    }

    public List<MatchUp> GetMatchupsByTeam(List<int> competitionIds, int teamId)
    {
        // The {1} placeholder appears twice so the team is matched as home or away.
        return m_dynamicDatabase.Query<MatchUp>(string.Format("SELECT * FROM MatchUp WHERE competitionId IN ({0}) AND (homeTeamId={1} OR awayTeamId={1})", 
            string.Join(",", competitionIds.ChangeType<int, string>().ToArray()), teamId));
    }

    /// <summary>
    /// Each fixture's matchups are deleted before the fixture, all in one transaction.
    /// </summary>
    public void ClearFixtures(SortedList<int, Fixtures> fixtures)
    {
        m_dynamicDatabase.BeginTransaction();

        foreach (Fixtures fixture in fixtures.Values)
        {
            foreach (MatchUp matchup in fixture.MatchUps)
            {
                DeleteObject(matchup);
            }

            DeleteObject(fixture);
        }

        m_dynamicDatabase.Commit();
    }

    /// <summary>
    /// Hands the whole list to InsertAll without opening its own transaction.
    /// </summary>
    public void SaveAllStandingEntries(List<StandingsEntry> entries)
    {
        InsertObjects(entries);
    }

    /// <summary>
    /// Each entry builds its own UPDATE statement; all of them run in one transaction.
    /// </summary>
    public void UpdateStandingsEntries(List<StandingsEntry> entries)
    {
        m_dynamicDatabase.BeginTransaction();

        foreach (StandingsEntry entry in entries)
        {
            m_dynamicDatabase.Execute(entry.GetUpdateSQL());
        }

        m_dynamicDatabase.Commit();
    }

    public List<StandingsEntry> GetStandingsEntries(int competitionId)
    {
        //Retrieve standings entries by division
        return m_dynamicDatabase.Query<StandingsEntry>("SELECT * FROM StandingsEntry WHERE competitionId = ? ", competitionId);
    }

    /// <summary>
    /// Restricts the standings to one group of the competition.
    /// </summary>
    public List<StandingsEntry> GetStandingsEntries(int competitionId, int groupId)
    {
        //Retrieve standings entries by division
        return m_dynamicDatabase.Query<StandingsEntry>("SELECT * FROM StandingsEntry WHERE competitionId = ? AND groupId = ?", competitionId, groupId);
    }

    /// <summary>
    /// With the default -1, every group of the competition is cleared.
    /// </summary>
    public void ClearStandingEntries(int competitionId, int groupId = -1)
    {
        if (groupId > -1)
        {
            m_dynamicDatabase.Execute("DELETE FROM StandingsEntry WHERE competitionId = ? AND groupId = ?", competitionId, groupId);
        }
        else
        {
            m_dynamicDatabase.Execute("DELETE FROM StandingsEntry WHERE competitionId = ?", competitionId);
        }
    }
    #region Transaction

    /// <summary>
    /// Transactions here apply to the dynamic database only. Each call should be paired with
    /// EndTransaction.
    /// </summary>
    public void BeginTransaction()
    {
        m_dynamicDatabase.BeginTransaction();
    }

    /// <summary>
    /// Commits the transaction opened by BeginTransaction on the dynamic database.
    /// </summary>
    public void EndTransaction()
    {
        m_dynamicDatabase.Commit();
    }

    #endregion Transaction

    /// <summary>
    /// Puts the name in double quotes, so "CompetitionEnd" gives DROP TABLE IF EXISTS
    /// "CompetitionEnd". A missing table is not an error.
    /// </summary>
    private string DropIfExists(string tableName)
    {
        return string.Format("DROP TABLE IF EXISTS \"{0}\"", tableName);
    }
}
