using UnityEngine;

/// <summary>
/// The AI State for when the goalkeeper has chosen to chase the ball.
/// </summary>
public class GKChaseBall : Velverix.Utilities.IState<GoalKeeperAI.EGoalKeeperState>
{
	public GoalKeeperAI m_goalKeeperAI;    

    public GKChaseBall( GoalKeeperAI ai )
    {
        m_goalKeeperAI = ai;
    }

	public override bool ShouldRunStateUpdate()
	{
		// Any stoppage, sequence, or ball leaving the penalty area ends the chase.
		if( Ball.Instance.IsOut || GameGlobals.BallOut.BallIsInGoal || GameSession.IsRunningAnySequence || !m_goalKeeperAI.Goal.PenaltyArea.Contains( Ball.Instance.Position ) )
		{
			TriggerState( GoalKeeperAI.EGoalKeeperState.TendGoal );
			return false;
		}
		return true;
	}

    public override void StateUpdate()
    {
		Ball ball = Ball.Instance;

		if( ball.PlayerInPossession == m_goalKeeperAI.Player )
		{
			if( m_goalKeeperAI.Goal.PenaltyArea.Contains( ball.Position ) )
			{
				TriggerState( GoalKeeperAI.EGoalKeeperState.InBallPossession );
			}
			else
			{
				// A keeper holding the ball outside his area kicks it away straight off.
				ball.GoalKick( m_goalKeeperAI.Player, null );
			}
		}
		else if( !ball.IsLoose )             
		{
			TriggerState( GoalKeeperAI.EGoalKeeperState.TendGoal );
		}
		else        
		{            
			// He gets at least 1 second of chase before handing the ball over to a faster
			// teammate. The opponent time is worked out but not used in the check.
			if ( base.TimeInCurrentState >= 1f )            
			{                
				//check if some of my teammates can cover the ball faster than me                
				Player myFastestTeammate = m_goalKeeperAI.Player.Team.FindClosestPlayer( ball.Position, false, m_goalKeeperAI.Player, false );                
				Player opponentFastestPlayer = TeamManager.Instance.GetOpposingTeam( m_goalKeeperAI.Player.Team ).FindClosestPlayer( ball.Position, false, null, false );                

				float teammateTime = ( myFastestTeammate == null ) ? float.MaxValue : myFastestTeammate.Physics.TimeToCoverDistance( ball.Position );                
				float opponentTime = ( opponentFastestPlayer == null ) ? float.MaxValue : opponentFastestPlayer.Physics.TimeToCoverDistance( ball.Position );
				float time = m_goalKeeperAI.Player.Physics.TimeToCoverDistance( ball.Position );
				if( time > teammateTime )
				{
					TriggerState( GoalKeeperAI.EGoalKeeperState.TendGoal );
					return;
				}            
			}

			m_goalKeeperAI.Physics.ChaseBall();

			if( m_goalKeeperAI.Goal.PenaltyArea.Contains( ball.Position ) )
			{
				CheckForCloseBalls();
			}
		}
    }

	/// <summary>
	/// A form of attack for the AI:
	/// Whenever an opponent hits the ball, the goalkeeper will try to get it.
	/// 
	/// Returns true when "caught" the ball.  
	/// </summary>
	private bool CheckForCloseBalls()
	{
		Ball ball = Ball.Instance;

		//ball last touched by own team or out of reach, ignore it
		if( ball.LastPlayerInPossession.Team == m_goalKeeperAI.Player.Team || !m_goalKeeperAI.Physics.IsWithinPlayerHeight( ball.Height * 0.5f ) )
		{
			return false;
		}

		bool hasBall = false;         

		// Caught when within two player radii of the keeper.
		if( ( ball.CollisionPoint - m_goalKeeperAI.Physics.CollisionPoint ).magnitude <= PlayerMovement.NormalRadius * 2f )
		{
			HasBall();
			hasBall = true;
		}		

        return hasBall;
	}

	//called when the goalkeepr has the ball (player in posession)
	private void HasBall()
	{
		Ball ball = Ball.Instance;

		if( !ball.IsOut && !GameGlobals.BallOut.BallIsInGoal )
		{
			m_goalKeeperAI.GotPass            = false;                

			ball.SetPosition( m_goalKeeperAI.Physics.CollisionPoint, true );
			if( ball.PlayerInPossession != m_goalKeeperAI.Player )
			{
				ball.AssignPlayerInPossession( m_goalKeeperAI.Player );
			}
			// The ball is hidden and set to the ground while the keeper holds it.
			ball.ShowGraphics( false );
			ball.Height = 0f;
		}
		else
		{
			if( ball.PlayerInPossession == m_goalKeeperAI.Player )
			{
				ball.ReleaseBall();
			}
		}
	}
}
