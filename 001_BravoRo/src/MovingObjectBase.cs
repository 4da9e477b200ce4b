using UnityEngine;

/// <summary>
/// Base of everything that moves on the pitch (Ball, PlayerMovement): the game's own 2D physics.
/// Position and velocity are in world units on the pitch plane; friction is a (negative)
/// deceleration along the velocity. The collision point is the position plus a collision offset
/// (height and sprite dependent) and is refreshed after every move.
/// </summary>
public class MovingObjectBase : MonoBehaviour
{
	/// <summary>
	/// Deceleration along the velocity, in units per second squared (negative).
	/// </summary>
	public float m_friction = -5f;

	/// <summary>
	/// World direction in which a unit of height displaces the drawn object and its collision point.
	/// </summary>
	public Vector2 m_heightDisplacementDir = new Vector2(-1f, 0f);

	public float m_boundingBoxWidth;

	public float m_boundingBoxHeight;

	protected Vector2 m_position = Vector2.zero;

	protected Vector2 m_velocity = Vector2.zero;

	protected float m_minVelocity;

	protected float m_radius;

	protected Vector2 m_collisionOffset = Vector2.zero;

	protected Vector2 m_spriteOffset = Vector2.zero;

	protected Rect? m_bounceRect = null;

	private Vector2 m_collisionPoint = Vector2.zero;

	public Vector2 Position
	{
		get { return m_position; }
	}

	public Vector2 Velocity
	{
		get { return m_velocity; }
		set { m_velocity = value; }
	}

	public Vector2 CollisionPoint
	{
		get { return m_collisionPoint; }
	}

	public float Friction
	{
		get { return m_friction; }
	}

	public bool DisableUpdate { get; set; }

	public Rect? BounceRect
	{
		get { return m_bounceRect; }
	}

	public Vector2 HeightDisplacementDir
	{
		get { return m_heightDisplacementDir; }
	}

	public virtual bool NotInteractable
	{
		get { return false; }
	}

	public virtual float Radius
	{
		get { return m_radius; }
		set { m_radius = value; }
	}

	protected virtual void Start()
	{
		SetupBaseMembers();
		RefreshCollisionPoint();
	}

	protected virtual void SetupBaseMembers()
	{
	}

	protected virtual void Update()
	{
		// While disabled (e.g. a networked object driven by the other side) the owner moves the
		// object through its ExternalUpdate.
		if (DisableUpdate)
		{
			return;
		}

		UpdateVelocity();
		UpdatePosition();
		RefreshCollisionPoint();
	}

	protected virtual void UpdatePosition()
	{
		m_position += m_velocity * Time.smoothDeltaTime;
	}

	protected virtual void UpdateVelocity()
	{
		if (m_velocity.magnitude <= m_minVelocity)
		{
			m_velocity = Vector2.zero;
			return;
		}

		Vector2 newVelocity = m_velocity + m_velocity.normalized * m_friction * Time.smoothDeltaTime;
		// Friction only slows down: once it would turn the object around, it stops.
		m_velocity = Vector2.Dot(newVelocity, m_velocity) > 0f ? newVelocity : Vector2.zero;
	}

	public virtual void SetPosition(Vector2 position)
	{
		m_position = position;
	}

	public void RefreshCollisionPoint()
	{
		m_collisionPoint = m_position + m_collisionOffset;
	}

	public Vector2 GetCollisionOffset()
	{
		return m_collisionOffset;
	}

	public void SetBounceRect(Rect? bounceRect)
	{
		m_bounceRect = bounceRect;
	}

	/// <summary>
	/// Gets the bounce rect placed at the current position (an empty rect without a bounce rect).
	/// </summary>
	public virtual Rect GetPositionedRect()
	{
		if (!m_bounceRect.HasValue)
		{
			return new Rect();
		}

		Rect rect = m_bounceRect.Value;
		rect.x += m_position.x;
		rect.y += m_position.y;
		return rect;
	}
}
