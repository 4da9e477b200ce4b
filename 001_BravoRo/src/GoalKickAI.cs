/*
 * Goal kick built on the pass action. WaitForAction counts down a force timer each frame and
 * triggers the action itself once the timer runs out, while PassActionAI's wait logic still acts
 * on input or AI delay. A human taker either swipes, which kicks the ball in the swiped direction,
 * or uses the inherited tap passes. An AI taker kicks long with a fixed chance and otherwise
 * passes.
 */
using UnityEngine;

public class GoalKickAI : PassActionAI
{
    private bool m_playerHasSwiped = false;
    private float m_forceActionTimer;
    private Vector2 m_shootDirection = Vector2.zero;
    private float m_bigKickProbability = 0.25f;

	public GoalKickAI()
	{
	}

	public override void Setup( Player player, Vector2 targetPosition )
	{
		base.Setup( player, targetPosition );
		// Under AI control the taker gets 2 seconds; otherwise the global goalkeeper force time
		// applies.
		m_forceActionTimer = TeamManager.Instance.IsPlayerUnderAIControl() ? 2f : GameGlobals.GKForceActionTime;
		if( player.IsPCPlayer )
		{
			InputWrapper.EventSwipeEnd += OnGotSwipeEnd;
		}
	}

	protected override void OnEnable()
	{
		if( m_player != null && m_player.IsPCPlayer )
		{
			InputWrapper.EventSwipeEnd += OnGotSwipeEnd;
		}

		base.OnEnable();
	}

	protected override void OnDisable()
	{
		InputWrapper.EventSwipeEnd -= OnGotSwipeEnd;

		base.OnDisable();
	}

	private void OnGotSwipeEnd( Gesture gesture, Vector2 swipeStart, Vector2 swipeEnd, Vector2 swipeDirection, float swipeTime, float swipeCurveAngle )
	{
		Vector2 diff = swipeEnd - swipeStart;
		PlayerController.Instance.InputTimer.InputReceived( PlayerController.EInputType.Swipe, diff.normalized, swipeStart.magnitude, 0 );
		m_shootDirection = diff.normalized;
		m_playerHasSwiped = true;
		m_inputReceived = true;
	}

	public override bool WaitForAction()
	{
		// The timer is checked before it is decremented, so the action fires on the first call
		// after it drops below zero.
		if( m_forceActionTimer < 0f ) 
		{
			DoAction();
		}
		else 
		{
			m_forceActionTimer -= Time.deltaTime;
		}

		return base.WaitForAction();
	}

	protected override void DoControlledPlayerAction()
	{
		Ball.Instance.SetPosition( m_player.Physics.CollisionPoint, true );

		// Time is up, kick the ball away
		if( m_forceActionTimer < 0f )
		{
			Ball.Instance.GoalKick( m_player, null );
		}
		else if( m_playerHasSwiped )
		{
			Ball.Instance.GoalKick( m_player, m_shootDirection );
		}
		else
		{
			// If player has NOT swiped when before time is up, pass
			DoGKPass();
		}
	}

    private void DoGKPass()
    {
        base.DoControlledPlayerAction();
    }

    protected override void DoAIPlayerAction()
	{
        DoPassOrGoalKick( m_player, m_bigKickProbability );
    }
	
    protected void DoPassOrGoalKick( Player player, float goalKickProbability )
    {
        Player passPlayer = null;
        bool canPass = false;
        // One draw decides both branches: with probability 0.25, a draw of 0.1 skips FindPass and
        // kicks long, while 0.6 tries a pass and kicks long only if no receiver is found.
        float randomKickDecider = Random.Range( 0f, 1f );
        if( randomKickDecider >= goalKickProbability )
        {
            canPass = player.Team.FindPass( player, false, out passPlayer, false );
        }

		Ball.Instance.SetPosition( player.Physics.CollisionPoint, true );

        if( randomKickDecider < goalKickProbability || !canPass )
        {
            Ball.Instance.GoalKick( player, null );
        } 
        else
        {
            player.RequestPass( passPlayer );
            player.ForcePass();
        }
    }

	protected override void OnDestroy()
	{
		base.OnDestroy();
		InputWrapper.EventSwipeEnd -= OnGotSwipeEnd;
	}
}
