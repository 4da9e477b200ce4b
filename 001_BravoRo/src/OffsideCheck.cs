using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Offside rule: a player who is beyond the offside line in the opponent's half when a team mate
/// passes to him, and then receives the ball, commits an offside offense.
/// There is no offside from a throw-in, goal kick or corner kick. On Awake it registers itself as
/// GameGlobals.OffsideCheck.
/// </summary>
public class OffsideCheck : MonoBehaviour
{
	/// <summary>
	/// Offending player, position of the offense.
	/// </summary>
	public static Action<Player, Vector2> EventOffsideOffense;

	private Player m_offsideReceiver = null;

	private bool m_isRestartWithoutOffside = false;

	private void Awake()
	{
		GameGlobals.OffsideCheck = this;
	}

	private void OnEnable()
	{
		Ball.EventBallPassed += OnBallPassed;
		Ball.EventBallPossessionChanged += OnBallPossessionChanged;
		SequenceOverseer.OnSequenceActivated += OnSequenceActivated;
		SequenceOverseer.OnSequenceDeactivated += OnSequenceDeactivated;
	}

	private void OnDisable()
	{
		Ball.EventBallPassed -= OnBallPassed;
		Ball.EventBallPossessionChanged -= OnBallPossessionChanged;
		SequenceOverseer.OnSequenceActivated -= OnSequenceActivated;
		SequenceOverseer.OnSequenceDeactivated -= OnSequenceDeactivated;
		m_offsideReceiver = null;
	}

	private void OnDestroy()
	{
		if (GameGlobals.OffsideCheck == this)
		{
			GameGlobals.OffsideCheck = null;
		}
	}

	/// <summary>
	/// Gets the offside line of the given (attacking) team: the position along the pitch of the
	/// second last opponent, counted from the opponent's goal line.
	/// </summary>
	/// <returns>False when it can't be determined (fewer than two opponents on the pitch).</returns>
	public bool GetOffsideLine(Team team, out float offsideLine)
	{
		offsideLine = 0f;

		if (team == null || !TeamManager.HasInstance)
		{
			return false;
		}

		Team opponent = TeamManager.Instance.GetOpposingTeam(team);
		if (opponent == null || opponent.AllFieldPlayers == null)
		{
			return false;
		}

		List<float> positions = new List<float>();
		foreach (Player player in opponent.AllFieldPlayers)
		{
			if (player != null && !player.IsBenched)
			{
				positions.Add(player.Physics.Position.y);
			}
		}

		if (positions.Count < 2)
		{
			return false;
		}

		// The left team attacks towards larger y, so the opponents deepest in their half have the largest y.
		positions.Sort();
		offsideLine = team.IsLeftSide ? positions[positions.Count - 2] : positions[1];
		return true;
	}

	/// <summary>
	/// Checks if the player stands in an offside position: beyond his team's offside line in the opponent's half.
	/// </summary>
	public static bool PositionRelativeToOffsideLineCheck(Player player)
	{
		if (player == null || GameGlobals.Pitch == null)
		{
			return false;
		}

		float y = player.Physics.Position.y;
		float halfway = GameGlobals.Pitch.CenterPoint.y;
		float offsideLine = player.Team.OffsideLine;

		if (player.IsOnLeftSide)
		{
			return y > halfway && y > offsideLine;
		}
		return y < halfway && y < offsideLine;
	}

	private void OnBallPassed(Player passer, Player receiver, Vector2? destination)
	{
		m_offsideReceiver = null;

		if (m_isRestartWithoutOffside || passer == null || receiver == null || passer == receiver || passer.Team != receiver.Team)
		{
			return;
		}

		// Judged at the moment of the pass, against the line of the defence.
		if (PositionRelativeToOffsideLineCheck(receiver))
		{
			m_offsideReceiver = receiver;
		}
	}

	private void OnSequenceActivated(ESequenceType type)
	{
		m_isRestartWithoutOffside = type == ESequenceType.ThrowIn || type == ESequenceType.GoalKick || type == ESequenceType.CornerKick;
	}

	private void OnSequenceDeactivated(ESequenceType type)
	{
		if (type == ESequenceType.ThrowIn || type == ESequenceType.GoalKick || type == ESequenceType.CornerKick)
		{
			m_isRestartWithoutOffside = false;
		}
	}

	private void OnBallPossessionChanged(Player newPlayer, Player previousPlayer)
	{
		if (newPlayer == null)
		{
			return;
		}

		Player offsideReceiver = m_offsideReceiver;
		m_offsideReceiver = null;

		if (newPlayer == offsideReceiver && EventOffsideOffense != null)
		{
			EventOffsideOffense(newPlayer, newPlayer.Physics.Position);
		}
	}
}
