/*
 * One statistics row: a header text with the home and away values beside it, all set in one call.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOutroInfoRow : MonoBehaviourCached
{
    public Text labelHeader;
    public Text labelHomeTeamInfo;
    public Text labelAwayTeamInfo;

    public void Setup(string header, string homeTeamInfo, string awayTeamInfo)
    {
        labelHeader.text = header;
        labelHomeTeamInfo.text = homeTeamInfo;
        labelAwayTeamInfo.text = awayTeamInfo;
    }
}
