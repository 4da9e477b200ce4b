using UnityEngine;

/// <summary>
/// Holder class for formation gizmo colors.
/// </summary>
public class FormationColors : MonoBehaviour
{
    /// <summary>
    /// Set by Awake. The static GetColor reads this field directly, so it throws a
    /// NullReferenceException before any instance has awoken rather than the UnityException thrown
    /// by Instance.
    /// </summary>
    private static FormationColors instance = null; // singleton pattern

    public static FormationColors Instance
    {
        get
        {
            if (instance == null)
            {
                throw new UnityException("FormationColors: Missing instance!");
            }

            return instance;
        }
    }

    public Color m_ColorGK = Color.yellow;
    public Color m_ColorBack = Color.blue;
    public Color m_ColorMid = Color.green;
    public Color m_ColorWing = Color.blue;
    public Color m_ColorForward = Color.red;
    public Color m_ColorBenched = Color.white;

    /// <summary>
    /// Called when this object is instantiated. Sets up the singleton on itself.
    /// </summary>
    void Awake()
    {
        // A later instance overwrites an earlier one without warning. The last object to wake
        // decides the colours for every caller.
        instance = this;
    }

    /// <summary>
    /// Gets the color belonging to a formation position.
    /// </summary>
    /// <param name="position">The position in the formation to get the color for.</param>
    /// <returns>The color belonging to the given formation position. Will be magenta if the given position does not have a color belonging to it.</returns>
    public static Color GetColor(EFormationPosition position)
    {
        // Wing and back positions share blue by default, but they are separate fields so they can
        // be told apart in the inspector. SW, LWB and RWB count as wing here, not back.
        switch (position)
        {
            case EFormationPosition.GK:
                return instance.m_ColorGK;
            case EFormationPosition.LB:
            case EFormationPosition.LCB:
            case EFormationPosition.CB:
            case EFormationPosition.RCB:
            case EFormationPosition.RB:
                return instance.m_ColorBack;
            case EFormationPosition.LDM:
            case EFormationPosition.DM:
            case EFormationPosition.RDM:
            case EFormationPosition.LM:
            case EFormationPosition.LCM:
            case EFormationPosition.CM:
            case EFormationPosition.RCM:
            case EFormationPosition.RM:
            case EFormationPosition.LAM:
            case EFormationPosition.AM:
            case EFormationPosition.RAM:
                return instance.m_ColorMid;
            case EFormationPosition.SW:
            case EFormationPosition.LWB:
            case EFormationPosition.RWB:
            case EFormationPosition.LW:
            case EFormationPosition.RW:
                return instance.m_ColorWing;
            case EFormationPosition.LF:
            case EFormationPosition.LSS:
            case EFormationPosition.SS:
            case EFormationPosition.RSS:
            case EFormationPosition.RF:
            case EFormationPosition.LCF:
            case EFormationPosition.CF:
            case EFormationPosition.RCF:
                return instance.m_ColorForward;
            case EFormationPosition.Benched:
                return instance.m_ColorBenched;
            // Magenta plus a logged error makes an unmapped enum value visible in the scene
            // instead of failing the draw. A new EFormationPosition needs a case here.
            default:
                Debug.LogError("Unsupported formation position: " + position.ToString());
                return Color.magenta;
        }
    }
}
