using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks the team mate best placed for a pass: one that is onside and can be reached safely,
/// rated by how far up the pitch the pass takes the ball and how long it is.
/// </summary>
public static class SupportSpotCalculator
{
	/// <summary>
	/// Team mates closer than this are not worth a pass.
	/// </summary>
	private const float c_minPassDistance = 3f;

	/// <param name="passer">Player with the ball.</param>
	/// <param name="players">The passer's team mates to choose from.</param>
	/// <param name="onOwnHalf">True while the passer is on his own half: gaining ground counts for less than a safe, short pass.</param>
	/// <param name="threatAhead">True when an opponent presses the passer: shorter passes are preferred.</param>
	/// <param name="numCandidates">The pass goes to one of this many best rated team mates, at random.</param>
	/// <returns>The receiver, or null when no team mate can be reached safely.</returns>
	public static Player DetermineBestPositionedPlayerForPass(Player passer, List<Player> players, bool onOwnHalf, bool threatAhead, int numCandidates)
	{
		Vector2 from = passer.Physics.Position;
		// The left team attacks towards larger y.
		Vector2 attackDirection = new Vector2(0f, passer.IsOnLeftSide ? 1f : -1f);

		List<KeyValuePair<float, Player>> rated = new List<KeyValuePair<float, Player>>();

		foreach (Player player in players)
		{
			if (player == null || player == passer || player.IsBenched)
			{
				continue;
			}

			Vector2 toPlayer = player.Physics.Position - from;
			float distance = toPlayer.magnitude;
			if (distance < c_minPassDistance)
			{
				continue;
			}

			// Long balls (aiBigPassMinLength) are left out by chance (aiBigPassIgnoreChance).
			if (distance >= GameSettings.Current.aiBigPassMinLength && Random.Range(0f, 1f) < GameSettings.Current.aiBigPassIgnoreChance)
			{
				continue;
			}

			if (OffsideCheck.PositionRelativeToOffsideLineCheck(player) || !passer.Team.IsPassSafe(from, player.Physics.Position))
			{
				continue;
			}

			float progress = Vector2.Dot(toPlayer, attackDirection);
			float score = progress * (onOwnHalf ? 0.5f : 1f) - distance * (threatAhead ? 0.5f : 0.2f);
			rated.Add(new KeyValuePair<float, Player>(score, player));
		}

		if (rated.Count == 0)
		{
			return null;
		}

		rated.Sort((a, b) => b.Key.CompareTo(a.Key));
		int count = Mathf.Clamp(numCandidates, 1, rated.Count);
		return rated[Random.Range(0, count)].Value;
	}
}
