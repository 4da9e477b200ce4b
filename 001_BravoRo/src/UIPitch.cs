using UnityEngine;

/// <summary>
/// The drawn pitch on the Pitch object: the pitch rectangle and the whole arena around it in
/// screen (scene) units, which the camera keeps its view within.
/// </summary>
public class UIPitch : MonoBehaviour
{
    private Rect? m_arenaBounds = null;

    public Rect PitchBounds
    {
        get
        {
            Rect bounds = GetComponent<Pitch>().Bounds;
            Vector2 a = MathHelper.ConvertWorldPosToScreen(new Vector2(bounds.xMin, bounds.yMin));
            Vector2 b = MathHelper.ConvertWorldPosToScreen(new Vector2(bounds.xMax, bounds.yMax));
            return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
        }
    }

    /// <summary>
    /// The arena set by SetArenaBounds, or the pitch itself while no arena is built.
    /// </summary>
    public Rect CompleteBounds
    {
        get { return m_arenaBounds.HasValue ? m_arenaBounds.Value : PitchBounds; }
    }

    public void SetArenaBounds(Bounds bounds)
    {
        m_arenaBounds = new Rect(bounds.center.x - bounds.size.x * 0.5f, bounds.center.y - bounds.size.y * 0.5f, bounds.size.x, bounds.size.y);
    }
}
