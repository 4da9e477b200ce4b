/*
 * Stops play for an offside call. OffsideSequenceParams carries the offside player and a position.
 * Activate takes that player, releases the ball, pauses play with control off and points the
 * camera at a marker placed on him. Run waits until he can interact and is not sliding, then
 * freezes and turns him. It holds until the flag timer has expired and the ball is still.
 * Deactivate re-enables the player and control and releases the camera.
 */
using UnityEngine;

public class OffsideSequenceParams : SequenceParams
{
	public OffsideSequenceParams(Player offsidePlayer, Vector2 offensePosition)
	{
		OffsidePlayer = offsidePlayer;
		OffensePosition = offensePosition;
	}

	public Player OffsidePlayer { get; private set; }
	public Vector2 OffensePosition { get; private set; }
}

public class OffsideSequence : PostponableSequence
{
	public float m_flagWaitTime = 0.0f;

	public enum EState
	{
		WaitForSettle,
		WaitForFlag,
		Done
	}
	private EState m_state = EState.WaitForSettle;
	
	OffsideSequenceParams m_params;
	Player m_player;
	float m_flagTimer = 0.0f;
    private CameraFollowTarget m_cameraFollowScript;

	public override Team GetTeamInControl()
	{
		if (m_player == null)
			return null;
		return m_player.Team;
	}

	public override void Activate(bool wasReactivated, SequenceParams sequenceParams = null)
	{
		m_postponable = true;
		// The as-cast yields null for any other parameter type, and m_player is read right after,
		// so this sequence needs OffsideSequenceParams.
		m_params = sequenceParams as OffsideSequenceParams;
		m_player = m_params.OffsidePlayer;
		m_flagTimer = m_flagWaitTime;

        Ball.Instance.ReleaseBall();

        DeactivateControl();
        GameSession.IsGamePaused = true;

		GameGlobals.ResetTimeScale();
		TimeHandler.UsePlayerMaxSpeed = false;

		m_state = EState.WaitForSettle;

        m_cameraFollowScript = Camera.main.GetComponent<CameraFollowTarget>();

        if (m_cameraFollowScript != null)
        {
            // This component's own transform is moved to the player's screen position and used as
            // the camera target.
            transform.localPosition = MathHelper.ConvertWorldPosToScreen(m_player.Physics.Position);
            m_cameraFollowScript.TargetTransform = transform;
        }
    }

	private void SetupPlayer()
	{
		m_player.enabled = false;
		m_player.GetComponent<PlayerAI>().enabled = false;

		m_player.Stop();
		// Faces the player toward the pitch's right bound at his own height.
		m_player.Physics.UpdateFacingDirection(new Vector2(GameGlobals.Pitch.Bounds.xMax, m_player.Physics.CollisionPoint.y));

		m_player.GetComponent<UIPlayer>().UpdateAnimation(true);
	}

	public override bool Run()
	{
		if (m_state == EState.WaitForSettle)
		{
			if (m_player.Physics.NotInteractable == false &&
				m_player.IsSliding == false)
			{
				SetupPlayer();
				m_state = EState.WaitForFlag;
			}
		}
		else if (m_state == EState.WaitForFlag)
		{
			m_flagTimer -= Time.deltaTime;

			//HACK
			if (Ball.Instance.PlayerInPossession != null)
			{
				// Every frame during the wait, whoever gains the ball is made to stop it and it is
				// released again.
				Ball.Instance.StopBall(Ball.Instance.PlayerInPossession);
				Ball.Instance.ReleaseBall();
			}

			// With m_flagWaitTime at its default 0 the timer goes negative on the first frame, so
			// only the ball coming to rest holds the sequence.
			if (m_flagTimer < 0.0f && Ball.Instance.IsStill3D)
			{
				m_state = EState.Done;
			}
		}

		return m_state != EState.Done;
	}

	public override void Deactivate()
	{
		m_player.enabled = true;
		m_player.GetComponent<PlayerAI>().enabled = true;

        ActivateControl();

        if (m_cameraFollowScript != null)
        {
            m_cameraFollowScript.TargetTransform = null;
        }
    }
}
