using UnityEngine;

/// <summary>
/// Class that saves the old, most recently used game direction values.
/// </summary>
public class OldDirectionData
{
    public float lastGameDirection = 0f;
    public float lastDirectionSign = 0f;
    /// <summary>
    /// MaxValue serves as a "no previous angle" marker.
    /// </summary>
    public float lastDirectionAngle = float.MaxValue;
}

/// <summary>
/// Helper class for different math functions and data.
/// </summary>
public static partial class MathHelper
{
    // Contains all allowed angle directions for the ball/player, in radians
    private static float s_directionStep = Mathf.PI * 0.25f;
    /// <summary>
    /// The five allowed angles are 0, π/4, π/2, 3π/4 and π. They cover only the upper half-plane,
    /// and callers mirror them by sign to get all eight directions.
    /// </summary>
    private static float[] s_gameDirections = new float[] { 0f, s_directionStep, 2f * s_directionStep, 3f * s_directionStep, 4f * s_directionStep };

    // Contains the X number of allowed angle directions imposed by certain gestures, relative to the starting pressed direction (such as the east direction), in radians
    // The step-y-ness is caused by the constant s_directionStep values
    private static float[] s_compassDirections = new float[] { 0f, 2f * s_directionStep, 4f * s_directionStep };

    /// <summary>
    /// Gets the angle between two neighbouring allowed directions, in radians.
    /// </summary>
    public static float DirectionStep => s_directionStep;

    /// <summary>
    /// Calculates a new game direction based on the given one, normalizing the vector within the 2D plane (see DetermineGameDirection()) and making sure its step-y intervals are followed.
    /// </summary>
    /// <param name="inputDirection">Input direction to make step-y.</param>
    /// <param name="oldDirectionData">The old direction data that was most recently used. Can be null.</param>
    /// <returns>New game direction.</returns>
    public static Vector2 DetermineGameDirection(Vector2 inputDirection, OldDirectionData oldDirectionData = null)
    {
        // The result is a unit vector even if the input was not.
        float angle = DetermineGameDirectionAngle(inputDirection, oldDirectionData);

        // Convert the players angle back to a vector to use in the 2D plane
        return AngleToVector(angle);
    }

    /// <summary>
    /// Calculates a new game direction angle based on the given direction, making it match the range of allowed movement directions (see DetermineGameDirection()).
    /// </summary>
    /// <param name="inputDirection">Input direction to make step-y.</param>
    /// /// <param name="oldDirectionData">The old direction data that was most recently used. Can be null.</param>
    /// <returns>New game direction angle.</returns>
    public static float DetermineGameDirectionAngle(Vector2 inputDirection, OldDirectionData oldDirectionData = null)
    {
        float nearestDirection = float.MaxValue;
        float angle = 0f;

        // The player's current angle, based on the direction vector
        float inputAngle = Mathf.Atan2(inputDirection.y, inputDirection.x);
        // Mathf.Sign returns 1 for 0, so a straight-right input keeps a positive sign. An input of
        // exactly -π (Atan2 of y = -0) snaps to -π, which is the same direction as π.
        float angleSign = Mathf.Sign(inputAngle);

        // Get the absolute value of the angle, since we - and the directions - only work with positive angles
        inputAngle = Mathf.Abs(inputAngle);

        // Go through the available directions, and find the one closest to the current player angle
        for (int i = 0; i < s_gameDirections.Length; ++i)
        {
            float dir = s_gameDirections[i];

            // On a tie, the strict less-than keeps the earlier, smaller direction. For example,
            // π/8 is exactly between 0 and π/4 and snaps to 0.
            float diff = Mathf.Abs(dir - inputAngle);

            if (diff < nearestDirection)
            {
                nearestDirection = diff;
                angle = dir;
            }
        }

        // Because we removed any - signs earlier, re-apply any we removed to the resulting angle
        return angle * angleSign;
    }

    /// <summary>
    /// Calculates a new direction based on the given one, normalizing the vector within the 2D plane (see DetermineCompassDirectionAngle()).
    /// </summary>
    /// <param name="inputDirection">Input direction to make step-y.</param>
    /// <returns>Step-y direction, snapped exactly to the compass angles.</returns>
    public static Vector2 DetermineCompassDirection(Vector2 inputDirection)
    {
        float angle = DetermineCompassDirectionAngle(inputDirection);

        // Convert the angle back to a vector to use in the 2D plane
        return AngleToVector(angle);
    }

