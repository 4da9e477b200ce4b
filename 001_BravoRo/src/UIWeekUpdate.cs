using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// The news panel of the career hub: the unread WeekNewsData messages, one line each, marked read
/// once shown. With no unread news it stays hidden.
/// </summary>
public class UIWeekUpdate : MonoBehaviourCached
{
    public Text labelNews;

    public void Show()
    {
        List<WeekNewsData> news = WeekNewsData.GetUnreadNews();
        if (news == null || news.Count == 0)
        {
            gameObjectCached.SetActive(false);
            return;
        }

        List<string> lines = new List<string>();
        foreach (WeekNewsData message in news)
        {
            // A tab separates the message key from its arguments (WeekNewsData.AddUnlockedTeamMessage).
            string[] parts = message.messageKey.Split('\t');
            string text = LanguageManager.Instance.GetTextValue(parts[0]);
            lines.Add(parts.Length > 1 ? string.Format(text, parts[1]) : text);
        }

        labelNews.text = string.Join("\n", lines.ToArray());
        WeekNewsData.MarkMessagesAsRead();

        gameObjectCached.SetActive(true);
    }

    // Used with the close button
    public void Close()
    {
        gameObjectCached.SetActive(false);
    }
}
