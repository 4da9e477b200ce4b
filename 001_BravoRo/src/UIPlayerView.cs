using UnityEngine.UI;

/// <summary>
/// Small view of one player in a row or on a formation card: his shirt number and the position he
/// plays.
/// </summary>
public class UIPlayerView : MonoBehaviourCached
{
    public Text labelShirtNumber;
    public Text labelPosition;

    public void Setup(PlayerData playerData, FullTeamData teamData)
    {
        labelShirtNumber.text = playerData.shirtNumber.ToString();
        labelPosition.text = playerData.DynamicInfo.CurrentPosition.ToString();
    }
}
