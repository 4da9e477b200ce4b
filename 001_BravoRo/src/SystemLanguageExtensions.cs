using UnityEngine;

/// <summary>
/// The team abbreviation of the country whose language the device uses, so a new career can offer
/// the player's own nation first. Null for languages without such a team.
/// </summary>
public static class SystemLanguageExtensions
{
    public static string ToCountryAbbrevation(this SystemLanguage language)
    {
        switch (language)
        {
            case SystemLanguage.Czech: return "CZE";
            case SystemLanguage.Danish: return "DEN";
            case SystemLanguage.Dutch: return "NED";
            case SystemLanguage.English: return "ENG";
            case SystemLanguage.Finnish: return "FIN";
            case SystemLanguage.French: return "FRA";
            case SystemLanguage.German: return "GER";
            case SystemLanguage.Greek: return "GRE";
            case SystemLanguage.Hungarian: return "HUN";
            case SystemLanguage.Icelandic: return "ISL";
            case SystemLanguage.Italian: return "ITA";
            case SystemLanguage.Norwegian: return "NOR";
            case SystemLanguage.Polish: return "POL";
            case SystemLanguage.Portuguese: return "POR";
            case SystemLanguage.Romanian: return "ROU";
            case SystemLanguage.Russian: return "RUS";
            case SystemLanguage.Slovak: return "SVK";
            case SystemLanguage.Spanish: return "ESP";
            case SystemLanguage.Swedish: return "SWE";
            case SystemLanguage.Turkish: return "TUR";
            case SystemLanguage.Ukrainian: return "UKR";
            default: return null;
        }
    }
}
