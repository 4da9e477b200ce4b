using UnityEngine;

// Class to store info that should be shared between scenes, as the game does not have one Career scene.
public class CareerGlobals
{
    public enum ECupType
    {
        France2016 = 0,
        Russia2018
    }

    public static ECupType SelectedCupType = ECupType.France2016;

    public static int GetSelectedCupFirstCompetitionId()
    {
        return GetCupFirstCompetitionId(SelectedCupType);
    }

    public static int GetCupFirstCompetitionId(ECupType cupType)
    {
        // Competition ids run in a fixed block per cup: 1 to 5 for one cup and 6 to 10 for the
        // other, as the last-id method shows.
        return cupType == ECupType.France2016 ? 1 : 6;
    }

    public static int GetSelectedCupLastCompetitionId()
    {
        return SelectedCupType == ECupType.France2016 ? 5 : 10;
    }
}
