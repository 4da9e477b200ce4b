/*
 * Stores news messages as localization keys, each with a week number and a read flag, through
 * static helpers on the dynamic database. Most helpers build a key from the selected cup type and
 * add it under the week of the last played round.
 */
using System;
using System.Collections.Generic;
using SimpleSQL;

public class WeekNewsData
{
    [PrimaryKey, AutoIncrement]
    public int id { get; set; }

    public int week { get; set; }
    public string messageKey { get; set; }
    public bool isRead { get; set; }

    public static List<WeekNewsData> GetUnreadNews()
    {
        // isRead is stored as 0 or 1, so this returns every message not yet marked read.
        return DatabaseManager.DynamicDB.Query<WeekNewsData>("SELECT * FROM WeekNewsData WHERE isRead=0");
    }

    public static void MarkMessagesAsRead()
    {
        // Marks every row as read, not only the rows returned by an earlier GetUnreadNews call.
        DatabaseManager.DynamicDB.QueryGeneric("UPDATE WeekNewsData SET isRead=1");
    }

    public static void AddMessage(int week, string messageKey)
    {
        DatabaseManager.DynamicDB.Insert(new WeekNewsData { week = week, messageKey = messageKey, isRead = false });
    }

    public static void AddMessage(string messageKey)
    {
        AddMessage(CareerManager.GetLastPlayedRound().weekNum, messageKey);
    }

    public static void AddWonCupMessage()
    {
        AddMessage(string.Format("TeamNews.{0}.Won", CareerGlobals.SelectedCupType));
    }

    public static void AddLostCupMessage()
    {
        AddMessage(string.Format("TeamNews.{0}.Lost", CareerGlobals.SelectedCupType));
    }

    public static void AddUnlockedCupMessage()
    {
        // Adds the Russia2018 unlock message only when a different cup is selected.
        if (CareerGlobals.SelectedCupType != CareerGlobals.ECupType.Russia2018) {
            AddMessage("TeamNews.Russia2018.CupUnlocked");
        }
    }

    public static void AddUnlockedTeamMessage(string teamNameUnlocked)
    {
        // The team name is stored inside messageKey, after the key and a tab.
        AddMessage(string.Format("TeamNews.{0}.ClassicUnlocked\t{1}", CareerGlobals.SelectedCupType, teamNameUnlocked));
    }

    public static void AddCupProgressionMessage(CompetitionData competitionData)
    {
        // The short name has its spaces removed and is lowercased, so "Round Of 16" becomes
        // "roundof16". Keys without a translation are silently not added.
        string key = string.Format("TeamNews.{0}.Progress.{1}",CareerGlobals.SelectedCupType, competitionData.shortName.Replace(" ",string.Empty).ToLower());
        if (!SmartLocalization.LanguageManager.Instance.HasKey(key)) {
            return;
        }

        AddMessage(key);
    }
}
