/*
 * Score board panel with a header chosen by the current game period, the score (plus penalties
 * when any were scored) and each team's goal scorers in a scroll list. A list taller than its
 * scroll rect's first child scrolls down and back up in a loop once the idle time has passed. It
 * pauses one second at each end.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UIScoreBoard : UIIngameMenuBase
{
    /// <summary>
    /// Maps a game period to the localization key used as the header; Setup uses the first mapping
    /// whose key equals the current period.
    /// </summary>
    [System.Serializable]
    public class PeriodKeyMapping : DataMapping<EGamePeriod, string>
    {

    }

    public List<PeriodKeyMapping> periodKeyMapping;
    public Text labelHeader;
    public Text labelHomeTeamName;
    public Text labelAwayTeamName;
    public Text labelScore;
    public ScrollRect scrollRectHome;
    public ScrollRect scrollRectAway;
    public RectTransform parentHome;
    public RectTransform parentAway;
    public UIIngamePlayerRow playerRowHome;
    public UIIngamePlayerRow playerRowAway;
    public float spacing;

    public float autoScrollIdle = 3f;
    /// <summary>
    /// Seconds for one full scroll between top and bottom.
    /// </summary>
    public float scrollTime = 1f;

    /// <summary>
    /// Set while a list is moving and cleared during the one-second pause at each end.
    /// </summary>
    private bool needToScrollHome = false;
    private bool needToScrollAway = false;

    /// <summary>
    /// Interpolation progress from 0 to 1 for the current scroll.
    /// </summary>
    private float scrollHomeDelta = 0f;
    private float scrollAwayDelta = 0f;

    /// <summary>
    /// Normalized ScrollRect target: 0 is the bottom, 1 the top.
    /// </summary>
    private float scrollHomeTarget;
    private float scrollAwayTarget;

    protected override void Setup()
    {
        playerRowHome.gameObjectCached.SetActive(false);
        playerRowAway.gameObjectCached.SetActive(false);

        TeamManager teamManager = TeamManager.Instance;

        Team homeTeam = teamManager.HomeTeam;
        Team awayTeam = teamManager.AwayTeam;

        GameStatistics homeTeamStats = GameSession.Stats.GetTeamStats(homeTeam);
        GameStatistics awayTeamStats = GameSession.Stats.GetTeamStats(awayTeam);

        labelHeader.text = LanguageManager.Instance.GetTextValue(periodKeyMapping.Find(m => m.key == GameSession.Period).data);
        labelHomeTeamName.text = homeTeam.Info.GetTranslatedName();
        labelAwayTeamName.text = awayTeam.Info.GetTranslatedName();

        if (homeTeamStats.PenaltyGoals > 0 || awayTeamStats.PenaltyGoals > 0)
        {
            // Penalties add a second line, such as "1-1 (AET)" over "4-3 (P)", with best-fit text
            // between sizes 20 and 40.
            labelScore.text = homeTeamStats.Goals + "-" + awayTeamStats.Goals + " (AET)\n" + homeTeamStats.PenaltyGoals + "-" + awayTeamStats.PenaltyGoals + " (P)";
            labelScore.resizeTextForBestFit = true;
            labelScore.resizeTextMinSize = 20;
            labelScore.resizeTextMaxSize = 40;

            labelScore.alignment = TextAnchor.UpperCenter;
        }
        else
        {
            labelScore.text = homeTeamStats.Goals + "-" + awayTeamStats.Goals;
        }

        SetupScorers(homeTeamStats, playerRowHome, parentHome);
        SetupScorers(awayTeamStats, playerRowAway, parentAway);

        //do we need to scroll?

        needToScrollHome = scrollRectHome.content.rect.height > scrollRectHome.transform.GetChild(0).GetComponent<RectTransform>().rect.height;
        needToScrollAway = scrollRectAway.content.rect.height > scrollRectAway.transform.GetChild(0).GetComponent<RectTransform>().rect.height;


        // Both lists start at the top and head for the bottom first.
        scrollHomeTarget = 0f;
        scrollAwayTarget = 0f;

        scrollRectHome.verticalNormalizedPosition = scrollRectAway.verticalNormalizedPosition = 1f;

    }

    private void SetupScorers(GameStatistics stats, UIIngamePlayerRow playerRow, RectTransform parent)
    {
        Vector2 rowPosition = Vector2.zero;
        float rowHeight = playerRow.rectTransform.rect.height + spacing;

        foreach (var scorer in stats.GoalShooters)
        {
            UIIngamePlayerRow currentRow = Instantiate(playerRow);
            currentRow.rectTransform.SetParent(parent);
            currentRow.transform.localScale = Vector3.one;
            currentRow.gameObjectCached.SetActive(true);

            currentRow.SetupWithGoalInfo(scorer.m_player.Info, scorer.m_player.Team.Info, scorer.m_goalTime.ToString());
            currentRow.rectTransform.anchoredPosition = rowPosition;
            currentRow.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parent.rect.width);

            rowPosition.y -= rowHeight;
        }

        // The parent is sized to the rows plus the gaps between them, so three 40 high rows with
        // spacing 10 give 150 minus 10, which is 140.
        parent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Abs(rowPosition.y) - spacing);

    }

    private void Update()
    {
        // Nothing scrolls until this idle time has run out.
        autoScrollIdle -= Time.deltaTime;
        if (autoScrollIdle > 0f)
        {
            return;
        }

        if (needToScrollHome)
        {
            // Progress grows by deltaTime divided by scrollTime, so with scrollTime 1 at 60 frames
            // per second it reaches 1 after about 60 frames.
            scrollHomeDelta += (1 / scrollTime) * Time.deltaTime;

            // The start is the end opposite the target, so a target of 0 scrolls from top 1 to
            // bottom 0. On arrival scrolling stops; after one second the target flips and
            // scrolling resumes.
            Scroll(scrollRectHome, (scrollHomeTarget > 0f) ? 0f : 1f, scrollHomeTarget, scrollHomeDelta, () =>
            {
                scrollHomeDelta = 0f;
                needToScrollHome = false;

                StartCoroutine(DelayRoutine(1f, () =>
                {
                    if (scrollHomeTarget > 0f)
                    {
                        scrollHomeTarget = 0f;
                    }
                    else
                    {
                        scrollHomeTarget = 1f;
                    }

                    needToScrollHome = true;
                }));
            });
        }

        if (needToScrollAway)
        {
            scrollAwayDelta += (1 / scrollTime) * Time.deltaTime;

            Scroll(scrollRectAway, (scrollAwayTarget > 0f) ? 0f : 1f, scrollAwayTarget, scrollAwayDelta, () =>
            {
                scrollAwayDelta = 0f;
                needToScrollAway = false;

                StartCoroutine(DelayRoutine(1f, () =>
                {
                    if (scrollAwayTarget > 0f)
                    {
                        scrollAwayTarget = 0f;
                    }
                    else
                    {
                        scrollAwayTarget = 1f;
                    }

                    needToScrollAway = true;
                }));
            });
        }
    }

    private void Scroll(ScrollRect scrollRect, float from, float to, float delta, System.Action onReachedTarget)
    {
        // Mathf.Lerp clamps delta to 1, and once delta reaches 1 the position is set exactly to
        // the target before the callback runs.
        scrollRect.verticalNormalizedPosition = Mathf.Lerp(from, to, delta);

        if (delta >= 1f)
        {
            scrollRect.verticalNormalizedPosition = to;
            onReachedTarget();
        }
    }

    private IEnumerator DelayRoutine(float delay, System.Action onDone)
    {
        // WaitForSeconds follows the time scale, unlike the base class fades.
        yield return new WaitForSeconds(delay);
        onDone();
    }
}
