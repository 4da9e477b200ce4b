/*
 * Draws debug shapes given in pitch coordinates by converting each end point with
 * MathHelper.ConvertWorldPosToScreen and passing the pair to Debug.DrawLine; the rectangle and
 * circle helpers are built only from the two line methods.
 */
using UnityEngine;

/// <summary>
/// Debug drawing in world (pitch) coordinates, shown in the editor's scene view.
/// </summary>
public static class DebugUtility
{
    public static void DrawScreenLine(Vector2 from, Vector2 to, Color color)
    {
        Debug.DrawLine(MathHelper.ConvertWorldPosToScreen(from), MathHelper.ConvertWorldPosToScreen(to), color);
    }

    public static void DrawScreenLineTimed(Vector2 from, Vector2 to, Color color, float duration)
    {
        Debug.DrawLine(MathHelper.ConvertWorldPosToScreen(from), MathHelper.ConvertWorldPosToScreen(to), color, duration);
    }

    public static void DrawRect(Rect rect, Color color)
    {
        // A duration of zero makes Debug.DrawLine show the lines for a single frame.
        DrawRectTimed(rect, color, 0.0f);
    }

    public static void DrawRectTimed(Rect rect, Color color, float duration)
    {
        // The corners go round the rectangle in order, so the four edges close its outline.
        Vector2 a = new Vector2(rect.xMin, rect.yMin);
        Vector2 b = new Vector2(rect.xMax, rect.yMin);
        Vector2 c = new Vector2(rect.xMax, rect.yMax);
        Vector2 d = new Vector2(rect.xMin, rect.yMax);

        DrawScreenLineTimed(a, b, color, duration);
        DrawScreenLineTimed(b, c, color, duration);
        DrawScreenLineTimed(c, d, color, duration);
        DrawScreenLineTimed(d, a, color, duration);
    }

    /// <summary>
    /// A circle drawn as 16 line segments.
    /// </summary>
    public static void DrawCrudeCircle(Vector2 center, float radius, Color color)
    {
        const int segments = 16;
        Vector2 previous = center + new Vector2(radius, 0.0f);

        for (int i = 1; i <= segments; i++)
        {
            // Segment i ends at angle i·2π/16, so i = 4 gives π/2 (the top point), and i = 16
            // reaches 2π, back at the start point.
            float angle = i * Mathf.PI * 2.0f / segments;
            Vector2 next = center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
            DrawScreenLine(previous, next, color);
            previous = next;
        }
    }
}
