/*
 * Pre-match panel that shows both team names and a header, which is the career round or "HOME VS
 * AWAY" outside a career. It stacks each team's field players as rows and closes on a key press
 * once no fade is running.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UIIntroMenu : UIIngameMenuBase
{
    public Text labelHeader;
    public Text labelHomeTeamName;
    public Text labelAwayTeamName;
    public Text labelAttendance;
    public UIIngamePlayerRow playerRowHomeTeam;
    public UIIngamePlayerRow playerRowAwayTeam;
    public float spacing;
    public RectTransform homeTeamPlayerParent;
    public RectTransform awayTeamPlayerParent;
    public ArenaBuilder arenaBuilder;

    protected override void Setup()
    {
        // The row templates stay hidden; only their clones are shown.
        playerRowHomeTeam.gameObjectCached.SetActive(false);
        playerRowAwayTeam.gameObjectCached.SetActive(false);

        TeamManager teamManager = TeamManager.Instance;

        Team homeTeam = teamManager.HomeTeam;
        Team awayTeam = teamManager.AwayTeam;

        string homeTeamName = homeTeam.Info.GetTranslatedName().ToUpper();
        string awayTeamName = awayTeam.Info.GetTranslatedName().ToUpper();

        labelHomeTeamName.text = homeTeamName;
        labelAwayTeamName.text = awayTeamName;
        labelAttendance.text = string.Empty;

        if (CareerManager.InCareer)
        {
            labelHeader.text = CareerManager.GetCurrentCompetition().GetRoundString(CareerManager.GetCurrentRound().weekNum, true).ToUpper();
        }
        else
        {
            labelHeader.text = string.Format("{0} VS {1}", homeTeamName, awayTeamName);
        }

        SetupPlayers(homeTeam, playerRowHomeTeam, homeTeamPlayerParent);
        SetupPlayers(awayTeam, playerRowAwayTeam, awayTeamPlayerParent);
    }

    private void SetupPlayers(Team team, UIIngamePlayerRow playerRow, RectTransform parent)
    {
        UIIngamePlayerRow currentRow = null;
        Vector2 rowPosition = Vector2.zero;
        // Each clone sits one template height plus spacing below the previous one, so a 30 high
        // row with spacing 5 gives y offsets 0, -35 and -70.
        float rowHeight = playerRow.rectTransform.rect.height + spacing;

        foreach (var player in team.AllFieldPlayers)
        {
            if (currentRow == null)
            {
                currentRow = Instantiate(playerRow);
                currentRow.rectTransform.SetParent(parent);
                currentRow.transform.localScale = Vector3.one;
                currentRow.gameObjectCached.SetActive(true);
            }

            currentRow.Setup(player.Info, team.Info);
            currentRow.rectTransform.anchoredPosition = rowPosition;
            currentRow.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parent.rect.width);

            rowPosition.y -= rowHeight;
            // Clearing the row makes the next player get its own clone.
            currentRow = null;
        }
    }

    private void Update()
    {
        // Key presses are ignored while a fade runs, so input during the fade-in does not close
        // the panel.
        if (isFading == false && Input.anyKeyDown)
            Close();
    }
}
