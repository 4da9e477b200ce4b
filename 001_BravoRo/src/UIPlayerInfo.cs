using UnityEngine.UI;

/// <summary>
/// Info panel of the selected player on the squad and substitution screens: name, team, position
/// and the main skills.
/// </summary>
public class UIPlayerInfo : MonoBehaviourCached
{
    public Text labelName;
    public Text labelTeam;
    public Text labelPosition;
    public Text labelSpeed;
    public Text labelPassing;
    public Text labelShooting;
    public Text labelTackling;

    public void Setup(PlayerData playerData, FullTeamData teamData)
    {
        labelName.text = playerData.GetFullName(false);
        labelTeam.text = teamData.GetTranslatedName();
        labelPosition.text = playerData.DynamicInfo.CurrentPosition.ToString();
        labelSpeed.text = playerData.speed.ToString();
        labelPassing.text = playerData.passing.ToString();
        labelShooting.text = playerData.shooting.ToString();
        labelTackling.text = playerData.tackling.ToString();
    }
}
