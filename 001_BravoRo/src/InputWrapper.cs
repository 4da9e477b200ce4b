/*
 * Turns EasyTouch callbacks into the game's tap, double tap, hold, drag and swipe gestures,
 * published as static events. A touch start on finger 0, or a slow-moving held touch, marks a
 * stationary point. Moving m_swipeThreshold away from that point starts collecting swipe points,
 * and a drag end or swipe end turns them into EventSwipeEnd with direction, duration and curve
 * angle. Reversing against the first compass direction ends the swipe early and blocks swipe
 * handling until touch up. Only one instance is allowed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InputWrapper : MonoBehaviour
{
	public delegate void SwipeEndDelegate(Gesture gesture, Vector2 swipeStart, Vector2 swipeEnd, Vector2 swipeDirection, float swipeTime, float swipeCurveAngle);

	/// <summary>
	/// Seconds a finger-0 touch must be held before OnGotHold handles it.
	/// </summary>
	public float m_dragHoldTime = 0.15f;

	public float m_dragThreshold = 2f;

	/// <summary>
	/// World movement in one event needed before the drag distance is remeasured. Slower movement
	/// can restart the swipe instead.
	/// </summary>
	public float m_checkpointUpdateThreshold = 1f;

	/// <summary>
	/// World distance that both starts a swipe (measured from the stationary point) and bounds a
	/// tap (touch up this close to the touch start).
	/// </summary>
	public float m_swipeThreshold = 1f;

	public float m_doubleTapThreshold = 0.25f;

	private float m_dragDistance;

	private bool m_dragInitiated;

	private Vector2 m_gestureStartPosition = Vector3.zero;

	private Vector2 m_lastStationaryPosition = Vector3.zero;

	private Vector2 m_touchCurrentPosition = Vector3.zero;

	private Vector2 m_dragDirection = Vector3.zero;

	private Vector2 m_holdCheckpointPosition = Vector3.zero;

	/// <summary>
	/// Set once a stationary start point exists. m_swipeInitiated means the finger has since moved
	/// past the threshold and m_swipePoints exists.
	/// </summary>
	private bool m_swipeStarted;

	private Vector2 m_swipeEndPosition = Vector3.zero;

	private bool m_swipeInitiated;

	/// <summary>
	/// Set by a premature end and cleared only on touch up.
	/// </summary>
	private bool m_swipeTerminated;

	private static InputWrapper s_instance = null;

	/// <summary>
	/// Squared EasyTouch tolerance, compared with screen-space gesture positions in OnGotTapLong.
	/// </summary>
	private float m_stationaryToleranceSq;

	private float m_swipeStartTime;

	private List<Vector2> m_swipePoints;

	private Vector2 m_initSwipeCardinalDir = Vector2.zero;

	/// <summary>
	/// A plain field rather than an event; it receives the same list instance that collects the
	/// swipe points.
	/// </summary>
	public static Action<List<Vector2>> EventSwipeEndPositions;

	public static InputWrapper Instance
	{
		get
		{
			if (s_instance == null)
			{
				throw new UnityException("InputWrapper.cs: Missing instance!");
			}
			return s_instance;
		}
	}

	public static bool HasInstance => s_instance != null;

	private float m_lastTapTime;

	private Vector2 m_lastTapPosition = Vector2.zero;

	private void Awake()
	{
		if (s_instance != null)
		{
			throw new UnityException("InputWrapper.cs: Only one instance allowed!");
		}
		s_instance = this;
	}

	public static event Action<Gesture> EventTouchUp;

	public static event Action<Gesture, float, Vector2> EventDrag;

	public static event Action<Gesture> EventSwipeStart;

	public static event Action<Gesture> EventSwipe;

	public static event SwipeEndDelegate EventSwipeEnd;

	public static event Action<Gesture> EventTap;

	public static event Action<Gesture> EventDoubleTap;

	public static event Action<Gesture> EventHold;

	private void OnEnable()
	{
		// While TeamManager exists and the player is under AI control, nothing is subscribed. Drag
		// and swipe share one handler, and so do their end callbacks.
		if (!TeamManager.HasInstance || !TeamManager.Instance.IsPlayerUnderAIControl())
		{
			m_swipeStarted = false;
			EasyTouch.On_TouchStart += OnGotTouchStart;
			EasyTouch.On_TouchUp += OnGotTouchUp;
			EasyTouch.On_Drag += OnGotSwipe;
			EasyTouch.On_Swipe += OnGotSwipe;
			EasyTouch.On_DragEnd += OnGotSwipeEnd;
			EasyTouch.On_SwipeEnd += OnGotSwipeEnd;
			EasyTouch.On_TouchDown += OnGotHold;
			EasyTouch.On_LongTapStart += OnGotTapLong;
		}
	}

	private void OnDisable()
	{
		EasyTouch.On_TouchStart -= OnGotTouchStart;
		EasyTouch.On_TouchUp -= OnGotTouchUp;
		EasyTouch.On_Drag -= OnGotSwipe;
		EasyTouch.On_Swipe -= OnGotSwipe;
		EasyTouch.On_DragEnd -= OnGotSwipeEnd;
		EasyTouch.On_SwipeEnd -= OnGotSwipeEnd;
		EasyTouch.On_TouchDown -= OnGotHold;
		EasyTouch.On_LongTapStart -= OnGotTapLong;
		StopAllCoroutines();
	}

	private void OnGotTouchStart(Gesture gesture)
	{
		if (gesture.fingerIndex == 0)
		{
			m_holdCheckpointPosition = (m_touchCurrentPosition = (m_lastStationaryPosition = MathHelper.ConvertInputPosToWorld(gesture)));
			m_gestureStartPosition = MathHelper.ConvertInputPosToWorld(gesture);
			m_swipeStartTime = Time.time;
			m_swipeInitiated = false;
			m_swipePoints = null;
			m_swipeStarted = true;
			m_stationaryToleranceSq = EasyTouch.GetStationnaryTolerance() * EasyTouch.GetStationnaryTolerance();

			if (InputWrapper.EventSwipeStart != null)
			{
				InputWrapper.EventSwipeStart(gesture);
			}
		}
	}

	private void OnGotTouchUp(Gesture gesture)
	{
		if (InputWrapper.EventTouchUp != null)
		{
			InputWrapper.EventTouchUp(gesture);
		}
		m_swipeStarted = false;
		m_dragInitiated = false;
		// A tap needs exactly one touch. m_swipeTerminated is reset last, so the next touch can
		// swipe again.
		if (EasyTouch.GetTouchCount() == 1)
		{
			Vector2 touchUpPos = MathHelper.ConvertInputPosToWorld(gesture);
			if ((touchUpPos - m_gestureStartPosition).sqrMagnitude <= m_swipeThreshold * m_swipeThreshold)
			{
				OnGotTap(gesture, touchUpPos);
			}
		}
		m_swipeTerminated = false;
	}

	private void OnGotTapLong(Gesture gesture)
	{
		if (InputWrapper.EventHold != null && (gesture.position - gesture.startPosition).sqrMagnitude < m_stationaryToleranceSq && gesture.actionTime > GameSettings.Current.longTapTime)
		{
			InputWrapper.EventHold(gesture);
		}
	}

	private void OnGotHold(Gesture gesture)
	{
		// Finger 0 is handled only after m_dragHoldTime seconds; other fingers are handled at
		// once.
		if (!(gesture.actionTime <= m_dragHoldTime) || gesture.fingerIndex != 0)
		{
			Vector3 position = gesture.position;
			Vector2 currentWorldPos = MathHelper.ConvertInputPosToWorld(gesture);
			// The gesture is moved back by its delta to convert the previous position, then
			// restored, which gives this event's world movement.
			gesture.position -= gesture.deltaPosition;
			Vector2 previousWorldPos = MathHelper.ConvertInputPosToWorld(gesture);
			gesture.position = position;
			float frameMoveDistance = (currentWorldPos - previousWorldPos).magnitude;
			if (frameMoveDistance > m_checkpointUpdateThreshold)
			{
				m_touchCurrentPosition = currentWorldPos;
				m_dragDistance = (m_touchCurrentPosition - m_holdCheckpointPosition).magnitude;
				// Example with the defaults: moves of 1.5 and then 1.2 along one line measure 1.5
				// and then 2.7 from the checkpoint. The second exceeds 2, so the drag direction is
				// set and the checkpoint jumps to the current point.
				if (m_dragDistance > m_dragThreshold)
				{
					m_dragDirection = (m_touchCurrentPosition - m_holdCheckpointPosition).normalized;
					m_holdCheckpointPosition = m_touchCurrentPosition;
					m_dragInitiated = true;
				}
			}
			else if (!m_swipeStarted)
			{
				m_swipeStarted = true;
				m_lastStationaryPosition = currentWorldPos;
				m_swipeStartTime = Time.time;
				m_swipeInitiated = false;
				m_swipePoints = null;
				if (!m_swipeTerminated && InputWrapper.EventSwipeStart != null)
				{
					InputWrapper.EventSwipeStart(gesture);
				}
			}
			// After a drag starts, every handled event re-sends the last distance and direction
			// until touch up.
			if (m_dragInitiated && InputWrapper.EventDrag != null)
			{
				InputWrapper.EventDrag(gesture, m_dragDistance, m_dragDirection);
			}
		}
	}

	private void OnGotTap(Gesture gesture, Vector2 currentPos)
	{
		float distanceSqFromLastTap = (currentPos - m_lastTapPosition).sqrMagnitude;
		// Example: taps 0.2 s apart and 4 units apart (16 squared, within 20) make a double tap
		// under the default 0.25 s threshold. Zeroing m_lastTapTime makes a third tap a single
		// tap.
		bool isNearLastTap = distanceSqFromLastTap <= 20f;
		if (isNearLastTap && Time.time - m_lastTapTime < m_doubleTapThreshold)
		{
			m_lastTapTime = 0f;
			if (InputWrapper.EventDoubleTap != null)
			{
				InputWrapper.EventDoubleTap(gesture);
			}
		}
		else
		{
			if (InputWrapper.EventTap != null)
			{
				InputWrapper.EventTap(gesture);
			}
			m_lastTapTime = Time.time;
		}
		m_lastTapPosition = currentPos;
	}

	private void OnGotSwipe(Gesture gesture)
	{
		if (m_swipeTerminated)
		{
			return;
		}
		Vector2 currentPos = MathHelper.ConvertInputPosToWorld(gesture);
		if (!m_swipeInitiated)
		{
			// The stationary point becomes the first swipe point, and its compass direction
			// becomes the reference.
			if ((currentPos - m_lastStationaryPosition).sqrMagnitude >= m_swipeThreshold * m_swipeThreshold)
			{
				m_swipeInitiated = true;
				m_swipePoints = new List<Vector2>();
				m_swipePoints.Add(m_lastStationaryPosition);
				m_initSwipeCardinalDir = MathHelper.DetermineCompassDirection((currentPos - m_lastStationaryPosition).normalized);
			}
			else
			{
				return;
			}
		}

		Vector2 direction = (currentPos - m_lastStationaryPosition).normalized;

		// Directions are measured from the stationary point, so the swipe ends only once the
		// finger is behind the start along the reference. Example: reference (1,0) with the finger
		// at (-0.5,3) from the start gives a negative dot product.
		if (m_swipePoints.Count > 1 && Vector2.Dot(m_initSwipeCardinalDir, direction) < 0f)
		{
			OnGotSwipePrematureEnd(gesture);
		}
		else
		{
			m_swipePoints.Add(currentPos);
			if (InputWrapper.EventSwipe != null)
			{
				InputWrapper.EventSwipe(gesture);
			}
		}
	}

	private void OnGotSwipeEnd(Gesture gesture)
	{
		if (m_swipeTerminated)
		{
			return;
		}
		// A touch that never passed the swipe threshold ends without any swipe event.
		if (!m_swipeInitiated)
		{
			Debug.Log("Swipe too weak");
			return;
		}
		m_swipeStarted = false;
		m_swipeEndPosition = MathHelper.ConvertInputPosToWorld(gesture);
		m_swipePoints.Add(m_swipeEndPosition);
		if (EventSwipeEndPositions != null)
		{
			EventSwipeEndPositions(m_swipePoints);
		}
		float swipeTime = Time.time - m_swipeStartTime;
		Vector2 swipeVector;
		float swipeCurveAngle = CalculateSwipeCurveAngle(m_swipePoints, out swipeVector);
		if (InputWrapper.EventSwipeEnd != null)
		{
			// The start passed on is the stationary point, but the direction is the bend-adjusted
			// vector.
			InputWrapper.EventSwipeEnd(gesture, m_lastStationaryPosition, m_swipeEndPosition, swipeVector.normalized, swipeTime, swipeCurveAngle);
		}
	}

	private void OnGotSwipePrematureEnd(Gesture gesture)
	{
		// The swipe ends normally first. Setting the flags afterwards makes later swipe events
		// from the same touch return at once.
		OnGotSwipeEnd(gesture);
		m_swipeInitiated = false;
		m_swipeTerminated = true;
	}

	/// <summary>
	/// The bend is the point farthest from the chord between the first and last points. Example:
	/// start (0,0), end (10,0), bend (5,2); both legs are about 21.8 degrees off the chord, so the
	/// result is 21.8 with the first leg's sign. swipeVector then becomes (7.5,1), the vector to
	/// the midpoint of bend-to-end.
	/// </summary>
	private float CalculateSwipeCurveAngle(List<Vector2> swipePoints, out Vector2 swipeVector)
	{
		// The bend starts at the swipe's start, on the chord, not at Vector2.zero: a straight swipe has no
		// point off the chord and kept the pitch origin as its bend, so its shot flew off the pitch.
		Vector2 bendPoint = swipePoints[0];
		float maxDistance = 0f;
		float distance = 0f;
		Vector2 swipeStart = swipePoints[0];
		Vector2 swipeEnd = swipePoints[swipePoints.Count - 1];
		
		for (int i = 0; i < swipePoints.Count; i++)
		{
			Vector2 p = swipePoints[i];
			distance = MathHelper.PointDistanceToLine(swipeStart, swipeEnd, p);
			if (distance > maxDistance)
			{
				bendPoint = swipePoints[i];
				maxDistance = distance;
			}
		}

		swipeVector = swipeEnd - swipeStart;
		Vector2 startToBend = bendPoint - swipeStart;
		Vector2 bendToEnd = swipeEnd - bendPoint;
		float firstLegAngle = MathHelper.AngleSigned(swipeVector, startToBend, Vector3.forward) * Mathf.Rad2Deg;
		float secondLegAngle = MathHelper.AngleSigned(swipeVector, bendToEnd, Vector3.forward) * Mathf.Rad2Deg;
		float curveAngle = (Math.Abs(firstLegAngle) + Math.Abs(secondLegAngle)) * 0.5f * Mathf.Sign(firstLegAngle);
		Vector2 bendLegMidpoint = bendPoint + (swipeEnd - bendPoint) * 0.5f;
		swipeVector = bendLegMidpoint - swipeStart;
		return curveAngle;
	}
}
