/*
 * Runs a penalty taker to its spot and then takes the shot. Setup turns off the player's regular
 * AI, faces the opposing goal and, for a human taker, listens for one swipe that stores direction,
 * end point, force level and curve. Once Run reports arrival, WaitForAction stops the player and
 * shoots from the swipe, shoots at random, or keeps waiting. On destroy during a shootout, the
 * player is sent to a random pitch-center position.
 */
using UnityEngine;

public class PenaltyShotAI : TemporaryPlayerAI
{
    public float AICurveRange { get; set; }

	private Vector2 m_swipeDirection = Vector2.zero;
	private Vector2 m_shotTarget = Vector2.zero;
	private Ball.EShotForce m_shootForceLevel;
	private float m_shootCurveAngle;
	private bool m_hasSwiped;
	private Goal m_targetGoal;
	private float m_waitTime = 0f;

	public PenaltyShotAI()
	{
	}

	public override void Setup( Player player, Vector2 targetPosition )
	{
		// Unlike the base Setup, the controlled flag here is IsPCPlayer alone, without the
		// AI-control override.
		m_player = player;
		(player.GetComponent<PlayerAI>()).enabled = false;
		m_playerControlledTeam = player.IsPCPlayer;

		SetTargetPosition( targetPosition );		
		m_targetGoal = m_player.IsOnLeftSide ? GameGlobals.Pitch.RightGoal : GameGlobals.Pitch.LeftGoal;

		m_player.Physics.UpdateFacingDirection( m_targetGoal.GoalLineCenterPoint );

		if( m_playerControlledTeam )
		{
			InputWrapper.EventSwipeEnd += OnSwipe;
		}
		m_waitTime = 0f;
		m_hasSwiped = false;
	}

	void OnSwipe( Gesture gesture, Vector2 swipeStart, Vector2 swipeEnd, Vector2 swipeDirection, float swipeTime, float swipeCurveAngle )
	{
		Vector2 diff = swipeEnd - swipeStart;
		PlayerController.Instance.InputTimer.InputReceived( PlayerController.EInputType.Swipe, diff.normalized, diff.magnitude, 0 );

		InputWrapper.EventSwipeEnd -= OnSwipe;

		m_shotTarget = swipeEnd;
		// Force level comes from swipe speed: 300 units over 0.5 s gives a speed of 600 for
		// CalculateSwipeForceFactorFromSpeed.
		m_shootForceLevel = PlayerController.Instance.CalculateSwipeForceFactorFromSpeed( diff.magnitude / swipeTime );
		m_swipeDirection = diff.normalized;
		m_shootCurveAngle = swipeCurveAngle;
		m_hasSwiped = true;
	}

	public override bool WaitForAction()
	{
		bool isMultiplayer = GameMode.IsMultiplayer();
		Ball ball = Ball.Instance;
		if( !Run() )
		{
			if( m_player.Physics.Velocity.sqrMagnitude > 0f )
			{
				m_player.Stop( true );
			}

			bool shotInit = true;
			if( m_playerControlledTeam )
			{
				// Time the human shooter has waited; outside multiplayer a random shot is taken after 15 s.
				m_waitTime += Time.deltaTime;
				if( m_hasSwiped )              
				{                    
					m_player.RequestShoot( m_swipeDirection, m_shotTarget, m_shootForceLevel, m_shootCurveAngle );                
				}                
				else if ( isMultiplayer == false && m_waitTime >= 15f )                
				{                    
					RandomizeShoot();                
				}                
				else                
				{                   
					shotInit = false;
				}            
			}            
			else if( isMultiplayer )            
			{                
				// For a non-human taker in multiplayer nothing is shot here: the method returns
				// false while the ball is 0.5 or more from the target position, and true once it
				// is closer.
				float distance = ( ball.Position - m_targetPosition ).magnitude;                
				if( distance >= 0.5f )                
				{                    
					return false;
				}            

				shotInit = false;
			}            
			else            
			{                
				RandomizeShoot();            
			}

			if( shotInit )            
			{                
				m_player.UpdateControlledPlayerBehavior();            
			}            

			// Returns false once a shot has been requested, and true while still waiting for one.
			return !shotInit;        
		}        
		else        
		{
			return true;
		}
	}

	void RandomizeShoot()
	{
		float x = m_targetGoal.PositionedGoalFrame.xMin;
		Vector2 target = m_targetGoal.PositionedGoalFrame.center;
		// The target x is spread uniformly across the frame width from its left edge, at the frame
		// center's y.
		target.x = x + UnityEngine.Random.Range( 0f, m_targetGoal.GoalFrame.width );
		Vector2 dir = ( target - m_player.Physics.Position ).normalized;
		float curveAngle = UnityEngine.Random.Range( 0f, AICurveRange ) * ( UnityEngine.Random.Range( 0f, 1f ) < 0.5f ? -1 : 1 );
		// The integer Random.Range excludes 4, so one of the force levels 0 to 3 is chosen.
		Ball.EShotForce power = ( Ball.EShotForce )UnityEngine.Random.Range( 0, 4 );
		m_player.RequestShoot( dir, target, power, curveAngle );
	}

	protected override void OnDestroy()
	{
		InputWrapper.EventSwipeEnd -= OnSwipe;
		if( GameSession.Exists() && GameSession.IsInPenaltyShootout )
		{
	        Vector2 position = PitchPositionHelper.GetRandomPitchCenterPosition();
	        m_player.Physics.SetDesiredPosition( position, false );
		}

		base.OnDestroy();
	}
}
