/*
 * Goalkeeper state that each update only runs the keeper toward the desired position last set on
 * its movement.
 */
using UnityEngine;
using Velverix.Utilities;

public class GKFollowDesired : IState<GoalKeeperAI.EGoalKeeperState> 
{
    public GoalKeeperAI m_goalKeeperAI;

	public GKFollowDesired(GoalKeeperAI ai)
    {
        m_goalKeeperAI = ai;
    }

    //--------------------------------------------------------------------------
    public override void StateUpdate()
    {
        m_goalKeeperAI.Physics.RunTowardsDesiredPosition();
    }
}
