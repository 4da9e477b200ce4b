/*
 * Draws a swipe trail that follows InputWrapper's swipe events. A trail is spawned hidden when
 * ShowTrailCheck allows it and is revealed when its first point is added. It stops being tracked
 * at swipe end or touch up, and a touch up before any point was added destroys the never-shown
 * trail. World positions from the input are converted to screen positions before the trail object
 * is moved.
 */
using UnityEngine;

public class InputUI : MonoBehaviour
{
	public GameObject m_swipeTrailPrefab;

	/// <summary>
	/// Level time of the latest trail spawn; the trail is still hidden at that moment.
	/// </summary>
	public static float lastShowTime { get; private set; }

	private GameObject m_currentTrail;

	private TrailRenderer m_currentTrailRenderer;

	private bool m_isVisible;

	private Color m_trailMaterialColor = Color.white;

	private int m_trailIndex = -1;

	private Vector2 m_swipeStart = Vector2.zero;

	private void OnEnable()
	{
		InputWrapper.EventSwipeStart += OnSwipeStart;
		InputWrapper.EventSwipe += OnSwipe;
		InputWrapper.EventSwipeEnd += OnSwipeEnd;
		InputWrapper.EventTouchUp += OnGotTouchUp;
	}

	private void OnDisable()
	{
		InputWrapper.EventSwipeStart -= OnSwipeStart;
		InputWrapper.EventSwipe -= OnSwipe;
		InputWrapper.EventSwipeEnd -= OnSwipeEnd;
		InputWrapper.EventTouchUp -= OnGotTouchUp;
	}

	private void OnSwipeStart(Gesture gesture)
	{
		m_swipeStart = MathHelper.ConvertInputPosToWorld(gesture);
		if (m_currentTrail == null && ShowTrailCheck())
		{
			SpawnTrail(m_swipeStart);
		}
	}

	private void OnSwipe(Gesture gesture)
	{
		// If the check failed at swipe start, each swipe update retries it. On success the trail
		// is spawned at the remembered start point so it begins there.
		if (m_currentTrail == null)
		{
			if (ShowTrailCheck())
			{
				Vector2 trailPoint = MathHelper.ConvertInputPosToWorld(gesture);
				SpawnTrail(m_swipeStart);
				AddTrailPoint(trailPoint);
			}
		}
		else
		{
			AddTrailPoint(MathHelper.ConvertInputPosToWorld(gesture));
		}
	}

	private bool ShowTrailCheck()
	{
		if (!TeamManager.HasInstance || !PlayerController.HasInstance || PlayerController.Instance.InputTimer == null)
		{
			return false;
		}
		InputTimer.EActionType lastActionTaken = PlayerController.Instance.InputTimer.LastActionTaken;
		// No trail is drawn while aftertouch is possible after the PC team's own corner or shot.
		bool flag = Ball.Instance.WasLastPossessionPCTeam && (lastActionTaken == InputTimer.EActionType.CornerKick || lastActionTaken == InputTimer.EActionType.Shot);
		if (Ball.Instance.CanApplyAftertouch && flag)
		{
			return false;
		}
		// Otherwise a trail needs either a PC player in possession or a loose ball that the
		// opposing team has no receiver for.
		return (Ball.Instance.PlayerInPossession != null && Ball.Instance.PlayerInPossession.IsPCPlayer) || (Ball.Instance.IsLoose && TeamManager.Instance.GetOpposingTeam(TeamManager.Instance.PlayerControlledTeam).Receiver == null);
	}

	private void OnSwipeEnd(Gesture gesture, Vector2 swipeStart, Vector2 swipeEnd, Vector2 swipeDirection, float swipeTime, float swipeCurveAngle)
	{
		AddTrailPoint(swipeEnd);
		// Finished trails are not destroyed here; they remain children of this object.
		m_currentTrail = null;
		m_currentTrailRenderer = null;
	}

	private void OnGotTouchUp(Gesture gesture)
	{
		if ((bool)m_currentTrail)
		{
			if (!m_isVisible)
			{
				Object.Destroy(m_currentTrail.gameObject);
			}
			m_currentTrail = null;
			m_currentTrailRenderer = null;
		}
	}

	private void SpawnTrail(Vector2 startPoint)
	{
		Vector2 screenPoint = MathHelper.ConvertWorldPosToScreen(startPoint);
		m_currentTrail = Object.Instantiate(m_swipeTrailPrefab, screenPoint, Quaternion.identity);
		m_currentTrail.transform.parent = base.transform;
		m_currentTrailRenderer = m_currentTrail.GetComponent<TrailRenderer>();
		// The original tint is saved so ShowTrail can restore it after HideTrail has set it to
		// clear.
		m_trailMaterialColor = m_currentTrailRenderer.material.GetColor("_TintColor");
		HideTrail();
		lastShowTime = Time.timeSinceLevelLoad;
	}

	private void AddTrailPoint(Vector2 trailPoint)
	{
		if ((bool)m_currentTrail)
		{
			Vector2 position = MathHelper.ConvertWorldPosToScreen(trailPoint);
			m_currentTrail.transform.position = position;
			if (!m_isVisible)
			{
				ShowTrail();
			}
		}
	}

	private void HideTrail()
	{
		m_isVisible = false;
		m_currentTrailRenderer.material.SetColor("_TintColor", Color.clear);
	}

	private void ShowTrail()
	{
		m_isVisible = true;
		m_currentTrailRenderer.material.SetColor("_TintColor", m_trailMaterialColor);
	}
}
