using UnityEngine;

/// <summary>
/// Holder class for formation indicator sprites.
/// </summary>
public class FormationIcons
{
    /// <summary>
    /// Enum for all possible icons the formation indicators can show.
    /// </summary>
    public enum EType
    {
        BestPlayer,
        Energy,
        Injury,
        RedCard,
        CoachBoost,
        IncidentBoost,
        Unhappy,
    }

    /// <summary>
    /// Gets the name of the sprite belonging to the given icon.
    /// </summary>
    /// <param name="icon">The icon to get the corresponding sprite name for.</param>
    /// <returns>The name of the sprite for the given icon.</returns>
    public static string GetSpriteName(EType icon)
    {
        // Every EType must be mapped here. A new icon value without a case throws at runtime
        // instead of showing a blank sprite.
        switch (icon)
        {
            case FormationIcons.EType.BestPlayer: return "formation_indicator_star";
            case FormationIcons.EType.Energy: return "formation_indicator_energy";
            case FormationIcons.EType.Injury: return "formation_indicator_medic";
            case FormationIcons.EType.RedCard: return "formation_indicator_card";
            case FormationIcons.EType.CoachBoost: return "formation_indicator_coach";
            case FormationIcons.EType.IncidentBoost: return "formation_indicator_incident";
            case FormationIcons.EType.Unhappy: return "formation_indicator_unhappy";

            // Reached only when an EType value has no case above, for example a new member or an
            // int cast to EType.
            default: throw new UnityException("Unsupported icon!");
        }
    }
}
