/*
 * Fills the goal banner with the scorer's name, a season record line and an optional assist line.
 * It then pulses the header and, in a penalty shootout, closes the banner when that pulse
 * completes.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UIGoalScore : UIIngameMenuBase
{
    public Text labelHeader;
    public Text labelPlayerName;
    public Text labelInfo;
#pragma warning disable 108,114
    /// <summary>
    /// Warnings 108 and 114 concern a member hiding an inherited one and are silenced only around
    /// this field.
    /// </summary>
    private GoTween tween;
#pragma warning restore 108,114


    /// <summary>
    /// Removing the tween here stops the header pulse once the banner is disabled.
    /// </summary>
    private void OnDisable()
    {
        if (tween != null)
        {
            Go.removeTween(tween);
            tween = null;
        }
    }

    public void Setup(Player player, Player assistPlayer)
    {
        labelPlayerName.text = player.Info.GetFullName(true).ToUpper();

        string box1 = string.Empty;
        PlayerRecordData record = player.DynamicInfo.Records;
        if (record != null)
        {
            try
            {
                // A scorer with at most one goal gets the first-of-season text; otherwise 5 goals
                // in 3 matches fills the template with 5, 3 and "S".
                if (record.goalsScored <= 1)
                {
                    box1 = LanguageManager.Instance.GetTextValue("Ingame.Goal.FirstOfSeason");
                }
                else
                {
                    box1 = string.Format(LanguageManager.Instance.GetTextValue("Ingame.Goal.InfoFormat"),
                        record.goalsScored, record.matchesPlayed, (record.matchesPlayed > 1) ? "S" : string.Empty);
                }
            }
            catch (System.Exception e)
            {
                // If the localized template's placeholders don't fit the arguments, string.Format
                // throws, and the raw template is shown with a prefix instead.
                Debug.LogException(e);
                box1 = "INVALID FORMAT: " + LanguageManager.Instance.GetTextValue("Ingame.Goal.InfoFormat");
            }
        }

        string box2 = string.Empty;
        try
        {
            if (assistPlayer != null && assistPlayer != player)
            {
                box2 = string.Format(LanguageManager.Instance.GetTextValue("Ingame.Goal.InfoAssistFormat"), assistPlayer.Info.GetFullName(true).ToUpper());
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            box2 = "INVALID FORMAT: " + LanguageManager.Instance.GetTextValue("Ingame.Goal.InfoAssistFormat");
        }

        // The newline is inserted only when both parts have text.
        labelInfo.text = string.Format("{0}{1}{2}", box1, (box1.Length > 0 && box2.Length > 0) ? "\n" : string.Empty, box2);
        labelHeader.transform.localScale = Vector3.one;
        // The scale is reset first so each goal starts at 1. In a shootout the ping-pong runs 8
        // half-second iterations before onComplete closes the banner; otherwise it gets -1
        // iterations.
        tween = Go.to(labelHeader.transform, 0.5f, new GoTweenConfig().scale(1.2f).setEaseType(GoEaseType.SineInOut).setIterations(GameSession.IsInPenaltyShootout ? 8 : -1, GoLoopType.PingPong).onComplete((t) =>
        {
            Close();
        }));
    }

    public void Clear()
    {
        labelPlayerName.text = string.Empty;
        labelInfo.text = string.Empty;
    }
}
