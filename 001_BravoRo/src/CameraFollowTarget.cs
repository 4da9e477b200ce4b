using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Velverix.Utilities;

/// <summary>
/// This class represents the controller for the 2D camera system which displays the match, 
/// this system allows arbitrary aspect ratios and follows a target gameobject on screen.
/// </summary>
public class CameraFollowTarget : MonoBehaviour
{
    //the speed factors modifier when zooming out to the arena view
    public float m_arenaZoom = 0.01f;

    //flag that states if content is asymmetrically laid out
    //for example the control prompts or cards in the card selection screen
    public bool m_nonSymetricContent = false;

    public bool m_useBallFocus = true;

    public int m_overrideZoomIndex = -1;

    //the camera component attached to this camera instance
    private tk2dCamera m_camera;

    //the transform the camera should follow
    private Transform m_targetTransform;

    //the current bounds in which the camera can be displayed
    private Rect m_currentCameraBounds = new Rect();

    //the farest out point the camera can be displayed
    private Rect m_completeBoundingBox = new Rect();

    //the bounding box of the pitch
    private Rect m_pitchBoundingBox = new Rect();

    //the bounding box of the pitch when the top portion is at the border of the view
    //(this matches the throw in offset)
    private Rect m_pitchToppedBoundingBox = new Rect();

    //the calculated position the camera should move towards
    private Vector3 m_newCameraPosition = Vector3.zero;

    //the minimal point the camera can move
    private Vector2 m_targetPosMin = Vector2.zero;

    //the maximal point the camera can move
    private Vector2 m_targetPosMax = Vector2.zero;

    //settings of the gamemode (arcade, sim-lite)
    private GameSettings.CameraZoom m_zoom;

    /// the currently applied zoom level
    private float m_currentCameraZoom = 2f;

    //the zoom value the camera is growing or shrinking to
    private float m_desiredZoom = 1f;

    //the last frames zoom level, this is used in case the new zoom level went out of bounds
    private float m_lastFrameZoom;

    //the speed the camera uses to zoom
    private float m_cameraZoomSpeed = 1f;

    //flag that tells us if the zoom level should actually be changed this frame
    private bool m_shouldZoom;

    //if this is set to a value the camera calculates the movement within this frame,
    //otherwise the camera will stop
    private Rect? m_calculationRect;

    //the position the camera is tracking
    private Vector3 m_targetPosition = Vector3.zero;

    //checks if the camera is currently at the target position
    private bool m_isAtTargetPosition;

    public bool IsAtTargetPosition
    {
        get
        {
            return m_isAtTargetPosition;
        }
    }

    public bool IsZooming
    {
        get
        {
            return m_shouldZoom;
        }
    }

    //see if the initialize function has been called
    private bool m_initialized;

    //flag that tells us if the zoom-level has been reached
    private bool m_zoomReached;

    //the scale that will determine the speed of the camera movement
    private float m_smoothSpeedScale = 1f;

    //flag that states if the state just changed to arena view state
    //this causes the camera to move instantly with no smoothing - used when kick in starts
    //(only when scrolling)
    private bool m_instantArenaZoom;

    //the running routine that zooms out once the arena target position is reached
    private Coroutine m_arenaZoomRoutine;

    //flag that states that the top part of the camera is offset upwards with the pitch top bounds
    //(this flag is only used for throw in offsets, not used for AI substitution)
    private bool m_offsetActive;

    //flag that states that the current x top portion offset is due to throw in and should not be
    //mixed with substitution offset calculation. 
    private bool m_offsetFromThrowIn;

    /// <summary>
    /// Camera States
    /// </summary>
    private enum EState
    {
        FollowAction = 0,
        ArenaView,
        PenaltyView,
        GoalAction
    };

    /// <summary>
    /// State Machine for the camera
    /// The camera can be in 4 different states:
    /// FollowAction: the camera follows the ball and reacts to certain action in the game
    /// ArenaView: the camerapans to a view where the whole pitch is visible
    /// PenaltyView: the camera pans towards a spot position inside the penalty box
    /// GoalAction: the camera zooms in on a goal when a goal is scored
    /// </summary>
    private StateMachine<EState> m_stateMachine = new StateMachine<EState>();
    
