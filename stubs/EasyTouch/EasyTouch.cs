// Stand-in for EasyTouch 3.x (Hedgehog Team): EasyTouch, which turns the fingers' touches into touch, tap, long-tap, drag and swipe events.
using UnityEngine;

public class EasyTouch : MonoBehaviour
{
    public delegate void TouchStartHandler(Gesture gesture);
    public delegate void TouchDownHandler(Gesture gesture);
    public delegate void TouchUpHandler(Gesture gesture);
    public delegate void SimpleTapHandler(Gesture gesture);
    public delegate void LongTapStartHandler(Gesture gesture);
    public delegate void DragHandler(Gesture gesture);
    public delegate void DragEndHandler(Gesture gesture);
    public delegate void SwipeHandler(Gesture gesture);
    public delegate void SwipeEndHandler(Gesture gesture);

    public static event TouchStartHandler On_TouchStart;
    public static event TouchDownHandler On_TouchDown;
    public static event TouchUpHandler On_TouchUp;
    public static event SimpleTapHandler On_SimpleTap;
    public static event LongTapStartHandler On_LongTapStart;
    public static event DragHandler On_Drag;
    public static event DragEndHandler On_DragEnd;
    public static event SwipeHandler On_Swipe;
    public static event SwipeEndHandler On_SwipeEnd;

    public static EasyTouch instance;

    public bool enable = true;
    public float StationnaryTolerance = 25f;
    public float longTapTime = 1f;
    public float doubleTapTime = 0.3f;

    private const int MaxFingers = 10;

    private enum EGestureType
    {
        None,
        Tap,
        LongTap,
        Drag,
        Swipe
    }

    private class Finger
    {
        public Vector2 startPosition;
        public Vector2 position;
        public Vector2 deltaPosition;
        public float startTime;
        public EGestureType gesture;
        public GameObject pickObject;
        public bool ended;
    }

    // What the device reports, fed by FeedTouch: whether each finger is down, where, and a pending release.
    private static readonly bool[] s_fedDown = new bool[MaxFingers];
    private static readonly bool[] s_fedUp = new bool[MaxFingers];
    private static readonly Vector2[] s_fedPosition = new Vector2[MaxFingers];

    private readonly Finger[] m_fingers = new Finger[MaxFingers];
    private int m_touchCount;
    private float m_lastTapTime = float.NegativeInfinity;

    /// <summary>
    /// Plays the device's part: finger <paramref name="finger"/> is down at (or moved to) the screen
    /// position, or lifted there. The state holds until fed again; EasyTouch reads it once per frame,
    /// so a touch needs a frame between its down and its up (a down and up fed before one frame are
    /// played over two frames). The mouse position follows finger 0, as Unity's touch simulation does.
    /// </summary>
    public static void FeedTouch(int finger, Vector2 screenPosition, bool down)
    {
        s_fedPosition[finger] = screenPosition;
        if (down)
        {
            s_fedDown[finger] = true;
            s_fedUp[finger] = false;
        }
        else if (s_fedDown[finger])
        {
            s_fedDown[finger] = false;
            s_fedUp[finger] = true;
        }
        if (finger == 0)
        {
            Input.mousePosition = screenPosition;
        }
    }

    public static float GetStationnaryTolerance()
    {
        return instance.StationnaryTolerance;
    }

    public static int GetTouchCount()
    {
        return instance != null ? instance.m_touchCount : 0;
    }

    /// <summary>
    /// Drops the touches in progress without ending them; a finger still down starts anew.
    /// </summary>
    public void ResetTouches()
    {
        for (int i = 0; i < MaxFingers; i++)
        {
            m_fingers[i] = null;
            s_fedUp[i] = false;
        }
    }

    // A new EasyTouch starts with no finger on the screen.
    private void Awake()
    {
        instance = this;
        for (int i = 0; i < MaxFingers; i++)
        {
            s_fedDown[i] = false;
            s_fedUp[i] = false;
        }
    }

    private void Update()
    {
        if (!enable)
        {
            // Touches made while disabled are not seen; a finger still down starts anew once enabled.
            ResetTouches();
            m_touchCount = 0;
            return;
        }
        m_touchCount = 0;
        for (int i = 0; i < MaxFingers; i++)
        {
            Finger finger = m_fingers[i];
            if (finger == null && (s_fedDown[i] || s_fedUp[i]))
            {
                finger = m_fingers[i] = new Finger();
                finger.position = finger.startPosition = s_fedPosition[i];
            }
            else if (finger != null)
            {
                finger.ended = s_fedUp[i] || !s_fedDown[i];
                finger.deltaPosition = s_fedPosition[i] - finger.position;
                finger.position = s_fedPosition[i];
                s_fedUp[i] &= !finger.ended;
            }
            if (finger != null)
            {
                m_touchCount++;
            }
        }
        for (int i = 0; i < MaxFingers; i++)
        {
            if (m_fingers[i] != null)
            {
                OneFinger(i);
            }
        }
    }

