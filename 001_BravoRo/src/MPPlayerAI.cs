/*
 * Moves a remote player toward the latest MPPlayer data each physics step: the position is eased
 * toward the received target while destination, velocity and facing are copied over. Whenever the
 * AI is enabled, no session exists, the team isn't syncable or the game is over, the player's own
 * movement update runs instead.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerAI))]
[RequireComponent(typeof(PlayerAI))]
public class MPPlayerAI : MonoBehaviour
{
	private PlayerAI playerAI;

	private PlayerMovement playerMovement;

	private MPPlayer player;

	private void Awake()
	{
		this.playerAI = base.GetComponent<PlayerAI>();
		this.playerMovement = base.GetComponent<PlayerMovement>();
	}

	private void OnEnable()
	{
		this.playerAI.OnUpdateOverride += this.OnPlayerAIUpdate;
	}

	private void OnDisable()
	{
		this.playerAI.OnUpdateOverride -= this.OnPlayerAIUpdate;
	}

	public void Setup(MPPlayer player)
	{
		this.player = player;
	}

	private bool OnPlayerAIUpdate()
	{
		return !GameSession.IsRunningAnySequence;
	}

	private void FixedUpdate()
	{
		if (this.playerAI.enabled || !GameSession.Exists() || !GameSession.IsMPSequenceTeamSyncable(this.player.player) || GameSession.State == EGameState.GameOver)
		{
			// Not following network data: the player moves on its own physics, whose update MPTeam
			// hands over to this component for remote players.
			this.playerMovement.ExternalUpdate();
			this.playerMovement.RefreshCollisionPoint();
			return;
		}
		float moveSpeed = this.playerMovement.GetMoveSpeed();
		// Ratio of squared gap to squared move speed, capped at 0.5; above 0.15 it becomes a
		// multiplier between 1.0 and 1.35, otherwise 1. E.g. speed 5 and gap 2.5 give 0.25, so 1.1
		// times speed; gap 1 gives 0.04, so normal speed.
		float speedFactor = Mathf.Min(0.5f, (this.player.lastPosition - this.playerMovement.Position).sqrMagnitude / (moveSpeed * moveSpeed));
		if (speedFactor > 0.15f)
		{
			speedFactor += 0.85f;
		}
		else
		{
			speedFactor = 1f;
		}
		Vector2 velocity = this.player.lastVelocity;
		Vector2 offset = this.player.lastPosition - this.playerMovement.Position;
		// A zero sent velocity with a gap still left is replaced by the gap itself, so the
		// velocity handed to movement points at the target.
		if (velocity.sqrMagnitude == 0f && offset.sqrMagnitude > 0f)
		{
			velocity = offset;
		}
		this.playerMovement.SetDesiredPosition(this.player.lastDestination, false);
		this.playerMovement.SetVelocity(velocity);
		// MoveTowards caps the step so the player never passes the received position.
		this.playerMovement.SetPosition(Vector2.MoveTowards(this.playerMovement.Position, this.player.lastPosition, moveSpeed * speedFactor * Time.fixedDeltaTime));
		this.playerMovement.UpdateFacingDirection(new Vector2?(this.player.lastFacing), true);
		this.playerMovement.RefreshCollisionPoint();
		// During a sequence a Controlled state is used for one step only; a newer packet must set
		// it again.
		if (GameSession.IsRunningAnySequence && this.player.state == MPPlayer.EState.Controlled)
		{
			this.player.state = MPPlayer.EState.None;
		}
	}

	private void LateUpdate()
	{
		DebugUtility.DrawScreenLine(this.playerMovement.CollisionPoint, this.playerMovement.CurrentDesiredPosition, Color.yellow);
		DebugUtility.DrawCrudeCircle(this.playerMovement.CurrentDesiredPosition, 0.5f, Color.yellow);
		DebugUtility.DrawScreenLine(this.playerMovement.CollisionPoint, this.player.lastPosition, Color.red);
		DebugUtility.DrawCrudeCircle(this.player.lastPosition, 0.5f, Color.red);
	}
}