    /// <summary>
    /// retrieve the transform's position the camera is tracking
    /// </summary>
    public Transform TargetTransform
    {
        get
        {
            return m_targetTransform;
        }

        set
        {
            m_targetTransform = value;
        }
    }

    /// <summary>
    /// Retrieve the bounds in which the camera can be displayed
    /// </summary>
    public Rect CameraBounds
    {
        get
        {
            return m_currentCameraBounds;
        }
    }

    /// <summary>
    /// Unity awake
    /// </summary>
    private void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// Unity late update
    /// </summary>
    private void LateUpdate()
    {
        // LateUpdate runs after objects have moved, so the camera follows this frame's positions;
        // nothing runs until initialization has finished.
        if (!m_initialized)
            return;

        //reset camera matrix to base values
        m_camera.UpdateCameraMatrix();

        //update zoom level for this frame
        UpdateZoom();

        //reset camera matrix to updated position
        m_camera.UpdateCameraMatrix();

        //update camera position and movement
        UpdateCameraMovement();

        //update the state machine
        m_stateMachine.Update();
    }

    /// <summary>
    /// Update the zoom data, use this function if you want to toggle between zoom levels in
    /// an options menu.
    /// </summary>
    /// <param name="doUpdate"></param>
    public void RefreshZoomData(bool doUpdate = true)
    {
        // Re-read on every call so that a changed option or override index takes effect; an index
        // of -1 is passed through unchanged.
        m_zoom = GameSettings.Current.GetCameraZoom(m_overrideZoomIndex);

        if (doUpdate)
        {
            if (Ball.HasInstance && Mathf.Abs(GameGlobals.Pitch.CenterPoint.y - 
                Ball.Instance.Position.y) > 20)
            {
                // The extra zoom is added rather than multiplied: with a base zoom of 1.5 and a
                // focus scale of 1.2 the target becomes 1.7.
                Zoom(m_zoom.zoom + (GameSettings.Current.cameraBallFocusZoomScale - 1f), true);
            }
            else
            {   
                Zoom(m_zoom.zoom, true);
            }
        }
    }

    /// <summary>
    /// Initialze the camera, the initialize function waits until the game settings
    /// are defined to zoom the camera correctly to the pitch and to load all camera parameters
    /// initialization that rely on the game settings
    /// </summary>
    public void Initialize()
    {
        if (m_initialized)
            return;

        // Setup is deferred until the game settings are valid, so m_initialized stays false and
        // LateUpdate does nothing for those frames.
        StartCoroutine(
            InitializeWaitRoutine(
                () =>
                {
                    //get the camera script from this gameobject
                    m_camera = GetComponent<tk2dCamera>();
                    m_currentCameraZoom = m_camera.ZoomFactor;

                    //state machine
                    m_stateMachine.AddState(EState.FollowAction, FollowActionEnter,
                                                FollowActionUpdate, FollowActionExit);
                    m_stateMachine.AddState(EState.ArenaView, ArenaViewEnter,
                                                ArenaViewUpdate, ArenaViewExit);
                    m_stateMachine.AddState(EState.PenaltyView, PenaltyViewEnter,
                                                PenaltyViewUpdate, PenaltyViewExit);
                    m_stateMachine.AddState(EState.GoalAction, GoalActionEnter,
                                                GoalActionUpdate, GoalActionExit);

                    //retrieve the camera values
                    RefreshZoomData(false);

                    //instantly place camera in center of the content
                    Vector3 tempPos = transform.position;
                    tempPos.x = tempPos.y = 0f;
                    transform.position = tempPos;

                    //initialize the calculation variables
                    m_newCameraPosition = transform.position;
                    // Read again because RefreshZoomData above may not have changed it; this keeps
                    // the current and last-frame zoom equal at the start.
                    m_currentCameraZoom = m_camera.ZoomFactor;
                    m_lastFrameZoom = m_currentCameraZoom;

                    //bounding boxes
                    m_completeBoundingBox = GameGlobals.Pitch.GetComponent<UIPitch>().
                                            CompleteBounds;
                    m_pitchBoundingBox = GameGlobals.Pitch.GetComponent<UIPitch>().PitchBounds;
                    // The topped box is the pitch box moved 40 units towards smaller x and keeps
                    // the same size, so clamping against it lets the view go that far past the
                    // pitch edge.
                    m_pitchToppedBoundingBox.Set(
                        m_pitchBoundingBox.xMin - 40f,
                        m_pitchBoundingBox.yMin,
                        m_pitchBoundingBox.width,
                        m_pitchBoundingBox.height);

                    // Height takes the native width and width takes the native height;
                    // UpdateCameraBounds swaps the screen extents the same way, so both axes are
                    // crossed consistently.
                    m_currentCameraBounds.height = m_camera.nativeResolutionWidth;
                    m_currentCameraBounds.width = m_camera.nativeResolutionHeight;

                    //register to event-system
                    Ball.EventBallPositionChanged += OnBallPositionChanged;
                    Ball.EventBallShot += OnBallShot;
                    Ball.EventBallPossessionChanged += OnBallPossessionChanged;
                    ThrowInSequence.OnThrowInDone += OnThrowInDone;
                    SubstitutionManager.EventSubstitutionStart += OnSubsStarted;
                    SubstitutionManager.EventSubstitutionDone += OnSubsEnded;

                    // Only this event source is checked for null; the other subscriptions assume
                    // their static events are always available.
                    if (GameGlobals.BallOut != null)
                        GameGlobals.BallOut.EventThrowIn += OnThrowIn;

                    //the awake-function has been processed
                    m_initialized = true;
                }));
    }

