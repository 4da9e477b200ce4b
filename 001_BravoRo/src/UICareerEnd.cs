/*
 * Shows the end-of-career panel only when CareerManager reports no current round. The message key
 * is picked from whether the database says the selected cup's first competition was won or lost.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class UICareerEnd : MonoBehaviour
{
    public Text labelInfo;

    public void Setup()
    {
        if (CareerManager.GetCurrentRound() != null)
        {
            this.gameObject.SetActive(false);
            return;
        }

        this.gameObject.SetActive(true);

        CompetitionData competitionData;
        bool hasWon = DatabaseManager.Instance.GetCompetitionEndResult(CareerGlobals.GetSelectedCupFirstCompetitionId(), out competitionData);

        string textKey = "Menu.Career.End." + (hasWon ? "Won" : "Lost");
        // If formatting throws, for example when competitionData is null, the catch shows the
        // plain localized text instead.
        try
        {
            labelInfo.text = string.Format(LanguageManager.Instance.GetTextValue(textKey), competitionData.shortName);
        }
        catch
        {
            labelInfo.text = LanguageManager.Instance.GetTextValue(textKey);
        }
    }
}