    /// <summary>
    /// Calculates a new angle based on the given one, making it match the range of allowed compass angles (see DetermineCompassDirection()).
    /// </summary>
    /// <param name="inputDirection">Input direction to check the angle for (angle matching happens, so a new angle comes out of it).</param>
    /// <returns>Correct compass angle within the defined compass angles (see s_compassDirections).</returns>
    public static float DetermineCompassDirectionAngle(Vector2 inputDirection)
    {
        float inputAngle = Mathf.Atan2(inputDirection.y, inputDirection.x);
        // Mathf.Sign gives 1 for 0, and multiplying the angle by its own sign makes it
        // non-negative for the comparison below.
        float angleMult = Mathf.Sign(inputAngle);

        for (int i = 0; i < s_compassDirections.Length; ++i)
        {
            // The margin equals one direction step, π/4, so neighbouring windows touch at their
            // edges and the first match wins. For example, π/4 snaps to 0, not π/2. Because the
            // three windows cover 0 to π completely, every input gets snapped.
            if (Mathf.Abs((angleMult * inputAngle) - s_compassDirections[i]) <= s_directionStep) // Add some error margin, since otherwise the angle needs to be exactly matched
            {
                inputAngle = angleMult * s_compassDirections[i];
                break;
            }
        }

        return inputAngle;
    }

    /// <summary>
    /// Instead of a direction angle (in radians), returns a string representation of the direction (optimal after calling DetermineGameDirection at least once).
    /// Useful for debugging the direction of a channel position.
    /// </summary>
    /// <param name="gameDirection">Game direction (or channel direction vector).</param>
    /// <returns>Game direction as a String (logging purposes).</returns>
    public static string GameDirectionToDirectionString(Vector3 gameDirection)
    {
        float angle = Mathf.Atan2(gameDirection.y, gameDirection.x);

        // Labels index 0 as "S" and π/2 as "E". These follow the game's own naming of axes, not
        // Atan2's usual east-at-0 convention, so keep the mapping in sync with how directions are
        // drawn.
        if (Mathf.Approximately(angle, s_gameDirections[0]))
        {
            return "S";
        }
        else if (Mathf.Approximately(angle, s_gameDirections[1]))
        {
            return "SE";
        }
        else if (Mathf.Approximately(angle, s_gameDirections[2]))
        {
            return "E";
        }
        else if (Mathf.Approximately(angle, s_gameDirections[3]))
        {
            return "NE";
        }
        else if (Mathf.Approximately(angle, s_gameDirections[4]) || Mathf.Approximately(angle, -s_gameDirections[4]))
        {
            return "N";
        }
        else if (Mathf.Approximately(angle, -s_gameDirections[3]))
        {
            return "NW";
        }
        else if (Mathf.Approximately(angle, -s_gameDirections[2]))
        {
            return "W";
        }
        else if (Mathf.Approximately(angle, -s_gameDirections[1]))
        {
            return "SW";
        }
        else
        {
            return "Not an 8-way direction";
        }
    }

    /// <summary>
    /// Converts an angle in radias to a vector.
    /// </summary>
    /// <param name="angle">Angle, in radians.</param>
    /// <returns>Vector matching the direction of the angle.</returns>
    public static Vector2 AngleToVector(float angle)
    {
        return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
    }

    /// <summary>
    /// Converts the given vector into a vector with only x and y values.
    /// </summary>
    /// <param name="vector">Vector to convert.</param>
    /// <returns>Vector3 stripped of its z-value.</returns>
    public static Vector2 ToVector2(Vector3 vector)
    {
        return new Vector2(vector.x, vector.y);
    }

    /// <summary>
    /// Converts the given vector into a vector with only x and y values. The given z-value will be filled with the z-value of the vector.
    /// </summary>
    /// <param name="vector">Vector to convert.</param>
    /// <param name="z">Z-Value will be returned as out.</param>
    /// <returns>Vector3 stripped of its z-value, but returned as an out parameter.</returns>
    public static Vector2 ToVector2(Vector3 vector, out float z)
    {
        z = vector.z;
        return ToVector2(vector);
    }

    /// <summary>
    /// Checks if the two given moving objects are colliding (is characters by if their circle areas are overlapping).
    /// </summary>
    /// <param name="object1">Object 1.</param>
    /// <param name="object2">Object 2.</param>
    /// <returns>True if they are at least touching, false if not.</returns>
    public static bool IsColliding(MovingObjectBase object1, MovingObjectBase object2, bool playerSliding = false)
    {
        // A sliding player still collides with objects flagged NotInteractable. That check runs
        // before the identity test, so passing the same object twice returns false either way.
        if (object1.NotInteractable || object2.NotInteractable)
        {
            if (!playerSliding)
            {
                return false;
            }
        }

        if (object1 == object2)
        {
            return false;
        }

        float distance = (object1.CollisionPoint - object2.CollisionPoint).magnitude;
        // Touching circles count as colliding, since the test is less than or equal. No square
        // root is avoided here, because magnitude is used.
        return distance <= object1.Radius + object2.Radius;
    }