    /// <summary>
    /// Custom waiting function for zooming correctly, a zoomvalue can only calculated correctly 
    /// if the correct screen resolution was calculated, thus we have to wait for a specific 
    /// frame-update to retrieve the correct zoom value.
    /// </summary>
    /// <param name="onDone"></param>
    /// <returns></returns>
    private IEnumerator InitializeWaitRoutine(Action onDone)
    {
        while (!GameSettings.Current.IsValid)
            yield return new WaitForEndOfFrame();

        onDone();
    } 

    /// <summary>
    /// Change the state the camera is currently in to normal view mode
    /// </summary>
    public void SetStateToNormalView()
    {
        m_stateMachine.TriggerState(EState.FollowAction);
    }

    /// <summary>
    /// Change the state the camera is currently in to arena view mode
    /// </summary>
    /// <param name="instantZoom"></param>
    /// <param name="targetPos"></param>
    public void SetStateToArenaView(bool instantZoom = false, Vector2? targetPos = null)
    {
        // Clearing the target makes the arena view use the fixed position below instead of
        // following an object.
        m_targetTransform = null;

        if(targetPos != null)
        {
            m_targetPosition = (Vector2)targetPos;
        }
        else
        {
            m_targetPosition = m_completeBoundingBox.center;
        }

        m_instantArenaZoom = instantZoom;

        m_stateMachine.TriggerState(EState.ArenaView);
    }

    /// <summary>
    /// Change the state the camera is currently in to goal view mode
    /// </summary>
    public void SetStateToGoalView()
    {
        m_stateMachine.TriggerState(EState.GoalAction);
    }

    /// <summary>
    /// Change the state the camera is currently in to penalty view mode
    /// </summary>
    /// <param name="worldPos"></param>
    public void SetStateToPenaltyView(Vector3 worldPos)
    {
        m_stateMachine.TriggerState(EState.PenaltyView);
        // The target is set after the state change, so PenaltyViewEnter runs while the previous
        // target position is still in place.
        m_targetPosition = MathHelper.ConvertWorldPosToScreen(worldPos);
    }

    /// <summary>
    /// Enter-function called when the camera is set to follow action behavior
    /// </summary>
    private void FollowActionEnter()
    {
        // float.MaxValue leaves the speed scale capped only by the distance ratio in
        // UpdateCameraMovement.
        SpeedScaleMax = float.MaxValue;

        m_targetTransform = null;
        Zoom(m_zoom.zoom);
    }
    /// <summary>
    /// Update function that gets called when the camera is in follow action mode
    /// </summary>
    private void FollowActionUpdate()
    {
        //in case the zoom level is reached we can also allow the whole pitch to be visible
        if (m_zoomReached && !m_offsetActive && 
            m_calculationRect != m_pitchBoundingBox)
        {
            m_calculationRect = m_pitchBoundingBox;
        }

        //set the camera target position
        if (m_targetTransform != null)
            m_targetPosition = m_targetTransform.position;
        else
            m_targetPosition = MathHelper.ConvertWorldPosToScreen(Ball.Instance.Position);
    }

