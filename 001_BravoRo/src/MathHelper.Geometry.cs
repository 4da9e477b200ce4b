using UnityEngine;

/// <summary>
/// Line and rect geometry of MathHelper (other part in MathHelper.cs).
/// </summary>
public static partial class MathHelper
{
    /// <summary>
    /// Gets the intersection point of the segments a1-a2 and b1-b2.
    /// </summary>
    /// <returns>True if the segments intersect; the point is returned in intersection.</returns>
    public static bool LineIntersectionPoint(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 intersection)
    {
        intersection = Vector2.zero;

        Vector2 r = a2 - a1;
        Vector2 s = b2 - b1;
        float denominator = r.x * s.y - r.y * s.x;

        // Parallel (or degenerate) segments have no single intersection point.
        if (Mathf.Approximately(denominator, 0f))
        {
            return false;
        }

        Vector2 ab = b1 - a1;
        float t = (ab.x * s.y - ab.y * s.x) / denominator;
        float u = (ab.x * r.y - ab.y * r.x) / denominator;

        if (t < 0f || t > 1f || u < 0f || u > 1f)
        {
            return false;
        }

        intersection = a1 + t * r;
        return true;
    }

    /// <summary>
    /// Gets the side of the rect that faces the given outside point (the side crossed by the line from the rect center to the point).
    /// </summary>
    public static void GetClosestRectSide(Rect bounds, Vector2 outsidePoint, out Vector2 min, out Vector2 max)
    {
        Vector2 offset = outsidePoint - bounds.center;

        // The offset is compared relative to the rect's half sizes, so the side whose extent is
        // passed first by the line from the center is chosen.
        float relativeX = bounds.width > 0f ? Mathf.Abs(offset.x) / (bounds.width * 0.5f) : float.MaxValue;
        float relativeY = bounds.height > 0f ? Mathf.Abs(offset.y) / (bounds.height * 0.5f) : float.MaxValue;

        if (relativeX >= relativeY)
        {
            float x = offset.x >= 0f ? bounds.xMax : bounds.xMin;
            min = new Vector2(x, bounds.yMin);
            max = new Vector2(x, bounds.yMax);
        }
        else
        {
            float y = offset.y >= 0f ? bounds.yMax : bounds.yMin;
            min = new Vector2(bounds.xMin, y);
            max = new Vector2(bounds.xMax, y);
        }
    }
}