    /// <summary>
    /// Checks if the two given moving objects are almost colliding (has an extra margin of reach).
    /// </summary>
    /// <param name="object1">Object 1.</param>
    /// <param name="object2">Object 2.</param>
    /// <param name="extraReach">Extra distance margin to add to the calculated radius of object 1 and 2 to make a 'ball' an 'object' can be in before the method says they'd be colliding.</param>
    public static bool IsAlmostColliding(MovingObjectBase object1, MovingObjectBase object2, float extraReach, bool playerSliding = false)
    {
        if (object1.NotInteractable || object2.NotInteractable)
        {
            if (!playerSliding)
            {
                return false;
            }
        }

        if (object1 == object2)
        {
            return false;
        }

        return (object1.CollisionPoint - object2.CollisionPoint).magnitude <= object1.Radius + object2.Radius + extraReach;
    }

    /// <summary>
    /// Checks if the given object's rect (in its position) is colliding with the other given object.
    /// </summary>
    /// <param name="objectWithRect">Object with the rect.</param>
    /// <param name="collidingObject">Other object to check a collision with the rect for.</param>
    /// <returns>True if they are colliding.</returns>
    public static bool IsCollidingWithBounceRect(MovingObjectBase objectWithRect, MovingObjectBase collidingObject)
    {
        // Objects without a bounce rect never collide here. Note that this variant ignores
        // playerSliding entirely.
        if (!objectWithRect.BounceRect.HasValue)
        {
            return false;
        }

        if (objectWithRect.NotInteractable || collidingObject.NotInteractable)
        {
            return false;
        }

        if (objectWithRect == collidingObject)
        {
            return false;
        }

        return objectWithRect.GetPositionedRect().Contains(collidingObject.CollisionPoint);
    }

    /// <summary>
    /// Gets the nearest point inside the given rect. Based on questions/answers from: https://gamedev.stackexchange.com/questions/44483/how-do-i-calculate-the-circle-aabb-collision-response
    /// </summary>
    /// <param name="bounds">The rect to cap the point to.</param>
    /// <param name="insidePoint">An inside point of the rect.</param>
    /// <param name="outsidePoint">The point that lies outside the rect.</param>
    /// <returns>The inside point of the rect that is nearest to the given outside point.</returns>
    public static Vector2 CapPointToBounds(Rect bounds, Vector2 insidePoint, Vector2 outsidePoint)
    {
        // A point already inside is returned unchanged, so callers can pass any point.
        if (bounds.Contains(outsidePoint))
        {
            return outsidePoint;
        }
        
        // Determine the array of rectangle sides we need to check for collision
        Vector2 min, max;
        GetClosestRectSide(bounds, outsidePoint, out min, out max);
        
        // Check if the resolution vector would intersect any of the four sides of the rectangle
        Vector2 intersectionPoint = Vector2.zero;
        // If no side intersects, the outside point comes back as-is, so the result is not
        // guaranteed to be inside the bounds.
        if (LineIntersectionPoint(insidePoint, outsidePoint, min, max, out intersectionPoint))
        {
            // No multiple intersection points or anything have to be checked because only one rect side fits the 'outsidePoint' and that one intersects with the 'insidePoint', meaning we already have one point that the line crosses
            return intersectionPoint;
        }
        
        return outsidePoint;
    }