    /// <summary>
    /// Exit-function called when the camera is set to follow action behavior
    /// </summary>
    private void FollowActionExit()
    {

    }

    /// <summary>
    /// Enter-function called when the camera is set to action view behavior
    /// </summary>
    private void GoalActionEnter()
    {
        SpeedScaleMax = 5f;

        m_calculationRect = m_completeBoundingBox;
        Zoom(m_zoom.zoom * GameSettings.Current.cameraGoalCelebrationZoomScale);
    }
    /// <summary>
    /// Update function that gets called when the camera is in action view mode
    /// </summary>
    private void GoalActionUpdate()
    {
        if (m_targetTransform != null)
            m_targetPosition = m_targetTransform.position;
    }

    /// <summary>
    /// Exit-function called when the camera is set to action view behavior
    /// </summary>
    private void GoalActionExit()
    {
    }

    /// <summary>
    /// Enter-function called when the camera is set to action view behavior
    /// </summary>
    private void ArenaViewEnter()
    {
        SpeedScaleMax = 10f;
        
        m_calculationRect = m_completeBoundingBox;

        // The instant path moves the camera before zooming, so the zoom fit in InstantZoom is
        // tested around the arena position.
        if (m_instantArenaZoom)
        {
            transform.position = m_targetPosition;
            m_newCameraPosition = transform.position;
            Zoom(m_arenaZoom,m_instantArenaZoom);
        }
        else
        {
            m_arenaZoomRoutine = StartCoroutine(ArenaZoomWhenTargetReachedRoutine());
        }
       
        //no camera following happens in arena mode, so we can unsubscribe from all events.
        Ball.EventBallPositionChanged -= OnBallPositionChanged;
        Ball.EventBallShot -= OnBallShot;
        Ball.EventBallPossessionChanged -= OnBallPossessionChanged;
    }

    /// <summary>
    /// Waits until the camera has reached its target position and then zooms out to the arena view.
    /// </summary>
    /// <returns></returns>
    private IEnumerator ArenaZoomWhenTargetReachedRoutine()
    {
        // The zoom is delayed until the camera has arrived, so zooming out and moving do not
        // happen at once.
        while (!IsAtTargetPosition)
            yield return new WaitForEndOfFrame();

        Zoom(m_arenaZoom,m_instantArenaZoom,true);
    }

    /// <summary>
    /// Update function that gets called when the camera is in action view mode
    /// </summary>
    private void ArenaViewUpdate()
    {
        // A zoom step that pushes the view outside the complete bounds is undone to the last
        // frame's value and zooming stops.
        if (!IsWithinZoomBounds())
        {
            m_currentCameraZoom = m_lastFrameZoom;
            m_shouldZoom = false;
            m_camera.ZoomFactor = m_currentCameraZoom;
        }
    }

    /// <summary>
    /// Exit-function called when the camera is set to action view behavior
    /// </summary>
    private void ArenaViewExit()
    {
        if (m_arenaZoomRoutine != null)
        {
            StopCoroutine(m_arenaZoomRoutine);
            m_arenaZoomRoutine = null;
        }

        //camera following resumes after arena mode, so we subscribe to the events again.
        Ball.EventBallPositionChanged += OnBallPositionChanged;
        Ball.EventBallShot += OnBallShot;
        Ball.EventBallPossessionChanged += OnBallPossessionChanged;
    }

    /// <summary>
    /// Enter-function called when the camera is set to penalty view behavior
    /// </summary>
    private void PenaltyViewEnter()
    {
        SpeedScaleMax = 20f;

        Zoom(m_zoom.zoom * GameSettings.Current.cameraPenaltyZoomScale);
        m_calculationRect = m_pitchBoundingBox;
    }

