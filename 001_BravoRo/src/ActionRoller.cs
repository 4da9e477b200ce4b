using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Dice for contested actions: skill rolls (tackles) and the header duel between the players
/// registered for a high ball. Added to the GameSession object.
/// </summary>
public class ActionRoller : MonoBehaviour
{
	private static List<Player> s_headerRollPlayers = new List<Player>();
	private static Player s_headerWinner = null;
	private static bool s_isNetworked = false;
	private static bool s_isHost = true;

	/// <summary>
	/// Rolls side 1 (skills a and b) against side 2 (skills c and d).
	/// </summary>
	/// <returns>1 when side 1 wins, 2 when side 2 wins (also on a tie).</returns>
	public static int SkillRoll(int skill1a, int skill1b, int skill2a, int skill2b)
	{
		int roll1 = Random.Range(0, skill1a + skill1b + 1);
		int roll2 = Random.Range(0, skill2a + skill2b + 1);
		return roll1 > roll2 ? 1 : 2;
	}

	public static bool IsRegisteredForHeaderRoll(Player player)
	{
		return s_headerRollPlayers.Contains(player);
	}

	public static void RegisterForHeaderRoll(Player player)
	{
		if (!s_headerRollPlayers.Contains(player))
		{
			s_headerRollPlayers.Add(player);
		}
	}

	/// <summary>
	/// The header duel is rolled once among the registered players (heading skill, technique for
	/// keepers); only its winner may head the ball.
	/// </summary>
	public static bool HasWonHeaderRoll(Player player)
	{
		RegisterForHeaderRoll(player);

		// A guest takes the host's result.
		if (s_isNetworked && !s_isHost)
		{
			return s_headerWinner == player;
		}

		if (s_headerWinner == null)
		{
			int bestRoll = -1;
			foreach (Player candidate in s_headerRollPlayers)
			{
				if (candidate == null)
				{
					continue;
				}

				int skill = candidate.IsGoalKeeper ? candidate.TechniqueSkill : candidate.HeadingSkill;
				int roll = Random.Range(0, skill + 1);
				if (roll > bestRoll)
				{
					bestRoll = roll;
					s_headerWinner = candidate;
				}
			}
		}

		return s_headerWinner == player;
	}

	public static void HeaderWinnerDone()
	{
		s_headerWinner = null;
		s_headerRollPlayers.Clear();
	}

	public static void SetupForNetwork(bool isHost)
	{
		s_isNetworked = true;
		s_isHost = isHost;
	}

	/// <summary>
	/// Reads the header winner sent by the host: the winner's side and real id.
	/// </summary>
	public static void DeserializeData(NetworkReader reader)
	{
		bool isLeftTeam = reader.ReadBoolean();
		int realId = reader.ReadInt32();
		s_headerWinner = TeamManager.HasInstance ? TeamManager.Instance.GetTeam(isLeftTeam).FindPlayerByRealId(realId) : null;
	}

	private void Awake()
	{
		s_headerRollPlayers.Clear();
		s_headerWinner = null;
		s_isNetworked = false;
		s_isHost = true;
	}

	private void Update()
	{
		// A duel ends when the ball is no longer in the air.
		if (s_headerRollPlayers.Count > 0 && Ball.HasInstance && !Ball.Instance.InAir && Ball.Instance.Height <= 0f)
		{
			HeaderWinnerDone();
		}
	}
}
