/*
 * Kick-off action. When an AI taker has a SupportPlayer, it passes to that player and sets a
 * decision on the receiver that lays the ball on to a teammate further forward. Without one it
 * falls back to PassActionAI's pass choice.
 */
using UnityEngine;

public class KickOffAI : PassActionAI
{
    public Player SupportPlayer { get; set; }

	public KickOffAI()
	{
	}

	protected override void DoAIPlayerAction()
	{
        if( SupportPlayer == null )
		{
			base.DoAIPlayerAction();
		}
		else
		{
			m_player.RequestPass( SupportPlayer );

            SupportPlayer.PlayerAI.NextDecisionOverride = SecondPassDecision;
		}

		m_player.UpdateControlledPlayerBehavior();
	}

    void SecondPassDecision( PlayerAI playerAI )
    {
        Player supportPlayer = playerAI.GetComponent<Player>();
        if( supportPlayer == null )
        {
            return;
        }
        
        // Make sure support player is not too far away from ball carrier
        Player previousBallCarrier = Ball.Instance.PreviousPlayerInPossession;
        // The second pass is skipped if the receiver is more than 20 units from the kicker,
        // compared squared against 400.
        if( ( previousBallCarrier.Physics.Position - supportPlayer.Physics.Position ).sqrMagnitude > ( 20f * 20f ) )
        {
            return;
        }

        Vector3 direction = m_player.IsOnLeftSide ? Vector3.down : Vector3.up; 

        Player otherInForwardPlayer = supportPlayer.Team.FindClosestPlayerInDirection( supportPlayer, direction, Ball.Instance.PreviousPlayerInPossession );
        if( otherInForwardPlayer != null )
        {
            supportPlayer.RequestPass( otherInForwardPlayer, true );
        }
    }
}
