using UnityEngine;

/// <summary>
/// Marker on the pitch for the human player's dribbling: it shows the dribble destination while the
/// dribbler runs there, or follows the opponent being pressed. A tap shows it at once (pre-activated)
/// until the dribble starts.
/// </summary>
public class DribbleIndicator : MonoBehaviour
{
	/// <summary>
	/// The marker is hidden once the dribbler is this close to the destination.
	/// </summary>
	public float m_reachedDistance = 0.5f;

	private Player m_player = null;
	private Player m_target = null;
	private Vector2 m_destination = Vector2.zero;
	private bool m_isActive = false;

	private void Awake()
	{
		Hide();
	}

	/// <summary>
	/// Shows the marker on the tapped point before the dribble is set.
	/// </summary>
	public void PreActivate(Vector2 position)
	{
		m_player = null;
		m_target = null;
		m_destination = position;
		Show(position);
	}

	/// <summary>
	/// Shows the dribble destination of the given dribbler.
	/// </summary>
	public void Activate(Vector2 destination, Player player)
	{
		m_player = player;
		m_target = null;
		m_destination = destination;
		Show(destination);
	}

	/// <summary>
	/// Follows the given player (the opponent being pressed).
	/// </summary>
	public void Activate(Player target)
	{
		m_player = null;
		m_target = target;
		if (target != null)
		{
			Show(target.Physics.Position);
		}
	}

	public void Deactivate()
	{
		m_player = null;
		m_target = null;
		Hide();
	}

	private void Update()
	{
		if (!m_isActive)
		{
			return;
		}

		if (m_target != null)
		{
			// Following the pressed player for as long as he holds the ball.
			if (!Ball.HasInstance || Ball.Instance.PlayerInPossession != m_target)
			{
				Deactivate();
				return;
			}
			SetPosition(m_target.Physics.Position);
		}
		else if (m_player != null)
		{
			// The destination marker goes when the dribbler loses the ball or gets there.
			if (!Ball.HasInstance || Ball.Instance.PlayerInPossession != m_player || (m_player.Physics.Position - m_destination).magnitude <= m_reachedDistance)
			{
				Deactivate();
			}
		}
	}

	private void Show(Vector2 position)
	{
		m_isActive = true;
		SetPosition(position);
		gameObject.SetActive(true);
	}

	private void Hide()
	{
		m_isActive = false;
		gameObject.SetActive(false);
	}

	private void SetPosition(Vector2 position)
	{
		Vector3 screenPosition = MathHelper.ConvertWorldPosToScreen(position);
		transform.localPosition = screenPosition;
	}
}
