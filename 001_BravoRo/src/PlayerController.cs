/*
 * Turns touch gestures into commands for the single footballer the human steers, and decides which
 * footballer that is. Tap, hold, double-tap and swipe handlers first resolve the touch through
 * GetPickedPlayer into a picked player and a world position, then branch on whether the ball is
 * loose and which team attacks. Ball and sequence events pick, switch or release the controlled
 * player: AssignControlledPlayer turns that player's AI off, and ReleaseControls turns it back on.
 * Actions chosen while the ball is still travelling sit in m_lastFutureSpecialAction or
 * m_specialAction until possession arrives, and Update carries them out on the next frame.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// The InputTimer on the same GameObject is fetched in Start and is read by almost every input
/// handler below.
/// </summary>
[RequireComponent(typeof(InputTimer))]
public class PlayerController : MonoBehaviour
{

    /// <summary>
    /// Scene-wide singleton: Awake fills it, Instance throws while it is empty, and HasInstance
    /// lets callers test first instead of catching.
    /// </summary>
    static PlayerController s_instance = null;
    public static PlayerController Instance
    {
        get
        {
            if (s_instance == null)
            {
                throw (new UnityException("PlayerController: Missing instance!"));
            }

            return (s_instance);
        }
    }

    public static bool HasInstance
    {
        get
        {
            return (s_instance != null);
        }
    }

    /// <summary>
    /// A second PlayerController in the scene throws here, so exactly one instance owns the input
    /// subscriptions.
    /// </summary>
    void Awake()
    {
        if (s_instance != null)
        {
            throw (new UnityException("PlayerController: Only one instance allowed!"));
        }

        s_instance = this;
    }

    public enum EInputType
    {
        None, Tap, Swipe, Hold, Drag
    };

    public enum EActionType
    {
        None, FirstTimeDribble, FirstTimePass, FirstTimeHoldPass, FirstTimeShot, HeadingPass, Heading, AfterTouch, PenaltyShot
    };

    /// <summary>
    /// Raised with the previewed action and the tapped world position when a future action becomes
    /// visible, so listeners can show it before possession changes.
    /// </summary>
    public static Action<EActionType, Vector2> OnPreSpecialActionEvent;
    /// <summary>
    /// Raised with the action whose preview must be withdrawn; SendCancelFutureSpecialAction skips
    /// it for None.
    /// </summary>
    public static Action<EActionType> OnPreSpecialCancelled;

    /// <summary>
    /// Raised with the new controlled player, or with null when ReleaseControls drops control.
    /// </summary>
    public static Action<Player> OnPlayerControlledChange;
    /// <summary>
    /// Raised from PerformSpecialAction after a queued action runs, except for None, AfterTouch and
    /// PenaltyShot.
    /// </summary>
    public static Action<Player, EActionType> OnPlayerSpecialAction;

    public DribbleIndicator m_dribbleIndicator;
    public bool m_uISensitive;

    /// <summary>
    /// Direction handed out by the input timer when possession arrives; the shot case overwrites it
    /// with InputTimer.InputDirection before shooting.
    /// </summary>
    Vector2 m_specialActionDirection = Vector2.zero;
    /// <summary>
    /// End point of the last accepted swipe, reused as the shot target when a first-time shot or
    /// heading runs later in PerformSpecialAction.
    /// </summary>
    Vector2 m_lastSwipeEnd = Vector2.zero;

    float m_swipeStartTime;

    /// <summary>
    /// Player currently steered by touch; null means nobody is controlled and Update only looks for
    /// previews.
    /// </summary>
    Player m_controlledPlayer;
    /// <summary>
    /// Player picked by the most recent tap, hold or double-tap, never the controlled player
    /// itself, because GetPickedPlayer returns null for that case.
    /// </summary>
    Player m_lastSelectedPlayer;

    [HideInInspector]
    public float m_snatchDribbleTime = 1.0f;

    /// <summary>
    /// Opponent the ball was last won from; a tap on this opponent during the snatch-dribble
    /// cooldown does not redirect the dribble.
    /// </summary>
    Player m_previousOpponentInPossession;

    /// <summary>
    /// Passer remembered for a one-two: set when a human-team player passes, cleared in OnDisable
    /// and once the one-two flag is consumed.
    /// </summary>
    Player m_lastPasser;
    bool m_doOneTwoPass;

    /// <summary>
    /// Factor on the collider size that sets the pick radius when a tap hits no collider: with a
    /// collider size of 0.6 a tap up to 0.9 away still picks the player.
    /// </summary>
    float m_pickPlayerBuffer = 1.5f;
    /// <summary>
    /// True while SnatchDribbleCooldownRoutine runs; it changes how OnGotTapOffense treats taps.
    /// </summary>
    bool m_isSnatchDribbling;

    /// <summary>
    /// World position of the last tap or hold; null once it has been consumed or cleared, which
    /// also stops Update from previewing actions.
    /// </summary>
    Vector2? m_lastTappedPosition;

    InputTimer m_inputTimer;

    public InputTimer InputTimer
    {
        get
        {
            return m_inputTimer;
        }
    }

    public InputTimer.EActionType LastActionTaken
    {
        get
        {
            // OnEnable runs before Start on first activation, so the timer may still be unfetched;
            // None is returned until then.
            return m_inputTimer != null ? m_inputTimer.LastActionTaken : InputTimer.EActionType.None;
        }
    }

    /// <summary>
    /// Action to carry out on the next Update, fixed when the human team gains possession.
    /// </summary>
    EActionType m_specialAction;
    /// <summary>
    /// Time stamp from the input timer; PerformSpecialAction measures swipe speed from
    /// m_swipeStartTime up to it.
    /// </summary>
    float m_specialActionTimeStamp;

    /// <summary>
    /// Action previewed before possession; when set, OnBallPossessionChanged adopts it instead of
    /// asking the input timer.
    /// </summary>
    EActionType m_lastFutureSpecialAction;

    public EActionType LastFutureSpecialAction
    {
        get
        {
            return m_lastFutureSpecialAction;
        }
    }

    /// <summary>
    /// Set after a hold is handled and cleared when the finger lifts, so one touch triggers at most
    /// one hold action.
    /// </summary>
    bool m_gotHoldEvent;

    /// <summary>
    /// Set by the goal-kick event; Update clears it once the ball is loose or out.
    /// </summary>
    bool m_gkKickInProgress;

    public Player ControlledPlayer
    {
        get
        {
            return (m_controlledPlayer);
        }
    }

    void Start()
    {
        m_inputTimer = GetComponent<InputTimer>();
    }

    void OnEnable()
    {
        // When the human team is under AI control no input handlers are attached at all.
        if (TeamManager.HasInstance && TeamManager.Instance.IsPlayerUnderAIControl())
        {
            return;
        }

        InputWrapper.EventTap += OnGotTap;
        InputWrapper.EventDoubleTap += OnGotDoubleTap;
        InputWrapper.EventHold += OnGotHold;
        EasyTouch.On_TouchUp += OnFingerUp;
        InputWrapper.EventSwipeStart += OnGotSwipeStart;
        InputWrapper.EventSwipeEnd += OnGotSwipe;

        Ball.EventBallPossessionChanged += OnBallPossessionChanged;
        Ball.EventBallPassed += OnBallPassed;
        Ball.EventBallShot += OnBallShot;
        Ball.EventBallShotSlideTackle += OnBallSlideTackleShot;

        // Removing before adding keeps these two handlers attached once even if OnEnable runs
        // again, since OnDisable does not remove them.
        Ball.EventGoalKick -= OnGoalKick;
        Ball.EventGoalKick += OnGoalKick;

        CornerKickAI.OnActionTaken -= EnableSelectOnNeutralTap;
        CornerKickAI.OnActionTaken += EnableSelectOnNeutralTap;

        if (GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.EventBallOut += OnBallOut;
        }

        SequenceOverseer.OnSequenceActivated += OnSequenceActivate;
        SequenceOverseer.OnSequenceDeactivated += OnSequenceDeactivate;

        m_gotHoldEvent = false;

        // Enabling mid-match picks the controlled player from the current ball state instead of
        // waiting for the next possession event.
        RefreshControlledPlayer();
    }

    /// <summary>
    /// Chooses whom to control: the human-team ball carrier, otherwise the teammate closest to the
    /// opponent receiver the last carrier passed to, who is then set to defend that receiver; in
    /// multiplayer without a receiver it retries in a coroutine.
    /// </summary>
    private void RefreshControlledPlayer()
    {
        if (!Ball.HasInstance)
        {
            return;
        }

        Ball ball = Ball.Instance;

        if (ball.PlayerInPossession != null
            && ball.PlayerInPossession.IsPCPlayer)
        {
            AssignControlledPlayer(ball.PlayerInPossession);
        }
        else if (ball.LastPlayerInPossession != null
                 && !ball.LastPlayerInPossession.IsPCPlayer
                 && ball.LastPlayerInPossession.Team.Receiver != null)
        {
            AssignControlledPlayer(TeamManager.Instance.PlayerControlledTeam.FindClosestPlayer(ball.LastPlayerInPossession.Team.Receiver.Physics.Position));

            if (m_controlledPlayer != null)
            {
                m_controlledPlayer.SetDefending(ball.LastPlayerInPossession.Team.Receiver);
            }
        }
        else if (ball.LastPlayerInPossession != null && GameMode.IsMultiplayer())
        {
            StartCoroutine(RefreshControlledPlayerMPRoutine());
        }
    }

    /// <summary>
    /// Polls once per frame for up to about one second of Time.deltaTime until the last carrier is
    /// an opponent with a receiver, then reruns RefreshControlledPlayer and stops.
    /// </summary>
    private IEnumerator RefreshControlledPlayerMPRoutine()
    {
        Ball ball = Ball.Instance;

        float timer = 0.0f;
        while (timer <= 1.0f)
        {
            if (ball.LastPlayerInPossession != null
                 && !ball.LastPlayerInPossession.IsPCPlayer
                 && ball.LastPlayerInPossession.Team.Receiver != null)
            {
                RefreshControlledPlayer();
                break;
            }
            else
            {
                yield return new WaitForEndOfFrame();
                timer += Time.deltaTime;
            }
        }

        if (timer <= 0.0f && m_controlledPlayer == null)
        {
            AssignControlledPlayer(TeamManager.Instance.PlayerControlledTeam.FindClosestPlayer(ball.Position));
        }
    }

    /// <summary>
    /// Undoes the input, sequence and ball subscriptions made in OnEnable, then resets per-match
    /// state.
    /// </summary>
    void OnDisable()
    {
        InputWrapper.EventTap -= OnGotTap;
        InputWrapper.EventDoubleTap -= OnGotDoubleTap;
        InputWrapper.EventHold -= OnGotHold;
        InputWrapper.EventSwipeStart -= OnGotSwipeStart;
        InputWrapper.EventSwipeEnd -= OnGotSwipe;
        EasyTouch.On_TouchUp -= OnFingerUp;

        SequenceOverseer.OnSequenceActivated -= OnSequenceActivate;
        SequenceOverseer.OnSequenceDeactivated -= OnSequenceDeactivate;

        Ball.EventBallPossessionChanged -= OnBallPossessionChanged;
        Ball.EventBallPassed -= OnBallPassed;
        Ball.EventBallShot -= OnBallShot;
        Ball.EventBallShotSlideTackle -= OnBallSlideTackleShot;
        if (GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.EventBallOut -= OnBallOut;
        }

        // With true, control is kept while the controlled player still holds the ball, and is also
        // kept when no Ball exists.
        ReleaseControls(true);
        // Stops the snatch cooldown and multiplayer refresh coroutines, so m_isSnatchDribbling is
        // reset by hand on the next line.
        StopAllCoroutines();

        m_isSnatchDribbling = false;
        m_lastPasser = null;
        m_doOneTwoPass = false;
    }

    void Update()
    {
        // A goal kick counts as in progress until the ball is loose or out of play.
        if (m_gkKickInProgress)
        {
            // GOAL KICK ABORTED
            if (Ball.Instance.IsLoose || Ball.Instance.IsOut)
            {
                m_gkKickInProgress = false;
            }
        }

        if (m_controlledPlayer != null)
        {
            // A keeper is steered only while the human team is not AI-driven and the keeper AI
            // allows it; otherwise control is dropped unless he holds the ball, and the rest of
            // the frame is skipped either way.
            if (m_controlledPlayer.IsGoalKeeper)
            {
                if (TeamManager.Instance.IsPlayerUnderAIControl() || !m_controlledPlayer.PlayerAI.GoalKeeperAI.IsPlayerAllowedToControl)
                {
                    if (Ball.Instance.PlayerInPossession != m_controlledPlayer)
                    {
                        ReleaseControls();
                    }

                    return;
                }
            }

            // The queued action runs once, and the preview is cleared because it has now been
            // turned into a real action.
            if (m_specialAction != EActionType.None)
            {
                PerformSpecialAction();
                m_lastFutureSpecialAction = EActionType.None;
            }

            if (m_controlledPlayer.IsGoalKeeper)
            {
                // The keeper's own update decides whether normal field-player steering also runs
                // this frame.
                if (m_controlledPlayer.UpdateControlledGoalKeeperBehavior())
                {
                    m_controlledPlayer.UpdateControlledPlayerBehavior();
                }
            }
            else if ((!m_controlledPlayer.Physics.NotInteractable && !m_controlledPlayer.IsSliding) || m_controlledPlayer.IsHeading)
            {
                m_controlledPlayer.UpdateControlledPlayerBehavior();
            }
        }

        // During a goal kick a new pick that differs from the controlled player also allows
        // previews, as if nobody were controlled.
        bool forceSelectPlayer = m_gkKickInProgress && m_controlledPlayer != null && m_controlledPlayer != m_lastSelectedPlayer;
        if (m_controlledPlayer == null || forceSelectPlayer)
        {
            if (OnPreSpecialActionEvent != null && m_lastTappedPosition != null)
            {
                bool showedDribbleObject = false;
                EActionType prevPossibleAction = m_lastFutureSpecialAction;
                // The timer is told whether a teammate was picked; an unchanged answer ends the
                // frame so the same preview is not sent every Update.
                EActionType possibleAction = m_inputTimer.GetFutureSpecialAction(m_lastSelectedPlayer != null);

                if (possibleAction == prevPossibleAction)
                {
                    return;
                }

                // && binds tighter than ||, so FirstTimePass is previewed only during a goal kick
                // or when no teammate was picked, while dribble and hold-pass are always
                // previewed.
                if (possibleAction == EActionType.FirstTimeDribble
                    || possibleAction == EActionType.FirstTimeHoldPass
                    || possibleAction == EActionType.FirstTimePass && (m_gkKickInProgress || m_lastSelectedPlayer == null))
                {
                    showedDribbleObject = true;
                    m_lastFutureSpecialAction = possibleAction;
                    OnPreSpecialActionEvent(m_lastFutureSpecialAction, m_lastTappedPosition.Value);
                }

                // The previous preview is withdrawn only after a new one was shown; an action that
                // is not previewed leaves the old preview on screen.
                if (showedDribbleObject && m_lastFutureSpecialAction != prevPossibleAction)
                {
                    SendCancelFutureSpecialAction(prevPossibleAction);
                }
            }
        }
    }

    /// <summary>
    /// Central reaction to a change of ball carrier: switches control, fixes the action to perform
    /// on arrival, handles one-two passes, starts short dribbles and sets defenders when the
    /// opponent gains the ball.
    /// </summary>
    void OnBallPossessionChanged(Player playerInPossession, Player previousPlayerInPossession)
    {
        // Runs before the enabled check, so a controlled keeper is released on every possession
        // change even while this component is disabled.
        CheckAndReleaseGoalKeeper();

        if (!enabled || TeamManager.Instance.PlayerControlledTeam == null)
        {
            return;
        }

        if (playerInPossession != null)
        {
            // Any real possession ends the neutral-tap selection mode enabled after corner kicks.
            m_doSelectPlayerOnNeturalTap = false;

            if (playerInPossession.IsPCPlayer)
            {
                // Possession counts as newly won only when the ball came straight from an
                // opponent; a null previous carrier does not count.
                bool gotNewPossession = (previousPlayerInPossession != null && !previousPlayerInPossession.IsPCPlayer);
                if (gotNewPossession)
                {
                    m_previousOpponentInPossession = previousPlayerInPossession;
                }

                AssignControlledPlayer(playerInPossession);

                // determine special action
                m_specialAction = (m_lastFutureSpecialAction == EActionType.None) ? m_inputTimer.PerformSpecialAction(playerInPossession, out m_specialActionDirection, out m_specialActionTimeStamp) : m_lastFutureSpecialAction;

                // A first-time pass aimed at the player who just received the ball would pass to
                // himself, so it is dropped.
                if (m_specialAction == EActionType.FirstTimePass && playerInPossession == m_lastSelectedPlayer)
                {
                    m_specialAction = EActionType.None;
                }

                // The one-two passer getting the ball back dribbles either to the tapped point,
                // when a dribble was queued, or straight up or down the pitch by one dribble
                // distance, and the one-two is then cleared.
                if (playerInPossession.Team.OneTwoPasser == playerInPossession)
                {
                    Vector2 dribbleDir = new Vector2(0, playerInPossession.IsOnLeftSide ? 1 : -1);
                    PlayerMovement physics = playerInPossession.Physics;
                    Vector2 destination = (m_specialAction == EActionType.FirstTimeDribble
                        && m_lastTappedPosition != null
                        ? m_lastTappedPosition.Value
                        : (physics.CollisionPoint + dribbleDir
                        * physics.DistanceCoveredInTime(m_snatchDribbleTime)));

                    SetDribble(m_controlledPlayer, destination);
                    playerInPossession.Team.ClearOneTwo();
                }
                else if (playerInPossession.Team.OneTwoReceiver != null)
                {
                    if (playerInPossession.Team.OneTwoReceiver != playerInPossession)
                    {
                        playerInPossession.Team.ClearOneTwo();
                    }
                    else
                    {
                        m_specialAction = EActionType.FirstTimePass;
                        m_lastSelectedPlayer = playerInPossession.Team.OneTwoPasser;
                    }
                }
                else if (!playerInPossession.IsGoalKeeper
                    && (gotNewPossession || m_specialAction == EActionType.None)
                    && playerInPossession.ActionState != Player.EPlayerAction.FirstTimePass
                    && playerInPossession.ActionState != Player.EPlayerAction.FirstTimeShot
                )
                {
                    // attempt short dribble
                    PlayerMovement physics = playerInPossession.Physics;
                    Vector2 dribbleDir = playerInPossession.FacingDirection;

                    bool validDest = false;
                    Vector2 destination = Vector2.zero;
                    Vector2 defaultDestination = Vector2.zero;

                    // Same side selection that DoSnatchDribble calls the player's own goal.
                    Goal goal = playerInPossession.IsOnLeftSide ? GameGlobals.Pitch.LeftGoal : GameGlobals.Pitch.RightGoal;

                    float dribbleDistance = physics.DistanceCoveredInTime(m_snatchDribbleTime);
                    // Example: a player covering 6 units in m_snatchDribbleTime and facing (1,0)
                    // from collision point (10,5) aims for (16,5).
                    destination = physics.CollisionPoint + dribbleDir * dribbleDistance;

                    if (GameGlobals.Pitch.Bounds.Contains(destination))
                    {
                        // Inside that goal area the dribble is accepted only when the target lies
                        // ahead of the player's centre along the facing direction; outside it any
                        // in-bounds target is accepted.
                        if (!goal.GoalArea.Contains(physics.Position) || Vector3.Dot(dribbleDir, (destination - physics.Position).normalized) > 0)
                        {
                            validDest = true;
                            SetDribble(m_controlledPlayer, destination);
                        }
                    }

                    // A rejected or out-of-bounds target falls back to the same distance toward
                    // the centre of the other goal's line.
                    if (!validDest)
                    {
                        Goal oppGoal = (playerInPossession.IsOnLeftSide ? GameGlobals.Pitch.RightGoal : GameGlobals.Pitch.LeftGoal);
                        Vector2 defaultDirection = (oppGoal.GoalLineCenterPoint - physics.CollisionPoint).normalized;
                        defaultDestination = physics.CollisionPoint + defaultDirection * dribbleDistance;

                        SetDribble(m_controlledPlayer, defaultDestination);
                    }
                }
            }
            else if (!playerInPossession.IsGoalKeeper)
            {
                // Opponent gained the ball: the closest human player, or the current one if not
                // yet defending, is set to defend the carrier and the indicator follows the
                // carrier.
                if (m_controlledPlayer == null)
                {
                    AssignControlledPlayer(TeamManager.Instance.PlayerControlledTeam.FindClosestPlayer(playerInPossession.Physics.Position));

                    if (m_controlledPlayer != null)
                    {
                        m_controlledPlayer.SetDefending(playerInPossession);
                        m_dribbleIndicator.Activate(playerInPossession);
                    }
                }
                else if (!m_controlledPlayer.IsDefending)
                {
                    m_controlledPlayer.SetDefending(playerInPossession);
                    m_dribbleIndicator.Activate(playerInPossession);
                }
                else if (m_controlledPlayer.Team.DefenderPressureTarget != null)
                {
                    m_dribbleIndicator.Activate(playerInPossession);
                }
            }

            // A pending one-two flag lasts only until the next possession change.
            if (m_doOneTwoPass)
            {
                m_doOneTwoPass = false;
                m_lastPasser = null;
            }
        }
        else
        {
            // A null carrier means the ball is loose, so queued and previewed actions are dropped.
            ClearSpecialAction();
        }
    }

    void OnBallShot(Player shooter, Vector2 ballPosition, Vector2 direction, float force)
    {
        OnBallShot();
    }

    void OnBallSlideTackleShot(Player obj)
    {
        OnBallShot();
    }

    /// <summary>
    /// Only sets the flag; Update and OnGotTapNeutral decide what a goal kick in progress changes.
    /// </summary>
    void OnGoalKick()
    {
        m_gkKickInProgress = true;
    }

    /// <summary>
    /// Set by the corner-kick AI event; while set, a neutral tap selects a player instead of
    /// running the usual neutral logic.
    /// </summary>
    bool m_doSelectPlayerOnNeturalTap = false;
    public void EnableSelectOnNeutralTap()
    {
        m_doSelectPlayerOnNeturalTap = true;
    }

    /// <summary>
    /// Any shot ends control, hides the dribble indicator and clears the human team's defender and
    /// pressure target.
    /// </summary>
    void OnBallShot()
    {
        ReleaseControls();

        m_dribbleIndicator.Deactivate();

        if (TeamManager.HasInstance)
        {
            // clear that the control player needs to defend the opponent
            TeamManager.Instance.PlayerControlledTeam.Defender = null;
            TeamManager.Instance.PlayerControlledTeam.DefenderPressureTarget = null;
        }
    }

    void OnBallPassed(Player passer, Player receiver, Vector2? passDestination)
    {
        // A human-team pass gives up control until the next possession; the passer is kept so a
        // later double-tap can start a one-two.
        if (passer.IsPCPlayer)
        {
            ReleaseControls();

            // if player passed ball before and now receives the ball through another way set him the passer for calculating the one two pass direction
            m_lastPasser = passer;
        }
        else
        {
            Team team = TeamManager.Instance.PlayerControlledTeam;
            // When the opponent being pressed passes on, pressure moves to the receiver; a null
            // receiver keeps the old target.
            if (team.DefenderPressureTarget == passer
                && receiver != null)
            {
                // update the passer to switch the dribble direction
                team.DefenderPressureTarget = receiver;
            }
        }
    }

    void OnBallOut(BallOut.EBallOutType type)
    {
        ClearSpecialAction();
    }

    /// <summary>
    /// Starting a sequence drops all touches and resets both the queued actions and the input
    /// timer.
    /// </summary>
    private void OnSequenceActivate(ESequenceType type)
    {
        m_doSelectPlayerOnNeturalTap = false;

        EasyTouch.instance.ResetTouches();
        ClearSpecialAction(true);
    }

    private void OnSequenceDeactivate(ESequenceType type)
    {
        // Runs 0.1 seconds later; the timer's target survives only when the last action was a high
        // pass or corner kick, the cases the neutral handlers treat as headers.
        Delayer.Delay(0.1f, () =>
        {
            ClearSpecialAction(m_inputTimer != null
             && m_inputTimer.LastActionTaken != InputTimer.EActionType.HighPass
             && m_inputTimer.LastActionTaken != InputTimer.EActionType.CornerKick);
        });
    }

    // Input: Tap
    void OnGotTap(Gesture gesture)
    {
        if (!Ball.HasInstance || !TeamManager.HasInstance)
        {
            return;
        }

        bool pickedControlledPlayer = false;

        // Picked player and tapped position are stored before branching, and all three handlers
        // read them from the fields.
        m_lastSelectedPlayer = GetPickedPlayer(gesture, out m_lastTappedPosition, out pickedControlledPlayer);

        if (Ball.Instance.IsLoose)
        {
            OnGotTapNeutral(gesture);
        }
        else if (TeamManager.Instance.PlayerControlledTeam.IsOffense)
        {
            OnGotTapOffense(gesture);
        }
        else
        {
            OnGotTapDefense(gesture, Ball.Instance.PlayerInPossession, pickedControlledPlayer);
        }

        // The tap is reported to the timer after the handlers ran, so they still see the timer
        // state from before this tap.
        m_inputTimer.InputReceived(EInputType.Tap, Vector2.zero, 0.0f, 0.0f);
    }

    void OnGotTapNeutral(Gesture gesture)
    {
        if (!TeamManager.HasInstance)
        {
            return;
        }

        Ball ball = Ball.Instance;
        TeamManager teamManager = TeamManager.Instance;

        // Selection mode: the current or best positioned player is switched when the ball is high
        // or far enough; when close and low, a first-time pass is queued instead.
        if (m_gkKickInProgress || m_doSelectPlayerOnNeturalTap)
        {
            Player selecedPlayer = (m_controlledPlayer != null ? m_controlledPlayer : teamManager.PlayerControlledTeam.BestPositionedPlayer);
            if (selecedPlayer != null)
            {
                float distanceSquared = (ball.Position - selecedPlayer.Physics.Position).sqrMagnitude;

                float minDist = GameSettings.Current.minNeutralSelectPlayerRange;
                // Example: with minNeutralSelectPlayerRange 3, a player 2 away gives 4 < 9, so a
                // ball below height 3 queues the pass rather than switching.
                if (ball.Height >= minDist || distanceSquared >= (minDist * minDist))
                {
                    SelectPickedPlayer();

                    SendCancelFutureSpecialAction(m_lastFutureSpecialAction);
                    ClearSpecialAction();
                }
                else
                {
                    m_lastFutureSpecialAction = EActionType.FirstTimePass;
                }
            }
        }
        else
        {
            // The opponent is receiving a pass: unless our defender is already nearer the ball
            // than their receiver, the tap is handled as a defensive tap on that receiver.
            if (teamManager.OpponentControlledTeam.Receiver != null)
            {
                if (teamManager.PlayerControlledTeam.Defender != null)
                {
                    float receiverDist = (ball.Position - teamManager.OpponentControlledTeam.Receiver.Physics.Position).sqrMagnitude;
                    float controlledPlayerDist = (ball.Position - teamManager.PlayerControlledTeam.Defender.Physics.Position).sqrMagnitude;

                    if (controlledPlayerDist < receiverDist)
                    {
                        return;
                    }
                }

                OnGotTapDefense(gesture, teamManager.OpponentControlledTeam.Receiver);
            }
            else if (teamManager.OpponentControlledTeam.IsOffense)
            {
                Player closestPlayer = teamManager.OpponentControlledTeam.FindClosestPlayer(ball.Position);
                if (closestPlayer != null)
                {
                    OnGotTapDefense(gesture, closestPlayer);
                }
            }
            else if (m_lastSelectedPlayer != null && m_lastSelectedPlayer.IsPCPlayer)
            {
                // check if ball is closer to last selected or controller player
                Player passReceiver = teamManager.PlayerControlledTeam.Receiver;
                if (passReceiver == null)
                {
                    passReceiver = m_controlledPlayer;
                }

                // Reached only when neither a team receiver nor a controlled player exists, so the
                // best positioned player is the last choice.
                if (passReceiver == null)
                {
                    passReceiver = m_controlledPlayer;
                    if (passReceiver == null)
                    {
                        passReceiver = teamManager.PlayerControlledTeam.BestPositionedPlayer;
                    }
                }

                if (passReceiver != null && passReceiver != m_lastSelectedPlayer)
                {
                    SendCancelFutureSpecialAction(m_lastFutureSpecialAction);
                    // False keeps the input timer target, which the heading checks below still
                    // read.
                    ClearSpecialAction(false);
                                        
                    if (m_controlledPlayer != null)
                    {
                        float distLastSelected = (ball.Position - m_lastSelectedPlayer.Physics.Position).sqrMagnitude;
                        float distControlled = (ball.Position - m_controlledPlayer.Physics.Position).sqrMagnitude;

                        // If the tapped teammate is nearer the ball than the controlled player,
                        // control just moves to him and no pass is queued.
                        if (distLastSelected < distControlled)
                        {
                            m_controlledPlayer.Stop(false);
                            SelectPickedPlayer();
                            return;
                        }
                    }

                    m_lastFutureSpecialAction = EActionType.FirstTimePass;

                    // After a high pass or corner kick the pass becomes a header.
                    if (InputTimer.LastActionTaken == InputTimer.EActionType.HighPass || InputTimer.LastActionTaken == InputTimer.EActionType.CornerKick)
                    {
                        passReceiver.RequestHeadingPass(m_lastSelectedPlayer);
                    }
                    else
                    {
                        passReceiver.RequestPass(m_lastSelectedPlayer);
                    }

                    // Clearing the position makes Update stop previewing, since previews need a
                    // tapped position.
                    m_lastTappedPosition = null;
                }
            }

            // if still no player selected try to select a neutral dribble
            else if (m_lastSelectedPlayer == null && m_lastTappedPosition != null)
            {
                Player dribbleTarget = teamManager.PlayerControlledTeam.BestPositionedPlayer;

                if (dribbleTarget == null)
                {
                    return;
                }

                Vector2 tappedPos = m_lastTappedPosition.Value;

                SendCancelFutureSpecialAction(m_lastFutureSpecialAction);
                ClearSpecialAction();

                m_dribbleIndicator.PreActivate(tappedPos);
                m_lastTappedPosition = tappedPos;

                // The dribble runs when possession arrives, either through this preview or through
                // PerformSpecialAction.
                m_lastFutureSpecialAction = EActionType.FirstTimeDribble;
            }
        }
    }

    /// <summary>
    /// With the ball at the controlled player's feet, a tap on a teammate passes to him and a tap
    /// elsewhere dribbles toward the tapped point.
    /// </summary>
    void OnGotTapOffense(Gesture gesture)
    {
        if (m_controlledPlayer == null)
        {
            return;
        }

        if (Ball.Instance.PlayerInPossession == m_controlledPlayer)
        {
            if (m_lastSelectedPlayer != null && m_lastSelectedPlayer != m_controlledPlayer && m_lastSelectedPlayer.IsPCPlayer)
            {
                m_isSnatchDribbling = false;
                m_controlledPlayer.RequestPass(m_lastSelectedPlayer, false);
            }
            else if (m_lastTappedPosition != null)
            {
                // During the snatch-dribble cooldown a tap on the opponent just beaten is ignored.
                if (!m_isSnatchDribbling
                    || m_previousOpponentInPossession == null
                    || m_lastSelectedPlayer != m_previousOpponentInPossession)
                {
                    // With IgnoreBehindDribble, a tap during the cooldown only counts when it lies
                    // ahead of the facing direction, i.e. the dot product is positive.
                    if (m_isSnatchDribbling && TeamManager.Instance.IgnoreBehindDribble)
                    {
                        Vector2 touchDirection = (m_lastTappedPosition.Value - m_controlledPlayer.Physics.CollisionPoint).normalized;
                        float dot = Vector2.Dot(m_controlledPlayer.FacingDirection, touchDirection);
                        if (dot > 0)
                        {
                            m_isSnatchDribbling = false;
                            SetDribble(m_controlledPlayer, m_lastTappedPosition.Value, true);
                        }
                    }
                    else
                    {
                        bool wasDribblingBefore = m_isSnatchDribbling;
                        m_isSnatchDribbling = false;
                        SetDribble(m_controlledPlayer, m_lastTappedPosition.Value, wasDribblingBefore);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets an automatic dribble away from the previous carrier, one dribble distance long, and
    /// starts the cooldown that affects taps.
    /// </summary>
    void DoSnatchDribble(Player player, Player previousPlayer)
    {
        bool didAvoid;
        float dribbleDistance = player.Physics.DistanceCoveredInTime(m_snatchDribbleTime);
        Vector2 defaultDribbleDir = PlayerAI.DetermineDribbleDirection(player, GameGlobals.Pitch.Bounds, previousPlayer, out didAvoid, dribbleDistance * 2);
        Goal ownGoal = (player.IsOnLeftSide ? GameGlobals.Pitch.LeftGoal : GameGlobals.Pitch.RightGoal);
        Vector2 goalDir = ownGoal.GoalLineCenterPoint - player.Physics.Position;

        // 400 is a squared distance, so this means within 20 units of the player's own goal-line
        // centre while the chosen direction points toward that goal.
        bool clampDefaultDribbleDir = goalDir.sqrMagnitude <= 400 && Vector2.Dot(goalDir.normalized, defaultDribbleDir) > 0;
        if (clampDefaultDribbleDir)
        {
            defaultDribbleDir = PlayerAI.DetermineDribbleDirection(player, GameGlobals.Pitch.Bounds, previousPlayer, out didAvoid, dribbleDistance * 2);
        }

        SetDribble(player, player.Physics.CollisionPoint + defaultDribbleDir * dribbleDistance);

        // start cooldown coroutine
        StartCoroutine(SnatchDribbleCooldownRoutine(m_snatchDribbleTime));
    }

    /// <summary>
    /// Keeps m_isSnatchDribbling true for cooldownTime seconds; OnDisable stops it and resets the
    /// flag itself.
    /// </summary>
    IEnumerator SnatchDribbleCooldownRoutine(float cooldownTime)
    {
        m_isSnatchDribbling = true;
        yield return new WaitForSeconds(cooldownTime);
        m_isSnatchDribbling = false;
    }

    /// <summary>
    /// Every dribble goes through here so the indicator always shows the same destination the
    /// player was given.
    /// </summary>
    void SetDribble(Player player, Vector2 dribbleDestination, bool wasSnatchDribbling = false)
    {
        player.SetDribbleDestination(dribbleDestination, wasSnatchDribbling);
        m_dribbleIndicator.Activate(dribbleDestination, player);
    }

    /// <summary>
    /// A tapped teammate takes over control and defends the carrier; tapping the carrier hands
    /// control to the best positioned teammate if that is someone else. The tapped position is
    /// consumed only when something was picked.
    /// </summary>
    void OnGotTapDefense(Gesture gesture, Player playerInPossession, bool pickedControlledPlayer = false)
    {
        if (m_lastSelectedPlayer != null)
        {
            if (m_lastSelectedPlayer.IsPCPlayer)
            {
                SelectPickedPlayer();

                if (m_controlledPlayer != null)
                {
                    m_controlledPlayer.SetDefending(playerInPossession);
                    m_dribbleIndicator.Activate(playerInPossession);
                }
            }
            else if (m_controlledPlayer != null && m_lastSelectedPlayer == playerInPossession)
            {
                Player closestPlayer = m_controlledPlayer.Team.BestPositionedPlayer;

                if (closestPlayer != m_controlledPlayer)
                {
                    AssignControlledPlayer(closestPlayer);
                    m_controlledPlayer.SetDefending(playerInPossession);
                    m_dribbleIndicator.Activate(playerInPossession);
                }
            }

            m_lastTappedPosition = null;
        }
    }

    // InputEvent: DoubleTap
    void OnGotDoubleTap(Gesture gesture)
    {
        bool pickedControlledPlayer = false;

        // Double-tap only stores the pick and may start a one-two; it is not reported to the input
        // timer.
        m_lastSelectedPlayer = GetPickedPlayer(gesture, out m_lastTappedPosition, out pickedControlledPlayer);

        // A one-two needs a remembered passer and a tapped teammate who is currently receiving a
        // pass.
        if (m_lastSelectedPlayer != null && m_lastPasser != null
            && m_lastSelectedPlayer.IsPCPlayer && m_lastSelectedPlayer.IsReceivingPass)
        {
            // notify team that it has to do the one too pass
            m_lastSelectedPlayer.Team.InitiateOneTwoPass(m_lastPasser, m_lastSelectedPlayer);
        }
    }

    void OnFingerUp(Gesture gesture)
    {
        m_gotHoldEvent = false;
    }

    // Input: Hold
    void OnGotHold(Gesture gesture)
    {
        // Holds are ignored until the finger is lifted again and while the ball or team manager is
        // missing.
        if (m_gotHoldEvent || !Ball.HasInstance || !TeamManager.HasInstance)
        {
            return;
        }

        bool pickedControlledPlayer = false;

        m_lastSelectedPlayer = GetPickedPlayer(gesture, out m_lastTappedPosition, out pickedControlledPlayer);

        if (Ball.Instance.IsLoose)
        {
            OnGotHoldNeutral(gesture);
        }
        else if (TeamManager.Instance.PlayerControlledTeam.IsOffense)
        {
            OnGotHoldOffense(gesture);
        }
        else
        {
            OnGotHoldDefense(gesture);
        }

        m_inputTimer.InputReceived(EInputType.Hold, Vector2.zero, 0.0f, 0.0f);

        m_gotHoldEvent = true;
    }

    /// <summary>
    /// Loose ball: the human team's receiver passes to the held point; without a receiver the hold
    /// is ignored and any preview stays.
    /// </summary>
    void OnGotHoldNeutral(Gesture gesture)
    {
        Player relevantPlayer = TeamManager.Instance.PlayerControlledTeam.Receiver;

        if (relevantPlayer == null)
        {
            return;
        }

        m_lastFutureSpecialAction = EActionType.None;

        relevantPlayer.RequestPassToPoint(m_lastTappedPosition.Value);
    }

    /// <summary>
    /// Like OnGotTapOffense but always passes: to the held teammate, or otherwise to the held
    /// point.
    /// </summary>
    void OnGotHoldOffense(Gesture gesture)
    {
        if (m_controlledPlayer == null || m_gotHoldEvent)
        {
            return;
        }

        if (Ball.Instance.PlayerInPossession == m_controlledPlayer)
        {
            if (m_lastSelectedPlayer != null && m_lastSelectedPlayer != m_controlledPlayer && m_lastSelectedPlayer.IsPCPlayer)
            {
                m_controlledPlayer.RequestPass(m_lastSelectedPlayer, false);
            }
            else if (m_lastTappedPosition != null)
            {
                m_controlledPlayer.RequestPassToPoint(m_lastTappedPosition.Value, 0f, false);
            }
        }
    }

    void OnGotHoldDefense(Gesture gesture)
    {
    }

    // Input: SwipeStart
    void OnGotSwipeStart(Gesture gesture)
    {
        // Stored for PerformSpecialAction, which measures first-time shot and header speed from
        // this moment.
        m_swipeStartTime = Time.time;
    }

    // Input: Swipe
    void OnGotSwipe(Gesture gesture, Vector2 swipeStart, Vector2 swipeEnd, Vector2 swipeDirection, float swipeTime, float swipeCurveAngle)
    {
        Vector2 swipeVector = (swipeEnd - swipeStart);

        // Swipes shorter than 0.1 are dropped before the timer, m_lastSwipeEnd or any handler sees
        // them.
        if (swipeVector.magnitude < 0.1f)
        {
            Debug.Log("PC -> Short swipe");
            return;
        }

        m_lastSwipeEnd = swipeEnd;

        m_inputTimer.InputReceived(EInputType.Swipe, swipeVector.normalized, swipeVector.magnitude, swipeCurveAngle);

        if (Ball.Instance.IsLoose)
        {
            OnGotSwipeNeutral(gesture, swipeStart, swipeEnd, swipeTime, swipeCurveAngle);
        }
        else if (TeamManager.Instance.PlayerControlledTeam.IsOffense)
        {
            OnGotSwipeOffense(gesture, swipeStart, swipeEnd, swipeDirection, swipeTime, swipeCurveAngle);
        }
        else
        {
            OnGotSwipeDefense(gesture, swipeStart, swipeEnd, swipeTime, swipeCurveAngle);
        }
    }

    /// <summary>
    /// Loose ball swipe: cancels any preview, then makes a player shoot or head toward the swipe;
    /// the curve angle is halved here.
    /// </summary>
    void OnGotSwipeNeutral(Gesture gesture, Vector2 swipeStart, Vector2 swipeEnd, float swipeTime, float swipeCurveAngle)
    {
        if (!TeamManager.HasInstance)
        {
            return;
        }

        bool wasLastActionHeading = (InputTimer.LastActionTaken == InputTimer.EActionType.HighPass
                                    || InputTimer.LastActionTaken == InputTimer.EActionType.CornerKick);
        if (m_lastFutureSpecialAction != EActionType.None)
        {
            SendCancelFutureSpecialAction(m_lastFutureSpecialAction);
            ClearSpecialAction();
        }

        Player relevantPlayer = m_lastSelectedPlayer;

        if (relevantPlayer == null)
        {
            relevantPlayer = TeamManager.Instance.PlayerControlledTeam.BestPositionedPlayer;
        }

        // The team's pass receiver, if any, takes the shot instead of the picked or best
        // positioned player.
        relevantPlayer = (relevantPlayer != null && relevantPlayer.Team.Receiver != null ? relevantPlayer.Team.Receiver : relevantPlayer);

        if (relevantPlayer != null)
        {
            Vector2 intendedDirection = (swipeEnd - swipeStart);

            // Example: a swipe 300 long over 0.5 seconds gives speed 600.
            Ball.EShotForce shotForce = CalculateSwipeForceFactorFromSpeed(intendedDirection.magnitude / swipeTime);

            if (wasLastActionHeading)
            {
                relevantPlayer.RequestHeadingShot(intendedDirection.normalized, swipeEnd, shotForce, swipeCurveAngle * 0.5f);
            }
            else
            {
                relevantPlayer.RequestShoot(intendedDirection.normalized, swipeEnd, shotForce, swipeCurveAngle * 0.5f);
            }
        }
    }

    /// <summary>
    /// Only the player holding the ball shoots, using the event's swipe direction and the full
    /// curve angle.
    /// </summary>
    void OnGotSwipeOffense(Gesture gesture, Vector2 firstPoint, Vector2 secondPoint, Vector2 swipeDirection, float swipeTime, float swipeCurveAngle)
    {
        if (Ball.HasInstance && Ball.Instance.PlayerInPossession == m_controlledPlayer)
        {
            Ball.EShotForce shotForce = CalculateSwipeForceFactorFromSpeed(InputTimer.LastSwipeStrength / swipeTime);
            m_controlledPlayer.RequestShoot(swipeDirection, secondPoint, shotForce, swipeCurveAngle, false);
        }
    }

    /// <summary>
    /// Speeds below minSwipeSpeed give Low, above maxSwipeSpeed give High; values equal to either
    /// limit, and all between, give Middle.
    /// </summary>
    public Ball.EShotForce CalculateSwipeForceFactorFromSpeed(float swipeSpeed)
    {
        if (swipeSpeed < GameSettings.Current.minSwipeSpeed)
        {
            return Ball.EShotForce.Low;
        }
        else if (swipeSpeed > GameSettings.Current.maxSwipeSpeed)
        {
            return Ball.EShotForce.High;
        }
        return Ball.EShotForce.Middle;
    }

    void OnGotSwipeDefense(Gesture gesture, Vector2 swipeStart, Vector2 swipeEnd, float swipeTime, float swipeCurveAngle)
    {
        if (m_controlledPlayer == null)
        {
            return;
        }

        Vector2 swipeDirection = (swipeEnd - swipeStart);
        m_controlledPlayer.DoSlide(swipeDirection.normalized);
    }

    // Special Action
    public void ClearSpecialAction(bool resetTimer = true)
    {
        m_specialAction = EActionType.None;
        m_lastFutureSpecialAction = EActionType.None;
        m_lastTappedPosition = null;

        if (resetTimer && m_inputTimer != null)
        {
            m_inputTimer.ResetTarget();
        }
    }

    /// <summary>
    /// Runs the action queued at possession once; each case checks its own conditions and
    /// m_specialAction is reset at the end whether or not anything was requested.
    /// </summary>
    void PerformSpecialAction()
    {
        switch (m_specialAction)
        {
            case EActionType.None:
                break;
            case EActionType.FirstTimeDribble:
                {
                    if (m_lastSelectedPlayer == null && m_lastTappedPosition != null)
                    {
                        SetDribble(m_controlledPlayer, m_lastTappedPosition.Value);
                    }
                    break;
                }
            case EActionType.FirstTimePass:
                {
                    // The first-time pass goes to where the picked teammate wants to be, and only
                    // when he is the one-two passer of our team.
                    if (m_lastSelectedPlayer != null && m_lastSelectedPlayer != m_controlledPlayer && m_controlledPlayer.Team == m_lastSelectedPlayer.Team && m_lastSelectedPlayer.Team.OneTwoPasser == m_lastSelectedPlayer)
                    {
                        m_controlledPlayer.RequestPassToPoint(m_lastSelectedPlayer.Physics.CurrentDesiredPosition, 1.0f);
                    }
                    break;
                }
            case EActionType.FirstTimeHoldPass:
                {
                    if (m_lastSelectedPlayer != null && m_lastSelectedPlayer != m_controlledPlayer && m_controlledPlayer.Team == m_lastSelectedPlayer.Team)
                    {
                        m_controlledPlayer.RequestPass(m_lastSelectedPlayer);
                    }
                    break;
                }
            case EActionType.FirstTimeShot:
                {
                    // Force comes from the swipe strength divided by the time from swipe start to
                    // the stored time stamp.
                    Ball.EShotForce shotForce = CalculateSwipeForceFactorFromSpeed(InputTimer.LastSwipeStrength / (m_specialActionTimeStamp - m_swipeStartTime));

                    m_specialActionDirection = InputTimer.InputDirection;

                    m_controlledPlayer.RequestShoot(m_specialActionDirection, m_lastSwipeEnd, shotForce, InputTimer.LastSwipeCurveAngle);
                    break;
                }
            case EActionType.HeadingPass:
                {
                    if (m_lastSelectedPlayer != null && m_lastSelectedPlayer != m_controlledPlayer && m_lastSelectedPlayer.IsPCPlayer)
                    {
                        m_controlledPlayer.RequestHeadingPass(m_lastSelectedPlayer);
                    }

                    break;
                }
            case EActionType.Heading:
                {
                    Ball.EShotForce shotForce = CalculateSwipeForceFactorFromSpeed(InputTimer.LastSwipeStrength / (m_specialActionTimeStamp - m_swipeStartTime));

                    // Unlike the shot, the header keeps the direction handed out at possession and
                    // halves the curve angle.
                    m_controlledPlayer.RequestHeadingShot(m_specialActionDirection, m_lastSwipeEnd, shotForce, InputTimer.LastSwipeCurveAngle * 0.5f);
                    break;
                }
            case EActionType.AfterTouch:
                {
                    break;
                }
            case EActionType.PenaltyShot:
                {
                    break;
                }
        }

        // send special action-event
        if (OnPlayerSpecialAction != null && m_specialAction != EActionType.None && m_specialAction != EActionType.AfterTouch && m_specialAction != EActionType.PenaltyShot)
        {
            OnPlayerSpecialAction(m_controlledPlayer, m_specialAction);
        }

        m_specialAction = EActionType.None;
    }

    private void SelectClosestPlayer()
    {
        if (TeamManager.Instance.PlayerControlledTeam != null)
        {
            AssignControlledPlayer(TeamManager.Instance.PlayerControlledTeam.BestPositionedPlayer);
        }
    }

    /// <summary>
    /// Picking the controlled player releases him, picking another teammate takes control of him;
    /// both clear the team's defender assignment.
    /// </summary>
    private void SelectPickedPlayer()
    {
        if (m_lastSelectedPlayer != null && m_lastSelectedPlayer.IsPCPlayer)
        {
            if (m_lastSelectedPlayer == m_controlledPlayer)
            {
                ReleaseControls();
            }
            else
            {
                AssignControlledPlayer(m_lastSelectedPlayer);
            }

            m_lastSelectedPlayer.Team.Defender = null;
            m_lastSelectedPlayer.Team.DefenderPressureTarget = null;
        }
    }

    /// <summary>
    /// Resolves a touch into a picked player and world position; returns null for no hit, a fallen
    /// player or the controlled player, and flags the last case through pickedControlledPlayer.
    /// </summary>
    public Player GetPickedPlayer(Gesture gesture, out Vector2? tappedPosition, out bool pickedControlledPlayer)
    {
        Player playerHit = null;
        pickedControlledPlayer = false;

        tappedPosition = MathHelper.ConvertInputPosToWorld(gesture);

        if (gesture.pickObject != null)
        {
            // All colliders under the pointer are checked so an uncontrolled human-team player
            // wins over whatever object the gesture picked.
            RaycastHit[] hitSomething = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition));
            if( hitSomething != null)
            {
                // try to find PC player
                foreach (RaycastHit singleHit in hitSomething)
                {
                    Player player = singleHit.collider.GetComponent<Player>();

                    if( player == null)
                    {
                        continue;
                    }

                    if (player.IsPCPlayer && player != m_controlledPlayer)
                    {
                        playerHit = player;
                        break;
                    }
                }
            }

            if (playerHit == null)
            {
                playerHit = gesture.pickObject.GetComponent<Player>();
            }
        }
        else if (TeamManager.HasInstance && TeamManager.Instance.PlayerControlledTeam != null)
        {
            Player closestPlayer = null;
            // Without a picked object, the nearest human-team player is tried first and the
            // nearest opponent only when the first search returns null.
            if ((closestPlayer = TeamManager.Instance.PlayerControlledTeam.FindClosestPlayer(tappedPosition.Value)) == null)
            {
                if ((closestPlayer = TeamManager.Instance.GetOpposingTeam(TeamManager.Instance.PlayerControlledTeam).FindClosestPlayer(tappedPosition.Value)) == null)
                {
                    Debug.Log("closest player is null");
                    return closestPlayer;
                }
            }

            float distance = (closestPlayer.Physics.Position - tappedPosition.Value).magnitude;
            // The tap must land within the pick radius of that player's position, else nothing is
            // picked.
            if (distance < closestPlayer.PlayerColliderSize * m_pickPlayerBuffer)
            {
                playerHit = closestPlayer;
            }
        }

        if (playerHit == m_controlledPlayer)
        {
            pickedControlledPlayer = true;
        }

        return ((playerHit == null || playerHit.FellOver || playerHit == m_controlledPlayer) ? null : playerHit);
    }

    /// <summary>
    /// Hands AI control of the previous player back, turns the new player's AI off unless he is a
    /// keeper, and notifies listeners.
    /// </summary>
    public void AssignControlledPlayer(Player player)
    {
        if (player == null)
        {
            Debug.LogWarning("AssignControlledPlayer => Player is null! Use ReleaseControls");
            return;
        }

        if (m_controlledPlayer != null)
        {
            m_controlledPlayer.PlayerAI.enabled = true;
        }

        // Keepers keep their AI running while controlled; Update checks whether the keeper AI
        // allows steering.
        if (!player.IsGoalKeeper)
        {
            player.PlayerAI.enabled = false;
        }

        m_controlledPlayer = player;

        if (OnPlayerControlledChange != null)
        {
            OnPlayerControlledChange(player);
        }
    }

    private void CheckAndReleaseGoalKeeper()
    {
        if (m_controlledPlayer != null && m_controlledPlayer.IsGoalKeeper)
        {
            ReleaseControls();
        }
    }

    /// <summary>
    /// With checkInPossession true, control stays while the controlled player holds the ball or no
    /// Ball exists; otherwise it is always released.
    /// </summary>
    public void ReleaseControls(bool checkInPossession = false)
    {
        if (m_controlledPlayer != null)
        {
            // bugfix if player is in possession and gets control again
            if (!checkInPossession ||
                (Ball.HasInstance && m_controlledPlayer != Ball.Instance.PlayerInPossession))
            {
                m_controlledPlayer.PlayerAI.enabled = true;
                m_controlledPlayer = null;

                if (OnPlayerControlledChange != null)
                {
                    OnPlayerControlledChange(null);
                }
            }
        }
    }
    
    /// <summary>
    /// None is never sent, so callers can pass the previous preview without checking it.
    /// </summary>
    void SendCancelFutureSpecialAction(EActionType action)
    {
        if (action != EActionType.None && OnPreSpecialCancelled != null)
        {
            OnPreSpecialCancelled(action);
        }
    }
}
