using UnityEngine;

/// <summary>
/// One goal of the pitch: its goal line centre, areas, penalty spot and frame, in world units. The
/// left goal lies on y = 0 and faces up the pitch, the right goal on the far end faces down.
/// </summary>
public class Goal
{
	private PitchInfo m_info;
	private bool m_isLeftGoal;
	private Vector2 m_goalLineCenterPoint;
	private Vector2 m_reflectNormal;
	private Vector2 m_penaltySpot;
	private Rect m_goalArea;
	private Rect m_penaltyArea;
	private Rect m_gkDiveReadyArea;
	private Rect m_goalFrame;

	public Goal(Pitch pitch, bool isLeftGoal)
	{
		Rect bounds = pitch.Bounds;
		m_info = pitch.Info;
		m_isLeftGoal = isLeftGoal;

		float lineY = isLeftGoal ? bounds.yMin : bounds.yMax;
		// Points from the goal line into the pitch.
		float inward = isLeftGoal ? 1f : -1f;

		m_goalLineCenterPoint = new Vector2(bounds.center.x, lineY);
		m_reflectNormal = new Vector2(0f, inward);
		m_penaltySpot = m_goalLineCenterPoint + m_reflectNormal * pitch.m_penaltySpotDistance;
		m_goalArea = CreateArea(pitch.m_goalAreaWidth, pitch.m_goalAreaDepth);
		m_penaltyArea = CreateArea(pitch.m_penaltyAreaWidth, pitch.m_penaltyAreaDepth);
		// The keeper gets ready to dive for balls heading into the zone in front of the goal area.
		m_gkDiveReadyArea = CreateArea(pitch.m_goalAreaWidth + 8f, pitch.m_goalAreaDepth * 2f);

		// The frame spans the goal mouth and the net behind the goal line, relative to the goal line centre.
		m_goalFrame = new Rect(-m_info.goalWidth * 0.5f, isLeftGoal ? -m_info.goalDepth : 0f, m_info.goalWidth, m_info.goalDepth);
	}

	private Rect CreateArea(float width, float depth)
	{
		float y = m_isLeftGoal ? m_goalLineCenterPoint.y : m_goalLineCenterPoint.y - depth;
		return new Rect(m_goalLineCenterPoint.x - width * 0.5f, y, width, depth);
	}

	public Vector2 GoalLineCenterPoint { get { return m_goalLineCenterPoint; } }

	/// <summary>
	/// Normal of the goal line, pointing from the goal into the pitch.
	/// </summary>
	public Vector2 ReflectNormal { get { return m_reflectNormal; } }
	public Vector2 PenaltySpot { get { return m_penaltySpot; } }
	public Rect GoalArea { get { return m_goalArea; } }
	public Rect PenaltyArea { get { return m_penaltyArea; } }
	public Rect GKDiveReadyArea { get { return m_gkDiveReadyArea; } }
	public Rect GoalFrame { get { return m_goalFrame; } }
	public float GoalHeight { get { return m_info.goalHeight; } }

	public Rect PositionedGoalFrame
	{
		get
		{
			Rect frame = m_goalFrame;
			frame.x += m_goalLineCenterPoint.x;
			frame.y += m_goalLineCenterPoint.y;
			return frame;
		}
	}

	/// <summary>
	/// Distance of a point behind the goal line (positive outside the pitch).
	/// </summary>
	private float DistanceBehindGoalLine(Vector2 point)
	{
		return Vector2.Dot(m_goalLineCenterPoint - point, m_reflectNormal);
	}

	/// <summary>
	/// Checks the ball against this goal.
	/// </summary>
	/// <param name="ball">The ball.</param>
	/// <param name="positionOnly">When true only the ball's position counts; otherwise the ball must also be moving into the goal.</param>
	/// <param name="hitPost">True when the ball hit a post or the crossbar.</param>
	/// <param name="closeCall">True when the ball went over the goal line just wide of or over the goal.</param>
	/// <param name="newDirection">The ball's velocity after hitting the post or crossbar.</param>
	/// <param name="travellingTowardsGoal">True when the ball moves towards this goal's line.</param>
	/// <returns>True when the whole ball is over the goal line between the posts and under the crossbar.</returns>
	public bool CheckGoal(Ball ball, bool positionOnly, out bool hitPost, out bool closeCall, out Vector3 newDirection, out bool travellingTowardsGoal)
	{
		hitPost = false;
		closeCall = false;

		Vector2 position = ball.Position;
		Vector2 velocity = ball.Velocity;
		float radius = ball.Radius;
		float height = ball.Height;
		float halfWidth = m_info.goalWidth * 0.5f;
		float postRadius = m_info.goalPostRadius;

		newDirection = new Vector3(velocity.x, velocity.y, ball.ZVelocity);
		travellingTowardsGoal = Vector2.Dot(velocity, m_reflectNormal) < 0f;

		// Posts: the ball bounces off when it touches one of them while moving towards it.
		if (height < m_info.goalHeight + radius)
		{
			for (int side = -1; side <= 1; side += 2)
			{
				Vector2 post = m_goalLineCenterPoint + new Vector2(side * halfWidth, 0f);
				Vector2 toBall = position - post;
				if (toBall.magnitude < postRadius + radius && Vector2.Dot(velocity, toBall) < 0f)
				{
					Vector2 reflected = Vector2.Reflect(velocity, toBall.normalized);
					newDirection = new Vector3(reflected.x, reflected.y, ball.ZVelocity);
					hitPost = true;
					return false;
				}
			}
		}

		float behindLine = DistanceBehindGoalLine(position);
		float sideOffset = Mathf.Abs(position.x - m_goalLineCenterPoint.x);
		bool betweenPosts = sideOffset < halfWidth - postRadius;
		float barHeight = m_info.goalHeight - postRadius * 2f;

		// Crossbar: a ball on the goal line at the height of the bar bounces back into the pitch.
		if (travellingTowardsGoal && betweenPosts && Mathf.Abs(behindLine) <= radius && height >= barHeight - radius && height <= m_info.goalHeight + radius)
		{
			Vector2 reflected = Vector2.Reflect(velocity, m_reflectNormal);
			newDirection = new Vector3(reflected.x, reflected.y, -ball.ZVelocity);
			hitPost = true;
			return false;
		}

		if (behindLine <= radius)
		{
			return false;
		}

		if (betweenPosts && height < barHeight - radius)
		{
			// Unless only the position counts, the ball must be going into the goal.
			return positionOnly || travellingTowardsGoal;
		}

		closeCall = sideOffset < halfWidth + 2f && height < m_info.goalHeight + 1.5f;
		return false;
	}
}