    /// <summary>
    /// Gets a point outside the given rect. Point is determined by looking at the offset from the center of the rect to the given point and which rect side is closest to that point.
    /// </summary>
    /// <param name="point">Point to check if it's inside the given rect (if it is, this method is useless!).</param>
    /// <param name="forbiddenArea">The rect that the point should not be in.</param>
    /// <returns>Point outside the given rect, as close to the rect side as possible.</returns>
    public static Vector2 GetPointOutsideRect(Vector2 point, Rect forbiddenArea)
    {
        // A rect side that touches the pitch edge is never chosen as an exit, so points are not
        // pushed off the pitch.
        Rect outerBounds = GameGlobals.Pitch.Bounds;

        if (!forbiddenArea.Contains(point))
        {
            return point; // Point is outside the area, do nothing
        }

        float xOffset = float.MaxValue;
        float yOffset = float.MaxValue;

        // Push toward the nearer half's edge. If that edge is blocked by the pitch boundary, fall
        // back to the opposite edge, and only when that edge is itself inside the pitch.
        if (point.x > forbiddenArea.center.x && forbiddenArea.xMax < outerBounds.xMax)
        {
            xOffset = forbiddenArea.xMax - point.x;
        }
        else if (forbiddenArea.xMin > outerBounds.xMin)
        {
            xOffset = forbiddenArea.xMin - point.x;
        }

        if (point.y > forbiddenArea.center.y && forbiddenArea.yMax < outerBounds.yMax)
        {
            yOffset = forbiddenArea.yMax - point.y;
        }
        else if (forbiddenArea.yMin > outerBounds.yMin)
        {
            yOffset = forbiddenArea.yMin - point.y;
        }
        else if (xOffset == float.MaxValue)
        {
            // Without this, the players ball carrying circle always overlaps the restart-free rects in the corners, because it's 'closer' to them than to the horizontal/vertical edges of the rect (this is problematic, because the restart-free rects are simply way too big for it)
            yOffset = 0;
        }

        // The smaller push wins. When both offsets are equal, the point moves diagonally. Offsets
        // left at MaxValue effectively disable that axis.
        if (Mathf.Abs(xOffset) < Mathf.Abs(yOffset))
        {
            point.x += xOffset;
        }
        else if (Mathf.Approximately(xOffset, yOffset))
        {
            point.x += xOffset;
            point.y += yOffset;
        }
        else
        {
            point.y += yOffset;
        }

        return point;
    }

    /// <summary>
    /// Checks if two rects are intersecting each other.
    /// </summary>
    /// <param name="rect1">Rect 1.</param>
    /// <param name="rect2">Rect 2.</param>
    /// <returns>True if they are intersecting each other's area, false if not.</returns>
    public static bool RectIntersection(Rect rect1, Rect rect2)
    {
        // This compares the rect centres, since a Rect's x and y are its minimum corner.
        return Mathf.Abs(rect1.center.x - rect2.center.x) < Mathf.Abs(rect1.width + rect2.width) * 0.5f &&
                 Mathf.Abs(rect1.center.y - rect2.center.y) < Mathf.Abs(rect1.height + rect2.height) * 0.5f;
    }

    /// <summary>
    /// Calculates the magnitude of the normal straight line from the given point (either left or right) to the line defined by the start and end points. Normal line length, basically.
    /// </summary>
    /// <param name="start">Start of the line to calculate the distance to.</param>
    /// <param name="end">End of the line to calculate the distance to.</param>
    /// <param name="point">Point to calculate the distance of, that will cross the line (either to the left or the right).</param>
    /// <returns>The length of the normal straight line perpendicular to the line, from the given point defined by start and end, to the line.</returns>
    public static float PointDistanceToLine(Vector2 start, Vector2 end, Vector2 point)
    {
        // Because the direction is normalized, the cross product's magnitude is the perpendicular
        // distance to the infinite line, not the segment. If start equals end, normalized is zero
        // and the result is 0.
        Vector2 normal = (end - start).normalized;
        // The Vector2 arguments widen to Vector3 with z = 0, so the cross product lies only along
        // z.
        return Vector3.Cross(normal, point - start).magnitude;
    }

    /// <summary>
    /// Converts an 'input point' to world coördinates. This method directly works on the input point (i.e. it takes the origin of the screen in account as well, and normalizes the point based on the width of the other axis/axes the object is also on).
    /// </summary>
    /// <param name="inputGesture">Input point to convert, i.e. the point inside the gesture that will immediately be used.</param>
    /// <returns>Point converted to world coördinates.</returns>
    public static Vector2 ConvertInputPosToWorld(Gesture inputGesture)
    {
        return ConvertScreenPosToWorld(inputGesture.GetTouchToWorldPoint(0f, false));
    }

    /// <summary>
    /// Converts an world position to part of the game screen position. (Adjust the coordinates to where the pitch should be..). Has no effect on the depth of the object.
    /// </summary>
    /// <param name="position">A position in world-space.</param>
    /// <returns>The position onto the game screen.</returns>
    public static Vector2 ConvertWorldPosToScreen(this Vector2 position)
    {
        // World to screen scales first, then subtracts the offset. The inverse in
        // ConvertScreenPosToWorld adds WorldOffset instead, so a round trip is exact only if
        // WorldOffset equals ScreenOffset divided by the factors.
        return (new Vector2(position.x * GameGlobals.ToScreenXFactor, position.y * GameGlobals.ToScreenYFactor)) - GameGlobals.ScreenOffset;
    }

