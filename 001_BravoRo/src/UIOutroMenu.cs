/*
 * End-of-match statistics panel that writes both team names and clones the hidden template row
 * once per statistic. The clones stack downward under the parent. Closing the panel ends the game
 * session instead of fading it.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UIOutroMenu : UIIngameMenuBase
{
    public Text labelHomeTeamName;
    public Text labelAwayTeamName;
    public UIOutroInfoRow firstInfoRow;
    public RectTransform parent;
    public float spacing;

    protected override void Setup()
    {
        TeamManager teamManager = TeamManager.Instance;

        Team homeTeam = teamManager.HomeTeam;
        Team awayTeam = teamManager.AwayTeam;

        GameStatistics homeTeamStats = GameSession.Stats.GetTeamStats(homeTeam);
        GameStatistics awayTeamStats = GameSession.Stats.GetTeamStats(awayTeam);

        labelHomeTeamName.text = homeTeam.Info.GetTranslatedName();
        labelAwayTeamName.text = awayTeam.Info.GetTranslatedName();

        firstInfoRow.gameObjectCached.SetActive(false);
        // Rows step down by the template's height plus spacing, with the goals row at 0.
        float rowHeight = firstInfoRow.rectTransform.rect.height + spacing;
        Vector2 rowPosition = Vector2.zero;

        AddRow("Statistics.goals", homeTeamStats.Goals.ToString(), awayTeamStats.Goals.ToString(), rowHeight, ref rowPosition);

        // The penalty goals row appears only if either team scored a penalty; when it is absent,
        // every later row sits one step higher.
        if (homeTeamStats.PenaltyGoals > 0 || awayTeamStats.PenaltyGoals > 0)
        {
            AddRow("Statistics.penaltygoals", homeTeamStats.PenaltyGoals.ToString(), awayTeamStats.PenaltyGoals.ToString(), rowHeight, ref rowPosition);
        }

        AddRow("Statistics.possession", homeTeamStats.Possession.ToString() + "%", awayTeamStats.Possession.ToString() + "%", rowHeight, ref rowPosition);
        AddRow("Statistics.attempts", homeTeamStats.Attempts.ToString(), awayTeamStats.Attempts.ToString(), rowHeight, ref rowPosition);
        AddRow("Statistics.ontarget", homeTeamStats.OnTarget.ToString(), awayTeamStats.OnTarget.ToString(), rowHeight, ref rowPosition);
        AddRow("Statistics.fouls", homeTeamStats.FoulsConceded.ToString(), awayTeamStats.FoulsConceded.ToString(), rowHeight, ref rowPosition);
        AddRow("Statistics.bookings", homeTeamStats.Bookings.ToString(), awayTeamStats.Bookings.ToString(), rowHeight, ref rowPosition);
        AddRow("Statistics.redcards", homeTeamStats.SendingsOff.ToString(), awayTeamStats.SendingsOff.ToString(), rowHeight, ref rowPosition);
    }

    private void AddRow(string header, string homeValue, string awayValue, float height, ref Vector2 position)
    {
        UIOutroInfoRow row = Instantiate(firstInfoRow);
        row.rectTransform.SetParent(parent);
        row.transform.localScale = Vector3.one;
        row.gameObjectCached.SetActive(true);
        // The header argument is a localization key resolved here, while the values are shown as
        // given.
        row.Setup(LanguageManager.Instance.GetTextValue(header), homeValue, awayValue);
        row.rectTransform.anchoredPosition = position;
        row.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parent.rect.width);
        // Advancing the caller's position through ref is what stacks consecutive rows.
        position.y -= height;
    }

    public override void Close(bool instant, float delay)
    {
        // Both Close overloads end here, since the parameterless Close calls this override.
        // Instant and delay are ignored and no fade runs.
        GameSession.EndGame(false);
    }
}