    /// <summary>
    /// Update function that gets called when the camera is in penalty view mode
    /// </summary>
    private void PenaltyViewUpdate()
    {
     
    }

    /// <summary>
    /// Exit-function called when the camera is set to action view behavior
    /// </summary>
    private void PenaltyViewExit()
    {
        m_calculationRect = m_completeBoundingBox;
    }

    /// <summary>
    /// Update the camera movement to follow the target
    /// (we use our own movement function because the tk2dCamera has both the position
    /// and screen size settings in one single panel)
    /// </summary>
    /// <param name="smooth">defines if the movement is executed smoothly or directly</param>
    public void UpdateCameraMovement(bool smooth = true)
    {
        // A null rect freezes the camera at its current position.
        if (m_calculationRect == null)
            return;

        //update the cameras bounds
        UpdateCameraBounds();

        //calculate all minimum and maximum positions the camera can go
        m_targetPosMin.y = m_calculationRect.Value.yMin + m_currentCameraBounds.height * 0.5f;
        m_targetPosMin.x = m_calculationRect.Value.xMin + m_currentCameraBounds.width * 0.5f;

        m_targetPosMax.y = m_calculationRect.Value.yMax - m_currentCameraBounds.height * 0.5f;
        m_targetPosMax.x = m_calculationRect.Value.xMax - m_currentCameraBounds.width * 0.5f;

        //the target calculated position
        Vector3 currentTargetPos = m_targetPosition;

        //calculate if the pitch is smaller than that camera can be displayed
        //in case this is true we can leave out half the tempMinPos and tempMaxPos calculation
        //on which axis
        if (m_nonSymetricContent)
        {
            // A min greater than max means the view is wider or taller than the rect on that axis.
            if(m_targetPosMin.y > m_targetPosMax.y)
            {   
                currentTargetPos.y -= m_targetPosMin.y;
            }
            if (m_targetPosMin.x > m_targetPosMax.x)
            {
                currentTargetPos.x += m_targetPosMin.x;
            }
        }
        else
        {
            if (!m_offsetFromThrowIn)
            {
                // While a throw-in offset is active, x keeps its clamp so the shifted box still
                // applies even when the view is wider than the rect.
                if (m_currentCameraBounds.width > m_calculationRect.Value.width)
                {
                    m_targetPosMin.x = 0f;
                    m_targetPosMax.x = 0f;
                }
            }

            // A view taller than the rect centres on y = 0 instead of using an inverted clamp
            // range.
            if (m_currentCameraBounds.height > m_calculationRect.Value.height)
            {
                m_targetPosMin.y = 0f;
                m_targetPosMax.y = 0f;
            }
        }
        
        //1) first get the point where the camera is allowed to be at max (tempMax*** values)
        //2) then clamp the current target position (where the ball is on the screen) in the 
        //   allowed area with tempMin*** and tempMax***
        float x = Round(Mathf.Clamp(currentTargetPos.x, m_targetPosMin.x, m_targetPosMax.x),1);
        float y = Round(Mathf.Clamp(currentTargetPos.y, m_targetPosMin.y, m_targetPosMax.y),1);
        
        //in case the game is not paused or a sequence is running, calculate the camera position smoothly
        if (smooth && ((GameSession.Exists() && GameSession.IsRunningAnySequence) || !Pause.IsGamePaused()))
        {
            //calculate the change of postion this frame
            float scale = GameSettings.Current.cameraSmoothSpeed * m_smoothSpeedScale * Time.unscaledDeltaTime;

            //modify the scale in case a session is running, or the actualy game is playing.
            //if the game is paused, the camera should move in unscaled time
            if(GameSession.Exists() && GameSession.IsRunningAnySequence)
            {
                scale *= Time.timeScale;
            }

            //calculate the position based on the difference between where the camera is right
            //now and the calculated camera position. The distance is also regarded as a factor
            //of movement (camera moves faster when the distance to the target is longer)
            //X-axis
            float dir = x - transform.position.x;
            
            //camera has to move to the right
            if(dir > 0)
            {
                // Overshoot is clamped to the target, so the camera never passes it.
                m_newCameraPosition.x += scale;

                if (m_newCameraPosition.x >= x)
                    m_newCameraPosition.x = x;
            }
            //camera has to move to the left
            else if (dir < 0)
            {
                m_newCameraPosition.x -= scale;

                if (m_newCameraPosition.x <= x)
                    m_newCameraPosition.x = x;
            }

            //y-axis
            dir = y - transform.position.y;

            //camera has to move up
            if (dir > 0)
            {
                m_newCameraPosition.y += scale;

                if (m_newCameraPosition.y >= y)
                    m_newCameraPosition.y = y;
            }
            //camera has to move down
            else if (dir < 0)
            {
                m_newCameraPosition.y -= scale;

                if (m_newCameraPosition.y <= y)
                    m_newCameraPosition.y = y;
            }

            //calculate the speed factor of the camera movement which is defined
            //by the distance to the target
            if (SpeedScaleMax > 0)
            {
                // The scale is the mean axis distance divided by maxDist, limited by
                // SpeedScaleMax; for example, a distance of 300 with maxDist 100 gives 3, and
                // below maxDist it stays 1.
                float maxDist = GameSettings.Current.cameraMaxDistanceToAction;
                float curDist = (Mathf.Abs(y - m_newCameraPosition.y) +
                                Mathf.Abs(x - m_newCameraPosition.x)) * 0.5f;


                m_smoothSpeedScale = Mathf.Min(SpeedScaleMax, 
                    curDist >= maxDist ? curDist / maxDist : 1f);
            }
            else
            {
                m_smoothSpeedScale = 1f;
            }
        }
        else
        {
            m_newCameraPosition.y = Round(y,1);
            m_newCameraPosition.x = Round(x,1);
        }

        transform.position = m_newCameraPosition;

        //mark camera as at the target position
        m_isAtTargetPosition = Mathf.Approximately(m_newCameraPosition.x, x)
                             && Mathf.Approximately(m_newCameraPosition.y, y);
    }
	