    /// <summary>
    /// EasyTouch's one-finger rules: a touch starts as a tap; held still beyond longTapTime it is a
    /// long tap; moved beyond the stationary tolerance it becomes a drag (something picked) or a
    /// swipe. Released, a tap gives SimpleTap (not for the second tap within doubleTapTime, which
    /// EasyTouch reports as a double tap), a drag or swipe gives its end with the swipe data.
    /// </summary>
    private void OneFinger(int index)
    {
        Finger finger = m_fingers[index];
        float now = Time.realtimeSinceStartup;
        if (finger.gesture == EGestureType.None)
        {
            finger.gesture = EGestureType.Tap;
            finger.startTime = now;
            finger.startPosition = finger.position;
            finger.pickObject = PickObject(finger.position);
            if (On_TouchStart != null)
            {
                On_TouchStart(CreateGesture(index, finger, 0f));
            }
        }
        float actionTime = now - finger.startTime;
        bool inTolerance = (finger.position - finger.startPosition).sqrMagnitude <= StationnaryTolerance * StationnaryTolerance;
        if (!finger.ended)
        {
            if (finger.gesture == EGestureType.Tap && finger.deltaPosition == Vector2.zero && actionTime >= longTapTime)
            {
                finger.gesture = EGestureType.LongTap;
                if (On_LongTapStart != null)
                {
                    On_LongTapStart(CreateGesture(index, finger, actionTime));
                }
            }
            if ((finger.gesture == EGestureType.Tap || finger.gesture == EGestureType.LongTap) && !inTolerance)
            {
                finger.gesture = finger.gesture == EGestureType.LongTap ? EGestureType.None
                    : (finger.pickObject != null ? EGestureType.Drag : EGestureType.Swipe);
            }
            if (finger.gesture == EGestureType.Drag)
            {
                if (On_Drag != null)
                {
                    On_Drag(CreateGesture(index, finger, actionTime));
                }
            }
            else if (finger.gesture == EGestureType.Swipe)
            {
                if (On_Swipe != null)
                {
                    On_Swipe(CreateGesture(index, finger, actionTime));
                }
            }
            if (On_TouchDown != null)
            {
                On_TouchDown(CreateGesture(index, finger, actionTime));
            }
            return;
        }
        if (finger.gesture == EGestureType.Tap)
        {
            bool secondTap = now - m_lastTapTime <= doubleTapTime;
            m_lastTapTime = secondTap ? float.NegativeInfinity : now;
            if (!secondTap && On_SimpleTap != null)
            {
                On_SimpleTap(CreateGesture(index, finger, actionTime));
            }
        }
        else if (finger.gesture == EGestureType.Drag || finger.gesture == EGestureType.Swipe)
        {
            Gesture gesture = CreateGesture(index, finger, actionTime);
            gesture.swipeVector = finger.position - finger.startPosition;
            gesture.swipeLength = gesture.swipeVector.magnitude;
            gesture.swipe = GetSwipe(gesture.swipeVector);
            if (finger.gesture == EGestureType.Drag)
            {
                if (On_DragEnd != null)
                {
                    On_DragEnd(gesture);
                }
            }
            else if (On_SwipeEnd != null)
            {
                On_SwipeEnd(gesture);
            }
        }
        if (On_TouchUp != null)
        {
            On_TouchUp(CreateGesture(index, finger, actionTime));
        }
        m_fingers[index] = null;
    }

    private Gesture CreateGesture(int index, Finger finger, float actionTime)
    {
        Gesture gesture = new Gesture();
        gesture.fingerIndex = index;
        gesture.touchCount = m_touchCount;
        gesture.startPosition = finger.startPosition;
        gesture.position = finger.position;
        gesture.deltaPosition = finger.deltaPosition;
        gesture.actionTime = actionTime;
        gesture.deltaTime = Time.unscaledDeltaTime;
        gesture.pickObject = finger.pickObject;
        return gesture;
    }

    private static SwipeType GetSwipe(Vector2 swipe)
    {
        if (swipe == Vector2.zero)
        {
            return SwipeType.None;
        }
        Vector2 direction = swipe.normalized;
        if (Mathf.Abs(direction.x) >= 0.85f)
        {
            return direction.x > 0f ? SwipeType.Right : SwipeType.Left;
        }
        if (Mathf.Abs(direction.y) >= 0.85f)
        {
            return direction.y > 0f ? SwipeType.Up : SwipeType.Down;
        }
        return SwipeType.Other;
    }

    // The nearest collider under the screen point, through the main camera (whose rays run along +z).
    private static GameObject PickObject(Vector2 screenPosition)
    {
        Camera camera = Camera.main;
        if (camera == null)
        {
            return null;
        }
        GameObject picked = null;
        float depth = float.MaxValue;
        foreach (RaycastHit hit in Physics.RaycastAll(camera.ScreenPointToRay(screenPosition)))
        {
            Bounds bounds = hit.collider.bounds;
            if (bounds.center.z - bounds.size.z * 0.5f < depth)
            {
                depth = bounds.center.z - bounds.size.z * 0.5f;
                picked = hit.collider.gameObject;
            }
        }
        return picked;
    }
}
