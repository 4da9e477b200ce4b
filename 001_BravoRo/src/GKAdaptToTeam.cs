/*
 * Goalkeeper state that falls back to TendGoal once the ball is held, out or still, and otherwise
 * tracks a loose ball inside the goal area.
 */
using UnityEngine;

public class GKAdaptToTeam : Velverix.Utilities.IState<GoalKeeperAI.EGoalKeeperState>
{
	public GoalKeeperAI m_goalKeeperAI;

	public GKAdaptToTeam( GoalKeeperAI ai )
	{
		m_goalKeeperAI = ai;
	}

	public override void StateEnter()
	{

	}

	public override void StateUpdate()
	{
		Ball ball = Ball.Instance;
		if( !ball.IsLoose || ball.IsOut || ball.Velocity.sqrMagnitude == 0 )
		{
			TriggerState( GoalKeeperAI.EGoalKeeperState.TendGoal );
			return;

		}
		else
		{
			if( m_goalKeeperAI.Goal.GoalArea.Contains( ball.CollisionPoint ) )
			{
				Vector2 target = ball.Position;
				// Keeping the keeper's own y makes the move purely sideways, following only the
				// ball's x.
				target.y = m_goalKeeperAI.Player.Physics.Position.y;
				GKTendGoal.UpdateGoalKeeperPosition( m_goalKeeperAI, ball, target, false );
			}
		}
	}
}