	/// <summary>
	/// Because of performance reasons we should not round with multiple digits so we just round with 0 digits
	/// </summary>
	private float Round(float value, int digits)
	{
		//because of performance reasons we should not round with multiple digits so we just round with 0 digits
		return Mathf.Round(value);
	}

    /// <summary>
    /// Update the bounds the camera can be shown in
    /// </summary>
    private void UpdateCameraBounds()
    {
        // The screen width is stored as height and the screen height as width, matching the swap
        // in Initialize.
        m_currentCameraBounds.height = m_camera.ScreenExtents.width;
        m_currentCameraBounds.width = m_camera.ScreenExtents.height;

        // The bounds are centred on the camera position, which IsWithinZoomBounds relies on.
        m_currentCameraBounds.x = m_camera.transform.position.x - (m_currentCameraBounds.width * 0.5f);
        m_currentCameraBounds.y = m_camera.transform.position.y - (m_currentCameraBounds.height * 0.5f);
    }

    /// <summary>
    /// Update the zoom level over multiple frames
    /// </summary>
    /// <returns>true if the zoom has been reached, false if not</returns>
    private bool UpdateZoom()
    {
        //the current zoom level is not reached yet
        if (m_shouldZoom)
        {
            //store last level
            m_lastFrameZoom = m_currentCameraZoom;

            //zoom this frame
            m_currentCameraZoom = Mathf.MoveTowards(m_currentCameraZoom, m_desiredZoom, 
                                                    m_cameraZoomSpeed * Time.unscaledDeltaTime);

            //in case we reached the desired zoom litmit, we can stop the zoom
            if (Mathf.Approximately(m_currentCameraZoom, m_desiredZoom))
            {
                m_shouldZoom = false;
                m_zoomReached = true;

                // Snaps exactly to the target so that the equality check in Zoom sees the zoom as
                // reached.
                m_currentCameraZoom = m_desiredZoom;
            }

            //setup the camera to use the current zoom fact
            m_camera.ZoomFactor = m_currentCameraZoom;
        }
   
        return !m_shouldZoom;
    }

