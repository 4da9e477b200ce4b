using UnityEngine;

/// <summary>
/// Gives the collision point offset and the body (bounce) rect of a player animation. Standing,
/// running and sliding animations collide at the player's feet; in a keeper's dive, jump or hold
/// the body is off the feet, so the collision point moves to the centre of the sprite and the
/// sprite's bounds become the rect the ball bounces off.
/// </summary>
public static class CollisionPointOffsetter
{
	private static readonly string[] s_bodyAnimationParts = new string[] { "dive", "jump", "hold" };

	/// <param name="animationName">Name of the animation clip.</param>
	/// <param name="spriteBounds">Local bounds of the sprite showing the clip, in screen units.</param>
	/// <param name="bounceRect">The body rect relative to the player's position in world units, or null.</param>
	/// <returns>Offset of the collision point from the player's position, in world units.</returns>
	public static Vector2 GetOffset(string animationName, Bounds spriteBounds, out Rect? bounceRect)
	{
		bounceRect = null;

		if (string.IsNullOrEmpty(animationName) || !IsBodyAnimation(animationName.ToLower()))
		{
			return Vector2.zero;
		}

		float xFactor = GameGlobals.ToScreenXFactor != 0f ? 1f / GameGlobals.ToScreenXFactor : 1f;
		float yFactor = GameGlobals.ToScreenYFactor != 0f ? 1f / GameGlobals.ToScreenYFactor : 1f;

		Vector2 center = new Vector2(spriteBounds.center.x * xFactor, spriteBounds.center.y * yFactor);
		Vector2 size = new Vector2(spriteBounds.size.x * xFactor, spriteBounds.size.y * yFactor);
		bounceRect = new Rect(center.x - size.x * 0.5f, center.y - size.y * 0.5f, size.x, size.y);

		return center;
	}

	private static bool IsBodyAnimation(string animationName)
	{
		foreach (string part in s_bodyAnimationParts)
		{
			if (animationName.Contains(part))
			{
				return true;
			}
		}
		return false;
	}
}
