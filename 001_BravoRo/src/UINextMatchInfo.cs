/*
 * Reuses the team info panel, retitling it as the next match in the active competition. The team's
 * name goes into the nickname label, so an active competition is required.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UINextMatchInfo : UITeamInfo
{
    public override void Setup(FullTeamData teamData)
    {
        base.Setup(teamData);

        this.textTeamName.text = string.Format("{0} - {1}", LanguageManager.Instance.GetTextValue("Menu.Career.next"), CareerManager.ActiveCompetition.ShortName);
        this.textTeamNickName.text = teamData.name;
    }
}
