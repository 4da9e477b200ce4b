using System;
using UnityEngine;

/// <summary>
/// Offside rule: a player who is beyond the offside line in the opponent's half when a team mate
/// passes to him, and then receives the ball, commits an offside offense.
/// Passes made during a restart other than a free kick give no offside. On Awake it registers itself as
/// GameGlobals.OffsideCheck.
/// </summary>
public class OffsideCheck : MonoBehaviour
{
	/// <summary>
	/// Offending player, position of the offense.
	/// </summary>
	public static Action<Player, Vector2> EventOffsideOffense;

	private Player m_offsideReceiver = null;

	private void Awake()
	{
		GameGlobals.OffsideCheck = this;
	}

	private void OnEnable()
	{
		Ball.EventBallPassed += OnBallPassed;
		Ball.EventBallPossessionChanged += OnBallPossessionChanged;
	}

	private void OnDisable()
	{
		Ball.EventBallPassed -= OnBallPassed;
		Ball.EventBallPossessionChanged -= OnBallPossessionChanged;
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
	/// opponent's last outfield defender (the keeper being the last player).
	/// </summary>
	/// <returns>False when it can't be determined (no opponent defender on the pitch).</returns>
	public bool GetOffsideLine(Team team, out float offsideLine)
	{
		offsideLine = 0f;

		if (team == null || !TeamManager.HasInstance)
		{
			return false;
		}

		Team opponent = TeamManager.Instance.GetOpposingTeam(team);
		Player lastDefender = opponent != null ? opponent.GetLastDefender() : null;
		if (lastDefender == null)
		{
			return false;
		}

		offsideLine = lastDefender.Physics.Position.y;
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

		if (passer == null || receiver == null || passer == receiver || passer.Team != receiver.Team)
		{
			return;
		}

		// Of the restarts only a free kick can give offside (not a throw-in, goal kick or corner kick).
		if (GameSession.Exists() && GameSession.IsRunningAnySequenceExcept(ESequenceType.FreeKick))
		{
			return;
		}

		// Judged at the moment of the pass, against the line of the defence.
		if (PositionRelativeToOffsideLineCheck(receiver))
		{
			m_offsideReceiver = receiver;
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