    /// <summary>
    /// Check if the current zoom level is within the zoom orientation borders
    /// </summary>
    /// <returns></returns>
    private bool IsWithinZoomBounds()
    {
        //calculate a new camera size
        Vector2 min = new Vector2(m_currentCameraBounds.xMin, m_currentCameraBounds.yMin);
        Vector2 max = new Vector2(m_currentCameraBounds.xMax, m_currentCameraBounds.yMax);

        //check if the camera is out of bounds
        if (m_completeBoundingBox.Contains(min) == false || 
            m_completeBoundingBox.Contains(max) == false)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Zoom the camera to a given zoom level
    /// </summary>
    /// <param name="zoomFactor">the zoom level to reach</param>
    /// <param name="instant">flag that state if the zoom has to be done over multiple frames or instantly</param>
    /// <param name="ignoreZoomSpeedModifier">flag that states if the zoom speed is not scaled by the zoom level</param>
    private void Zoom(float zoomFactor, bool instant = false, bool ignoreZoomSpeedModifier = false)
    {
        // Asking for the current zoom again does nothing, so m_zoomReached keeps its earlier
        // value.
        if (zoomFactor != m_currentCameraZoom)
        {
            m_zoomReached = false;
            m_desiredZoom = zoomFactor;

            //calculate zoom speed scale
            m_cameraZoomSpeed = GameSettings.Current.cameraZoomSpeed * 
                               (ignoreZoomSpeedModifier ? 1f : zoomFactor);

            if (instant)
            {
                InstantZoom();
            }
            else
            {
                m_shouldZoom = true;
            }
        }
    }

    /// <summary>
    /// Instantly zooms to a target zoom level
    /// </summary>
    private void InstantZoom()
    {
        if (!m_initialized)
            return;

        //fetch the current camera zoom factor
        float tempZoomFactor = m_camera.ZoomFactor;
        // Coarse steps of 0.1 come first; the first time the view leaves the bounds it steps back
        // and continues in 0.001 steps, and the second time it stops at the last zoom that fit.
        bool coarseSteps = true;

        //increase the zoom level until the target level is reached
        while (true)
        {
            m_camera.ZoomFactor = Mathf.MoveTowards(tempZoomFactor, m_desiredZoom,coarseSteps ? 0.1f : 0.001f);
            m_camera.UpdateCameraMatrix();
            UpdateCameraBounds();

            //check if the zoom next increase would be still in the zoom orientation bounds
            if (IsWithinZoomBounds())
            {
                //in case these two values are the same we could not zoom further at it, 
                //so we can stop the zoom
                if (tempZoomFactor == m_camera.ZoomFactor)
                    break;

                //retrieve last zoom factor
                tempZoomFactor = m_camera.ZoomFactor;
            }
            else
            {
                //if out of bounds we first reset the zoom level
                if (coarseSteps)
                {
                    m_camera.ZoomFactor = tempZoomFactor;
                    coarseSteps = false;
                }
                //then we stop
                else
                {
                    break;
                }
            }
        }

        //setup internal values
        m_currentCameraZoom = tempZoomFactor;
        m_lastFrameZoom = tempZoomFactor;

        //apply zoom math to camera
        m_camera.ZoomFactor = tempZoomFactor;
        m_camera.UpdateCameraMatrix();
        UpdateCameraBounds();

        m_zoomReached = true;
        m_shouldZoom = false;
    }

    /// <summary>
    /// Shift the camera bounds upwards to see more pitch at certain events, for example
    /// in the event of a throw-in so we can better schedule the throw animation.
    /// </summary>
    /// <param name="reset"></param>
    private void OffsetCameraUp(bool reset)
    {
        // Passing true restores the plain pitch box and clears the offset flag.
        m_offsetActive = !reset;
        m_calculationRect = m_offsetActive ? m_pitchToppedBoundingBox : m_pitchBoundingBox;
    }

    /// <summary>
    /// Event callback when a throw-in will be played (this plays before the sequence starts)
    /// </summary>
    /// <param name="team"></param>
    /// <param name="point"></param>
    private void OnThrowIn(Team team, Vector2 point)
    {
        // Only throw-ins on the half with the smaller x move the view.
        if(point.x < GameGlobals.Pitch.CenterPoint.x)
        {
            OffsetCameraUp(false);
            m_offsetFromThrowIn = true;
        }
    }

    /// <summary>
    /// Event callback for when a throw-in sequence has ended
    /// </summary>
    private void OnThrowInDone()
    {
        // Clears the throw-in offset so a later substitution can reset its own offset.
        if(m_offsetActive)
        {
            OffsetCameraUp(true);
            m_offsetFromThrowIn = false;
        }
    }

    /// <summary>
    /// Event callback for when substitution sequence starts
    /// </summary>
    /// <param name="team"></param>
    private void OnSubsStarted(Team team)
    {
        OffsetCameraUp(false);
    }

    /// <summary>
    /// Event callback for when substitution sequence ends
    /// </summary>
    /// <param name="team"></param>
    private void OnSubsEnded(Team team)
    {
        // A substitution does not reset an offset that a throw-in set.
        if (m_offsetActive && !m_offsetFromThrowIn)
        {
            OffsetCameraUp(true);
        }
    }

    /// <summary>
    /// Event when a ball has been shot
    /// </summary>
    /// <param name="shooter"></param>
    /// <param name="position"></param>
    /// <param name="direction"></param>
    /// <param name="force"></param>
    private void OnBallShot(Player shooter, Vector2 position, Vector2 direction, float force)
    {
        //check if this function should be used
        if (!m_useBallFocus)
            return;

        if (shooter == null)
        {
            Debug.LogError("Shooter is NULL!");
            return;
        }

        //The shooter is on the left team
        if (shooter.IsOnLeftSide)
        {
            //Shot is from -> top side to -> right goal
            if (shooter.Physics.Position.y > GameGlobals.Pitch.CenterPoint.y)
            {
                //consider velocity - only apply on goal shots from the ball side the shooter is located
                if(Ball.Instance.TimeToCoverDistance(
                    GameGlobals.Pitch.RightGoal.GoalLineCenterPoint, force, false) > 0)
                {
                    Zoom(m_zoom.zoom * 
                        GameSettings.Current.cameraShotOnGoalZoomScale, false,false);
                }
            }
        }
        //The shooter is on the right team
        else
        {
            //Shot is from -> bottom side to -> left goal
            if (shooter.Physics.Position.y < GameGlobals.Pitch.CenterPoint.y)
            {
                //consider velocity - only apply on goal shots from the ball side the shooter is located
                if (Ball.Instance.TimeToCoverDistance(
                    GameGlobals.Pitch.LeftGoal.GoalLineCenterPoint, force, false) > 0)
                {
                    Zoom(m_zoom.zoom * GameSettings.Current.cameraShotOnGoalZoomScale, false, false); 
                }
            }
        }
    }

    /// <summary>
    /// Event for when the ball position changes
    /// </summary>
    /// <param name="ballPosition"></param>
    /// <param name="ballCell"></param>
    private void OnBallPositionChanged(Vector3 ballPosition, Cell ballCell)
    {
        //GAME RUNNING
        //check if this function should be used
        if (!m_useBallFocus || !GameSession.Exists() || GameSession.IsRunningAnySequence)
            return;

        // The 20-unit band around the centre line decides between focus zoom and base zoom, the
        // same as in RefreshZoomData.
        if (Mathf.Abs(GameGlobals.Pitch.CenterPoint.y - ballPosition.y) > 20)
        {
            Zoom(m_zoom.zoom + (GameSettings.Current.cameraBallFocusZoomScale - 1f), false, false);
        }
        else
        {
            Zoom(m_zoom.zoom, false, false);
        }
    }

    /// <summary>
    /// Event for when the ball possession changes
    /// </summary>
    /// <param name="playerInPossession"></param>
    /// <param name="previousPlayer"></param>
    private void OnBallPossessionChanged(Player playerInPossession, Player previousPlayer)
    {
        //for reset when ball is kicked and owned by same team player
        if (playerInPossession != null && playerInPossession.IsGoalKeeper)
        {
            Zoom(m_zoom.zoom);
        }
    }
    
    /// <summary>
    /// Set new target transform for camera
    /// </summary>
    /// <param name="target"></param>
    public void SetTarget(Transform target)
    {
        TargetTransform = target;
    }

    public float SpeedScaleMax { get; set; }
}
