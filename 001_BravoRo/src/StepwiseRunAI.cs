/*
 * Walks a player through a queue of waypoints. Setup takes the first as the target and queues the
 * rest, optionally followed by the player's current desired position. Run moves toward the target
 * on each call and, on arrival, either advances to the next waypoint or, in step-through mode,
 * returns false so the caller can advance with SetNextWayPoint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves a player along a path of points to a target position
/// </summary>
public class StepwiseRunAI : TemporaryPlayerAI
{
	private Queue<Vector2> m_waypoints;
	private bool m_stepThroughWayPoints;

	public bool ShouldStepThrough{
		get { return m_stepThroughWayPoints; }
		set { m_stepThroughWayPoints = value; }
	}

	public virtual void Setup( Player player, Vector2[] waypoints, bool playerControlledTeam = false, bool appendDesiredPosition = false, bool stepThroughWayPoints = false )
	{
		m_stepThroughWayPoints = stepThroughWayPoints;
		m_waypoints = new Queue<Vector2>(waypoints);
		// Dequeue throws on an empty queue, so at least one waypoint is required.
		base.Setup(player, m_waypoints.Dequeue());

		if( appendDesiredPosition )
		{
			m_waypoints.Enqueue( m_player.Physics.CurrentDesiredPosition );
		}
	}

	public virtual void SetNewPath( Vector2[] waypoints, bool appendDesiredPosition )
	{
		m_waypoints = new Queue<Vector2>(waypoints);
		
		if( appendDesiredPosition )
		{
			m_waypoints.Enqueue( m_player.Physics.CurrentDesiredPosition );
		}
	}

	public override bool Run()
	{
		if( !gameObject.activeSelf )
			return false;
		if( GameMode.IsMultiplayer() && !m_player.Physics.enabled )
			m_player.Physics.enabled = true;
		// A NotInteractable player counts as still moving, so Run keeps returning true.
		if( !m_player.Physics.NotInteractable && !m_player.Physics.Move( m_targetPosition - m_player.Physics.CollisionPoint ) )
		{
			if( m_waypoints.Count == 0 )
				return false;
			if( m_stepThroughWayPoints == false )
			    SetNextWayPoint();
			else if( m_stepThroughWayPoints == true )
				return false;
		}
		return true;
	}
    
    public void SetNextWayPoint()
    {
        if( m_waypoints.Count > 0 )
            SetTargetPosition( m_waypoints.Dequeue() );
    }
}
