/*
 * Keeps per-player counts of matches, goals and assists in the dynamic database. LoadOrCreate
 * fetches a player's row and inserts a zeroed one when it is absent. The Increment methods change
 * only the object in memory, so SaveRecords must be called to write the counts back.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleSQL;

public class PlayerRecordData
{
    [PrimaryKey]
    public int playerId { get; set; }
    public int matchesPlayed { get; set; }
    public int goalsScored { get; set; }
    public int assists { get; set; }

    public void IncrementMatchesPlayed()
    {
        matchesPlayed++;
    }

    public void IncrementGoalsScored()
    {
        goalsScored++;
    }

    public void IncrementAssists()
    {
        assists++;
    }

    public static PlayerRecordData LoadOrCreate(int playerId, bool createDBIfMissing = true)
    {
        try
        {
            bool hasRecord;
            PlayerRecordData data = DatabaseManager.Instance.m_dynamicDatabase.QueryFirstRecord<PlayerRecordData>(out hasRecord, "SELECT * FROM PlayerRecordData WHERE playerId=?", playerId);
            // A missing row is inserted at once with zero counts, so a later UpdateObjects call
            // finds it.
            if (data == null)
            {
                data = new PlayerRecordData {playerId = playerId };
                DatabaseManager.Instance.m_dynamicDatabase.Insert(data);
            }

            return data;
        }
        catch (System.Exception e)
        {
            // A missing table is created and the lookup is retried once with createDBIfMissing
            // false, so a second failure is logged instead of looping. Any other failure is logged
            // and null is returned.
            if (createDBIfMissing && e.Message.Contains("no such table"))
            {
                DatabaseManager.Instance.m_dynamicDatabase.CreateTable<PlayerRecordData>();

                return LoadOrCreate(playerId, false);
            }

            Debug.LogError("Failed to load or create record data! Error: " + e);
        }

        return null;
    }

    public static void SaveRecords(List<PlayerRecordData> records)
    {
        DatabaseManager.Instance.UpdateObjects(records);
    }

    public static void ClearRecords()
    {
        // Deletes every row but keeps the table.
        DatabaseManager.Instance.m_dynamicDatabase.QueryGeneric("DELETE FROM PlayerRecordData");
    }

    public static PlayerRecordData GetBestPlayerRecord()
    {
        bool hasRecord;
        // Ranks by goals×3 + assists, so 2 goals and 1 assist score 7 and beat 0 goals with 6
        // assists. LIMIT 1 keeps whichever tied row the database returns first.
        return DatabaseManager.Instance.m_dynamicDatabase.QueryFirstRecord<PlayerRecordData>(out hasRecord, "SELECT *, (goalsScored * 3 + assists) as points FROM PlayerRecordData ORDER BY points DESC LIMIT 1");
    }
}