    /// <summary>
    /// Converts an world position to part of the game screen position. (Adjust the coordinates to where the pitch should be..). Has no effect on the depth of the object.
    /// </summary>
    /// <param name="position">A position in world-space.</param>
    /// <returns>The position onto the game screen.</returns>
    public static Vector2 ConvertWorldPosToScreen(Vector3 position)
    {
        return (new Vector2(position.x * GameGlobals.ToScreenXFactor, position.y * GameGlobals.ToScreenYFactor)) - GameGlobals.ScreenOffset;
    }

    /// <summary>
    /// Converts a screen position to world space.
    /// </summary>
    /// <param name="position">A position in screen space.</param>
    /// <returns>The position in world space.</returns>
    public static Vector2 ConvertScreenPosToWorld(Vector2 position)
    {
        // Multiplying by the reciprocal inverts the scale. A factor of 0 would give infinity.
        return (new Vector2(position.x * (1f / GameGlobals.ToScreenXFactor), position.y * (1f / GameGlobals.ToScreenYFactor))) + GameGlobals.WorldOffset;
    }

    /// <summary>
    /// Converts a screen position to world space.
    /// </summary>
    /// <param name="position">A position in screen space.</param>
    /// <returns>The position in world space.</returns>
    public static Vector2 ConvertScreenPosToWorld(Vector3 position)
    {
        return ConvertScreenPosToWorld(new Vector2(position.x, position.y));
    }

    /// <summary>
    /// Converts a screen size to world space.
    /// </summary>
    /// <param name="size">A size in screen space.</param>
    /// <returns>The size in world space.</returns>
    public static Vector2 ConvertScreenSizeToWorld(Vector2 size)
    {
        // Sizes are scaled only, with no offset, because a size has no origin.
        return new Vector2(size.x * (1f / GameGlobals.ToScreenXFactor), size.y * (1f / GameGlobals.ToScreenYFactor));
    }

    /// <summary>
    /// Converts a screen size to world space.
    /// </summary>
    /// <param name="size">A size in screen space.</param>
    /// <returns>The size in world space.</returns>
    public static Vector2 ConvertScreenSizeToWorld(Vector3 size)
    {
        return ConvertScreenSizeToWorld(new Vector2(size.x, size.y));
    }

    /// <summary>
    /// Gets the signed angle of v2 to v1 in radians.
    /// </summary>
    /// <param name="v1">Vector 1.</param>
    /// <param name="v2">Vector 2.</param>
    /// <param name="n">Axis normal to project the calculation on.</param>
    /// <returns>Angle in radians.</returns>
    public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
    {
        // https://stackoverflow.com/questions/21483999/using-atan2-to-find-angle-between-two-vectors
        return Mathf.Atan2(Vector3.Dot(n, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2));
    }

    /// <summary>
    /// Rotates a vector by an angle in radians. (Counter-clockwise is the positive direction.)
    /// </summary>
    /// <param name="vector">Vector to rotate.</param>
    /// <param name="theta">Angle to rotate by.</param>
    /// <returns>Rotated vector.</returns>
    public static Vector2 RotateVector(Vector2 vector, float theta)
    {
        // See https://en.wikipedia.org/wiki/Rotation_matrix
        float cos = Mathf.Cos(theta);
        float sin = Mathf.Sin(theta);
        // This is the standard 2D rotation matrix. For example, (1,0) rotated by π/2 gives about
        // (0,1).
        float x = (vector.x * cos) - (vector.y * sin);
        float y = (vector.x * sin) + (vector.y * cos);
        return new Vector2(x, y);
    }

    /// <summary>
    /// Calculates the z-order for the given Y level of a sprite (in world units). This is used to determine if the player should be behind or in front of the ball.
    /// </summary>
    /// <param name="pos">Y coördinate of the sprite.</param>
    /// <returns>Sprite renderer order int. Is 2 for negative positions.</returns>
    public static int CalculateZOrder(float pos)
    {
        // Everything below y = 0 shares order 2, and any y of 0 or more starts at 5, so negative
        // positions always draw below on-pitch ones.
        if (pos < 0f)
        {
            return 2;
        }

        // Each half world unit adds one order step. For example, y = 1.3 gives floor(2.6) + 5 = 7.
        return Mathf.FloorToInt(pos * 2f) + 5;
    }

    /// <summary>
    /// Round the given value to the given number of digits.
    /// </summary>
    /// <param name="value">Value to round.</param>
    /// <param name="digits">Number of digits to round to.</param>
    /// <returns>Rounded value</returns>
    public static float Round(float value, int digits)
    {
        // Negative digits round to tens, hundreds and so on. For example, Round(1234, -2) gives
        // 1200. Float precision limits large digit counts.
        float step = Mathf.Pow(10f, digits);

        return Mathf.Round(value * step) / step;
    }
}
