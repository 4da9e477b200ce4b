/*
 * Throw-in action that replaces the pass with a throw to a point. For a human taker, taps and
 * holds inside the pitch become the destination, unless the thrower is the teammate nearest that
 * point. The AI picks one of its three nearest teammates and throws near that player's desired
 * position, with skill-based noise. OnActionTaken is raised after a human throw.
 */
using UnityEngine;

public class ThrowInAI : PassActionAI
{
    public static System.Action OnActionTaken = null;

	public ThrowInAI()
	{
	}

	protected override void OnGotTap( Gesture gesture )
	{
		Vector2 tappedPosition = MathHelper.ConvertInputPosToWorld(gesture);
		
		if (!GameGlobals.Pitch.Bounds.Contains(tappedPosition))
		{
			return;
		}
		
		// The thrower is included in the search, so a tap next to the thrower is rejected.
		Player closestPlayer = m_player.Team.FindClosestPlayers (1, tappedPosition, 1000f, false, null, false)[0];
		if (m_player == closestPlayer)
        {
			return; //prevent player from passing to himself
		}

		HandleTap( tappedPosition, null );
		
		if (PlayerController.HasInstance && PlayerController.Instance.InputTimer != null)
		{
			PlayerController.Instance.InputTimer.InputReceived( PlayerController.EInputType.Tap, Vector2.zero, 0f, 0f );
		}
	}

	protected override void OnGotLongTap( Gesture gesture )
	{
		Vector2 tappedPosition = MathHelper.ConvertInputPosToWorld(gesture);
		
		if (!GameGlobals.Pitch.Bounds.Contains(tappedPosition))
		{
			return;
		}
		
		Player closestPlayer = m_player.Team.FindClosestPlayers (1, tappedPosition, 1000f, false, null, false)[0];
		if (m_player == closestPlayer)
		{
			return; //prevent player from passing to himself
		}

		HandleTap( tappedPosition, null );
        
        if (PlayerController.HasInstance && PlayerController.Instance.InputTimer != null)
        {
            PlayerController.Instance.InputTimer.InputReceived( PlayerController.EInputType.Hold, Vector2.zero, 0f, 0f );
        }
    }

	protected override void HandleTap( Vector2? tappedPosition, Player player )
	{
		// The receiver is cleared so the throw always targets the point, not a player.
		m_intendedReceiver = null;
		m_passDestination = tappedPosition.Value;
		m_inputReceived = true;
	}

	protected override void DoControlledPlayerAction()
	{
        Ball.Instance.ThrowInToPoint( m_passDestination );
		if( OnActionTaken != null )
		{
			OnActionTaken ();
		}
	}

	protected override void DoAIPlayerAction()
	{
		Player passTarget = m_player.Team.FindClosestPlayers(3, m_player.Physics.CollisionPoint, 1000f, false, m_player, false ).RandomElement();
		
		m_passDestination = passTarget.Physics.CurrentDesiredPosition;
		// The length is kept before normalizing, so the noisy direction is scaled back to the same
		// distance.
		m_passDirection = m_passDestination - m_player.Physics.CollisionPoint;
        float passLength = m_passDirection.magnitude;
		m_passDirection.Normalize();

		Ball.PassApplyNoiseToBallDirection( ref m_passDirection, m_player.PassSkill, true, true, 10f );

		m_passDestination = m_player.Physics.CollisionPoint + m_passDirection * passLength;

		// If the noise pushes the point off the pitch, the exact desired position is used instead.
		if( !GameGlobals.Pitch.Bounds.Contains( m_passDestination ) )
		{
			// Pass to target player
			m_passDestination = passTarget.Physics.CurrentDesiredPosition;
		}

		Ball.Instance.ThrowInToPoint( m_passDestination );
	}
}
