/*
 * Runs one match as a single scene-wide session that keeps the clock, the period state machine and
 * the routing of match events into sequences. Ball-out, foul and offside events, whether raised by
 * their checkers or forced through the static Trigger methods, become sequence requests in
 * StartSequenceInternal, which decides whether each one starts now, waits in the SequenceOverseer
 * queue or is held back by a blocking hook. When a kick-off, end-of-half celebration or shootout
 * sequence finishes, OnSequenceDeactivated advances the period or calls EndHalf, which moves on to
 * half time, overtime, penalties or game over. Static properties reach the single instance and
 * throw when none exists. RegisterEvents must be called after Awake for the checker events to
 * reach the session.
 */
using Velverix.Utilities;
using BravoRo.Competition;
using System;
using UnityEngine;

[RequireComponent(typeof(SequenceOverseer))]
public class GameSession : MonoBehaviour
{
    /// <summary>
    /// Static hooks shared by every session; subscribers stay attached after the session is
    /// released.
    /// </summary>
    public static Action OnGameStart;
    public static Action<int> OnMinuteTick;
    public static Action<int, int> OnHalfTime;
    /// <summary>
    /// Called at the end of the second period; returning true plays overtime. EndHalf throws if it
    /// is unset.
    /// </summary>
    public static BoolCheckDelegate OnOvertimeCheck;
    public static Action OnPenaltyShootoutOverride;
    /// <summary>
    /// If set, every sequence request goes to it first; returning true means it has taken the
    /// request and may later run it through the supplied onDone callback.
    /// </summary>
    public static BlockingDelegate OnSequenceBlocking;
    public static Action<int, int> OnGameOver;
    /// <summary>
    /// Called once by EndGame before the menu scene loads; the string it returns is handed to
    /// LoadingScene as the post-load message. EndGame throws if it is unset.
    /// </summary>
    public static StringCheckDelegate OnPreGameEnd;
    public static Action OnGameEnded;
    public static Action<EGameState> OnGameStateChange;

    private EGameState state;
    private EGamePeriod period;
    private SequenceOverseer sequenceOverseer = null;
    private GameSessionStats stats = null;
    /// <summary>
    /// Minute of the whole match, not of the current period: kick-off jumps it to 45, 90 and 105 at
    /// the start of the later periods.
    /// </summary>
    private int gameTimeMinutes = 0;
    /// <summary>
    /// Seconds inside the current minute, kept below 60 by RunInternal and reset to 0 when a period
    /// ends.
    /// </summary>
    private float gameTimeSeconds = 0.0f;
    /// <summary>
    /// Game seconds run since the session began; nothing in this class resets it.
    /// </summary>
    private float gameTimeTotalSecondCounter = 0.0f;

    private bool isPaused = false;
    private bool isWaitingOnBallOut = false;
    /// <summary>
    /// Set while a foul penalty shot is running, so IsInPenaltyShootout also reports true outside a
    /// shootout; cleared when the PenaltyShot sequence ends.
    /// </summary>
    private bool isPenaltyShotActive = false;
    private bool isEndingGame = false;
    private Goal penaltyGoal = null;

    private static GameSession session = null;

    /// <summary>
    /// Game seconds that pass per real second; it can be replaced by GameSettings in Initialize or
    /// by the StartGame override.
    /// </summary>
    private float gameTimeScale = 15.0f;
    private int gameTotalMinutes = 90;
    private int overtimeTotalMinutes = 30;

    /// <summary>
    /// onDone is StartSequenceInternal itself, so a blocking handler that later calls it sends the
    /// request through the same routing again, including this hook.
    /// </summary>
    public delegate bool BlockingDelegate(ESequenceType sequenceType, SequenceParams sequenceParams, Action<ESequenceType, SequenceParams> onDone);
    public delegate bool BoolCheckDelegate();
    public delegate string StringCheckDelegate();

    void Awake()
    {
        // Only one session may exist. The duplicate component is destroyed and the throw stops its
        // Awake before it becomes the registered session.
        if (session != null)
        {
            Destroy(this);
            throw new Exception("Can't have multiple game sessions!");
        }
        session = this;
        Initialize();
    }

    public static bool Exists()
    {
        return session != null;
    }

    /// <summary>
    /// Destroys the component and clears the static reference, after which every static member that
    /// calls Validate throws until a new session awakes.
    /// </summary>
    public static void Release()
    {
        if (session != null)
        {
            Destroy(session);
            session = null;
        }
    }

    /// <summary>
    /// Guard used by nearly all static members, so reading any session value with no live session
    /// throws instead of returning a default.
    /// </summary>
    private static void Validate()
    {
        if (session == null)
        {
            throw new Exception("No game session!");
        }
    }

    public static EGameState State
    {
        get { Validate(); return session.state; }
        set { Validate(); session.state = value; }
    }

    public static EGamePeriod Period
    {
        get { Validate(); return session.period; }
        set { Validate(); session.period = value; }
    }

    public static bool IsGamePaused
    {
        get { Validate(); return session.isPaused; }
        set { Validate(); session.isPaused = value; }
    }

    public static bool IsWaitingOnBallOut
    {
        get { Validate(); return session.isWaitingOnBallOut; }
        set { Validate(); session.isWaitingOnBallOut = value; }
    }

    public static float GameTimeSeconds
    {
        get { Validate(); return session.gameTimeSeconds; }
        set { Validate(); session.gameTimeSeconds = value; }
    }

    public static int GameTimeMinutes
    {
        get { Validate(); return session.gameTimeMinutes; }
        set { Validate(); session.gameTimeMinutes = value; }
    }

    public static float GameTotalTimeSeconds
    {
        get { Validate(); return session.gameTimeTotalSecondCounter; }
        set { Validate(); session.gameTimeTotalSecondCounter = value; }
    }

    public static int GameTotalTimeMinutes
    {
        get { Validate(); return session.gameTotalMinutes; }
    }

    public static GameSessionStats Stats
    {
        get { Validate(); return session.stats; }
    }

    public static SequenceOverseer SequenceOverseer
    {
        get { Validate(); return session.sequenceOverseer; }
    }

    public static bool IsRunningAnySequence
    {
        get { Validate(); return session.sequenceOverseer.IsRunningAnySequence; }
    }

    public static bool IsInPenaltyShootout
    {
        // True for a shootout state or for a single foul penalty shot in open play.
        get { Validate(); return session.state == EGameState.PenaltyShootout || session.isPenaltyShotActive; }
    }

    public static Goal PenaltyGoal
    {
        get { Validate(); return session.penaltyGoal; }
    }

    /// <summary>
    /// SequenceOverseer is guaranteed present by RequireComponent and is set up here. Stats and
    /// ActionRoller are added at run time. The clock starts paused and stays paused until something
    /// sets IsGamePaused to false.
    /// </summary>
    void Initialize()
    {
        stats = gameObject.AddComponent<GameSessionStats>();
        sequenceOverseer = gameObject.GetComponent<SequenceOverseer>();
        sequenceOverseer.Setup();

        gameObject.AddComponent<ActionRoller>();

        isPaused = true;

        // Goes through SetState so OnGameStateChange listeners hear the first state unless it
        // equals the default value of the field.
        SetState(EGameState.FirstPeriodNotStarted);

        if (GameSettings.Current != null)
        {
            gameTimeScale = GameSettings.Current.gameTimeScale;
        }
    }

    /// <summary>
    /// Does not unpause the clock; the intro is requested before the time-scale override is
    /// applied, and a scale of zero or below keeps the current scale.
    /// </summary>
    public static void StartGame(bool startIntroSequence = true, float overrideGameTimeScale = -1.0f)
    {
        Validate();
        TeamManager.Instance.StartGame(false);

        if (startIntroSequence)
        {
            StartSequence(ESequenceType.Intro, null);
        }

        if (overrideGameTimeScale > 0.0f)
        {
            session.gameTimeScale = overrideGameTimeScale;
        }

        if (OnGameStart != null)
        {
            OnGameStart();
        }
    }

    /// <summary>
    /// Unsubscribing an event handler that was never added does nothing, so this is harmless if
    /// RegisterEvents was never called.
    /// </summary>
    void OnDisable()
    {
        UnregisterEvents();
    }

    /// <summary>
    /// Each call adds another subscription to each event, so a handler would run once per call;
    /// call it once per session.
    /// </summary>
    public static void RegisterEvents()
    {
        Validate();
        session.RegisterEventsInternal();
    }

    private void RegisterEventsInternal()
    {
        SequenceOverseer.OnSequenceActivated += OnSequenceActivated;
        SequenceOverseer.OnSequenceDeactivated += OnSequenceDeactivated;

        // BallOut subscriptions are skipped when GameGlobals has no BallOut, leaving ball-out
        // events to the Trigger methods.
        if (GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.EventGoalMade += OnGoalMade;
            GameGlobals.BallOut.EventCornerKick += OnCornerKick;
            GameGlobals.BallOut.EventGoalKick += OnGoalKick;
            GameGlobals.BallOut.EventThrowIn += OnThrowIn;
            GameGlobals.BallOut.EventBallOut += OnBallOut;
        }

        FoulCheck.EventFoulOccurred += OnFoulOccurred;
        RegisterOffsideEvent();
    }

    public static void RegisterOffsideEvent()
    {
        Validate();
        OffsideCheck.EventOffsideOffense += session.OnOffsideOffense;
    }
    
    public void UnregisterEvents()
    {
        SequenceOverseer.OnSequenceActivated -= OnSequenceActivated;
        SequenceOverseer.OnSequenceDeactivated -= OnSequenceDeactivated;

        if (GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.EventGoalMade -= OnGoalMade;
            GameGlobals.BallOut.EventCornerKick -= OnCornerKick;
            GameGlobals.BallOut.EventGoalKick -= OnGoalKick;
            GameGlobals.BallOut.EventThrowIn -= OnThrowIn;
            GameGlobals.BallOut.EventBallOut -= OnBallOut;
        }
        

        FoulCheck.EventFoulOccurred -= OnFoulOccurred;
        OffsideCheck.EventOffsideOffense -= OnOffsideOffense;
    }

    public static void Run()
    {
        Validate();
        session.RunInternal();
    }

    /// <summary>
    /// Advances the clock each frame unless paused or waiting for the ball to go out. Example: at
    /// scale 15 and a 0.02 s frame, 0.3 game seconds are added, so one game minute passes every 4
    /// real seconds.
    /// </summary>
    private void RunInternal()
    {
        if (isPaused || isWaitingOnBallOut) return;

        float gameSecondDelta = gameTimeScale * Time.deltaTime;
        gameTimeSeconds += gameSecondDelta;
        gameTimeTotalSecondCounter += gameSecondDelta;

        if (gameTimeSeconds >= 60.0f)
        {
            // Subtracting 60 instead of zeroing keeps the fractional overshoot, e.g. 60.2 becomes
            // 0.2.
            gameTimeSeconds -= 60.0f;
            gameTimeMinutes++;

            if (OnMinuteTick != null)
            {
                OnMinuteTick(gameTimeMinutes);
            }

            // When the minute reaches the end of the period, the clock stops here and the period
            // ends only when a ball-out of type HalfOver or an end-of-half goal celebration
            // follows.
            if (!isWaitingOnBallOut && IsPeriodEnding())
            {
                isWaitingOnBallOut = true;
            }
        }
    }

    public static void StartSequence(ESequenceType sequenceType, SequenceParams data)
    {
        Validate();
        session.StartSequenceInternal(sequenceType, data);
    }

    private void StartSequenceInternal(ESequenceType sequenceType, SequenceParams data)
    {
        // The blocking hook is asked first; if it claims the request, nothing else in this method
        // runs.
        if (OnSequenceBlocking != null && OnSequenceBlocking(sequenceType, data, StartSequenceInternal))
        {
            return;
        }

        // A pending substitution is handled in three ways. After goals, celebrations and cards it
        // is queued behind them. For offside, keeper possession and a free kick raised during a
        // card it is left pending. For anything else the substitution starts now and the requested
        // sequence is queued after it.
        if (SubstitutionManager.IsSubstitutionRequested)
        {
            TeamAndPositionParams subParams = SubstitutionManager.GenerateSubstitutionParams();

            if (sequenceType == ESequenceType.Goal ||
                sequenceType == ESequenceType.GoalCelebration ||
                (sequenceType == ESequenceType.Card))
            {
                sequenceOverseer.QueueSequence(ESequenceType.Substitution, subParams);
            }
            // Running GK possession sequence or Card which is queued to GK possession also needs NEW sub sequence instantly because of bug caused by frame delay between IsOut and onDone
            else if (sequenceType == ESequenceType.Offside || sequenceType == ESequenceType.GKPossessionSequence ||
                     (sequenceType == ESequenceType.FreeKick && sequenceOverseer.IsRunningAnySequence &&
                      sequenceOverseer.ActiveSequence is CardSequence)) //Running card when free kick is triggered (on card sequence)
            {
            }
            else
            {
                sequenceOverseer.StartSequence(ESequenceType.Substitution, subParams);
                sequenceOverseer.QueueSequence(sequenceType, data);
                return;
            }
        }

        // With no pending substitution handled above, an idle overseer starts the request at once.
        // A busy one queues it, except that a card, free kick or penalty shot replaces a running
        // keeper possession sequence.
        if (!sequenceOverseer.IsRunningAnySequence)
        {
            sequenceOverseer.StartSequence(sequenceType, data);
        }
        else
        {
            if (sequenceType == ESequenceType.Card || sequenceType == ESequenceType.FreeKick ||
                sequenceType == ESequenceType.PenaltyShot)
            {
                if (sequenceOverseer.ActiveSequence is GKPossessionSequence)
                {
                    sequenceOverseer.StartSequence(sequenceType, data);
                    return;
                }
            }

            sequenceOverseer.QueueSequence(sequenceType, data);
        }
    }

    private void QueueSequenceInternal(ESequenceType sequenceType, SequenceParams data)
    {
        sequenceOverseer.QueueSequence(sequenceType, data);
    }

    /// <summary>
    /// Fixes the clock at the full overtime minute, 90 + 30 = 120 with the defaults, before the
    /// shootout begins.
    /// </summary>
    private void EnterPenaltyShootout()
    {
        gameTimeMinutes = gameTotalMinutes + overtimeTotalMinutes;

        if (OnPenaltyShootoutOverride != null)
        {
            OnPenaltyShootoutOverride();
        }
        else
        {
            // With no override hook, the starting team and the goal are each picked by a fair coin
            // flip; Random.Range with ints excludes the upper bound, so it returns 0 or 1.
            StartPenaltyShootoutInternal(UnityEngine.Random.Range(0, 2) == 0, UnityEngine.Random.Range(0, 2) == 0 ? GameGlobals.Pitch.LeftGoal : GameGlobals.Pitch.RightGoal);
        }
    }

    public static void TriggerPenaltyShootout(bool homeTeamStarts, Goal goal)
    {
        Validate();
        session.StartPenaltyShootoutInternal(homeTeamStarts, goal);
    }

    private void StartPenaltyShootoutInternal(bool homeTeamStarts, Goal goal)
    {
        // The goal is stored first because PenaltyGoal is read through the session while the
        // shootout runs; SetState after the request is a no-op if OnSequenceActivated already
        // switched the state.
        penaltyGoal = goal;
        StartSequenceInternal(ESequenceType.PenaltyShootout, new PenaltyShootoutParams(homeTeamStarts ? TeamManager.Instance.HomeTeam : TeamManager.Instance.AwayTeam, penaltyGoal));
        SetState(EGameState.PenaltyShootout);
    }

    /// <summary>
    /// team picks the side that gets credit for the goal and isScorerPlayerLeftSide picks the side
    /// whose roster holds the scorer, which may differ, for example for an own goal.
    /// </summary>
    public static void TriggerGoalMade(bool isScorerTeamLeftSide, bool isScorerPlayerLeftSide, int playerId, bool invokeCallback = true)
    {
        Validate();

        Team team = TeamManager.Instance.GetTeam(isScorerTeamLeftSide);
        Team scorer = TeamManager.Instance.GetTeam(isScorerPlayerLeftSide);
        Player player = scorer.FindPlayerByRealId(playerId);

        // An unknown id is logged and the first field player of the scorer's side is used, so the
        // goal is still processed.
        if (player == null)
        {
            Debug.LogError("Failed to find player for goal made, id: " + playerId);
            player = scorer.AllFieldPlayers[0];
        }

        session.OnGoalMade(team, player);

        if (invokeCallback)
        {
            BallOut.InvokeGoalMade(team, player);
        }
    }

    void OnGoalMade(Team team, Player player)
    {
        // Goals during a shootout are ignored here; the shootout sequence deals with them itself.
        if (state == EGameState.PenaltyShootout)
        {
            return;
        }

        // The celebration is given the team opposing the credited team.
        GoalCelebrationParams goalParams = new GoalCelebrationParams(TeamManager.Instance.GetOpposingTeam(team), GameGlobals.Pitch.CenterPoint, player);

        // isWaitingOnBallOut means the period's last minute has passed, so this goal also ends the
        // period and the celebration type chosen here makes OnSequenceDeactivated call EndHalf
        // afterwards.
        if (isWaitingOnBallOut)
        {
            bool isDraw = stats.GetGoalCount(TeamManager.Instance.HomeTeam) == stats.GetGoalCount(TeamManager.Instance.AwayTeam);

            if (state == EGameState.FirstPeriodStarted)
            {
                StartSequenceInternal(ESequenceType.HalfEndGoalCelebration, goalParams);
            }
            else if (state == EGameState.SecondPeriodStarted)
            {
                // A level career cup match at the end of the second period gets the half-end
                // celebration, since overtime may follow.
                if (CareerManager.InCareer && CareerManager.GetCurrentCompetition().CompetitionType == CompetitionDefines.ECompetitionType.Cup && isDraw)
                {
                    StartSequenceInternal(ESequenceType.HalfEndGoalCelebration, goalParams);
                }
                else
                {
                    StartSequenceInternal(ESequenceType.GameEndGoalCelebration, goalParams);
                }
            }
            else if (state == EGameState.FirstOvertimePeriodStarted)
            {
                StartSequenceInternal(ESequenceType.HalfEndGoalCelebration, goalParams);
            }
            else if (isDraw)
            {
                StartSequenceInternal(ESequenceType.DrawGameEndGoalCelebration, goalParams);
            }
            else
            {
                StartSequenceInternal(ESequenceType.GameEndGoalCelebration, goalParams);
            }
        }
        else
        {
            StartSequenceInternal(ESequenceType.GoalCelebration, goalParams);

            // The celebration may have been started with the substitution already queued by
            // StartSequenceInternal; this queues another substitution request after it.
            if (SubstitutionManager.IsSubstitutionRequested)
            {
                QueueSequenceInternal(ESequenceType.Substitution, SubstitutionManager.GenerateSubstitutionParams());
            }
        }
    }

    public static void TriggerThrowIn(bool isLeftTeam, Vector2 outPos, bool invokeCallback = true)
    {
        Validate();

        Team team = TeamManager.Instance.GetTeam(isLeftTeam);
        session.OnThrowIn(team, outPos);

        if (invokeCallback)
        {
            BallOut.InvokeThrowIn(team, outPos);
        }
    }

    void OnThrowIn(Team team, Vector2 position)
    {
        StartSequenceInternal(ESequenceType.ThrowIn, new TeamAndPositionParams(team, position));
    }

    public static void TriggerCornerKick(bool isLeftTeam, Vector2 position, bool invokeCallback = true)
    {
        Validate();

        // The corner side comes from where the ball left the pitch, while the corner spot is
        // chosen on the opposite team's side through !isLeftTeam.
        bool isLeftSide = GameGlobals.Pitch.IsPointLeftOfGoal(position);
        Team team = TeamManager.Instance.GetTeam(isLeftTeam);
        Vector2  cornerPosition = GameGlobals.Pitch.GetCornerPosition(isLeftSide, !isLeftTeam);

        session.OnCornerKick(team, cornerPosition);

        if (invokeCallback)
        {
            BallOut.InvokeCornerKick(team, cornerPosition);
        }
    }

    void OnCornerKick(Team team, Vector2 position)
    {
        StartSequenceInternal(ESequenceType.CornerKick, new TeamAndPositionParams(team, position));
    }

    public static void TriggerGoalKick(bool isLeftTeam, Vector2 position, bool invokeCallback = true)
    {
        Validate();

        bool isLeftSide = GameGlobals.Pitch.IsPointLeftOfGoal(position);

        // The restart spot and the penalty area of the kicking team's goal are worked out here;
        // the same values are computed again for the callback.
        session.OnGoalKick(TeamManager.Instance.GetTeam(isLeftTeam), GameGlobals.Pitch.GetGoalAreaCornerPosition(isLeftSide, isLeftTeam), isLeftTeam ? GameGlobals.Pitch.LeftGoal.PenaltyArea : GameGlobals.Pitch.RightGoal.PenaltyArea);

        if (invokeCallback)
        {
            BallOut.InvokeGoalKick(TeamManager.Instance.GetTeam(isLeftTeam), GameGlobals.Pitch.GetGoalAreaCornerPosition(isLeftSide, isLeftTeam), isLeftTeam ? GameGlobals.Pitch.LeftGoal.PenaltyArea : GameGlobals.Pitch.RightGoal.PenaltyArea);
        }
    }

    void OnGoalKick(Team team, Vector2 position, Rect penaltyArea)
    {
        StartSequenceInternal(ESequenceType.GoalKick, new GoalKickParams(team, position, penaltyArea));
    }

    public static void TriggerGKPossession(bool isLeftTeam)
    {
        Validate();
        session.OnGKPosession(TeamManager.Instance.GetTeam(isLeftTeam));
    }

    private void OnGKPosession(Team team)
    {
        Player keeper = team.GoalKeeper;
        // The keeper's current collision point is the restart position, and the penalty area
        // belongs to the goal that the keeper's AI is defending.
        StartSequenceInternal(ESequenceType.GKPossessionSequence, new GoalKickParams(team, keeper.Physics.CollisionPoint, keeper.PlayerAI.GoalKeeperAI.Goal.PenaltyArea));
    }

    public static void TriggerFoul(bool isLeftTeam, int penalizedPlayerId, int victimId, FoulCheck.EFoulType foulType, FoulCheck.ECardType cardType, Vector3 foulPosition, bool invokeCallback = true)
    {
        Validate();

        Team penaltyTeam = TeamManager.Instance.GetTeam(isLeftTeam);
        Player penaltyPlayer = penaltyTeam.FindPlayerByRealId(penalizedPlayerId);
        // The victim is looked up on the team opposing the penalized team.
        Player victim = TeamManager.Instance.GetOpposingTeam(penaltyTeam).FindPlayerByRealId(victimId);

        // Unknown ids are logged and replaced by the first field player of the right team, so a
        // sequence is still started.
        if (penaltyPlayer == null)
        {
            Debug.LogError("Failed to find penalized player!");
            penaltyPlayer = penaltyTeam.AllFieldPlayers[0];
        }

        if (victim == null)
        {
            Debug.LogError("Failed to find victim player!");
            victim = TeamManager.Instance.GetOpposingTeam(penaltyTeam).AllFieldPlayers[0];
        }

        // Listeners of the foul callback are notified first, then the session handles the foul
        // directly rather than through the event.
        GameGlobals.FoulCheck.InvokeFoulCallback(penaltyPlayer, victim, cardType, foulType);
        // foulPosition is a Vector3 and OnFoulOccurred takes a Vector2; Unity's implicit
        // conversion drops z.
        session.OnFoulOccurred(penaltyPlayer, victim, foulType, cardType, foulPosition);
    }

    /// <summary>
    /// A foul can bring both a card and a restart. The card is requested first, so the free kick or
    /// penalty shot is usually queued behind it, unless a keeper possession sequence lets it start
    /// at once.
    /// </summary>
    void OnFoulOccurred(Player penalizedPlayer, Player victim, FoulCheck.EFoulType foulType, FoulCheck.ECardType cardType, Vector2 foulPosition)
    {
        if (cardType != FoulCheck.ECardType.None)
        {
            StartSequenceInternal(ESequenceType.Card, new CardSequenceParams(penalizedPlayer, foulPosition, cardType));
        }

        if (foulType != FoulCheck.EFoulType.None)
        {
            // Ball-out checks are switched off while the set piece is being set up.
            GameGlobals.BallOut.TurnChecksOnOff(false);

            if (foulType == FoulCheck.EFoulType.FreeKick)
            {
                StartSequenceInternal(ESequenceType.FreeKick, new TeamAndPositionParams(victim.Team, foulPosition));
            }
            else if (foulType == FoulCheck.EFoulType.PenaltyShot)
            {
                // The penalty is taken at the goal opposite the victim's side.
                Goal goal = victim.IsOnLeftSide ? GameGlobals.Pitch.RightGoal : GameGlobals.Pitch.LeftGoal;
                StartSequenceInternal(ESequenceType.PenaltyShot, new PenaltyShotParams(victim.Team, goal.PenaltySpot, goal.PenaltyArea));
                isPenaltyShotActive = true;
                // penaltyGoal is cleared because it applies only to a shootout, not a single
                // penalty shot.
                penaltyGoal = null;
            }
        }
    }

    public static void TriggerOffside(bool isLeftTeam, int playerId, Vector3 offsidePosition, bool invokeCallback = true)
    {
        Validate();

        Team team = TeamManager.Instance.GetTeam(isLeftTeam);
        // Multiplayer matches look up players by real id, other modes by local id.
        Player offsidePlayer = GameMode.IsMultiplayer() ? team.FindPlayerByRealId(playerId) : team.FindPlayerById(playerId);

        if (offsidePlayer == null)
        {
            Debug.LogError("Failed to find offside player!");
            offsidePlayer = team.AllFieldPlayers[0];
        }

        session.OnOffsideOffense(offsidePlayer, offsidePosition);

        if (invokeCallback)
        {
            // The session's own handler is taken off before raising the event, so other listeners
            // are told without OnOffsideOffense running a second time, and then put back.
            OffsideCheck.EventOffsideOffense -= session.OnOffsideOffense;
            OffsideCheck.EventOffsideOffense(offsidePlayer, offsidePosition);
            OffsideCheck.EventOffsideOffense += session.OnOffsideOffense;
        }
    }

    void OnOffsideOffense(Player offsidePlayer, Vector2 offensePosition)
    {
        // Ignored while any sequence runs. Otherwise the offside sequence starts and the free kick
        // for the opposing team, requested while it runs, goes to the queue.
        if (!sequenceOverseer.IsRunningAnySequence)
        {
            GameGlobals.BallOut.TurnChecksOnOff(false);
            StartSequenceInternal(ESequenceType.Offside, new OffsideSequenceParams(offsidePlayer, offensePosition));
            StartSequenceInternal(ESequenceType.FreeKick, new TeamAndPositionParams(TeamManager.Instance.GetOpposingTeam(offsidePlayer.Team), offensePosition));
        }
    }

    void OnSequenceActivated(ESequenceType type)
    {
        // The state switches as soon as the shootout sequence becomes active, whether it was
        // started directly or from the queue.
        if (type == ESequenceType.PenaltyShootout)
        {
            SetState(EGameState.PenaltyShootout);
        }
    }

    void OnSequenceDeactivated(ESequenceType type)
    {
        // The end of a kick-off starts the pending period: it resumes the clock and sets the match
        // minute to the period's start.
        if (type == ESequenceType.KickOff)
        {
            if (state == EGameState.FirstPeriodNotStarted ||
                state == EGameState.SecondPeriodNotStarted ||
                state == EGameState.FirstOvertimePeriodNotStarted ||
                state == EGameState.SecondOvertimePeriodNotStarted)
            {
                isWaitingOnBallOut = false;

                if (state == EGameState.FirstPeriodNotStarted)
                {
                    SetState(EGameState.FirstPeriodStarted);
                }
                else if (state == EGameState.SecondPeriodNotStarted)
                {
                    // With the default 90 minutes this is minute 45; the overtime cases give 90
                    // and 90 + 30 / 2 = 105.
                    gameTimeMinutes = gameTotalMinutes / 2;
                    SetState(EGameState.SecondPeriodStarted);
                }
                else if (state == EGameState.FirstOvertimePeriodNotStarted)
                {
                    gameTimeMinutes = gameTotalMinutes;
                    SetState(EGameState.FirstOvertimePeriodStarted);
                }
                else if (state == EGameState.SecondOvertimePeriodNotStarted)
                {
                    gameTimeMinutes = gameTotalMinutes + overtimeTotalMinutes / 2;
                    SetState(EGameState.SecondOvertimePeriodStarted);
                }
            }
        }
        else if (type == ESequenceType.HalfEndGoalCelebration || type == ESequenceType.GameEndGoalCelebration || type == ESequenceType.DrawGameEndGoalCelebration || type == ESequenceType.PenaltyShootout)
        {
            // These sequences end a period, so EndHalf runs when they finish instead of when the
            // ball goes out.
            EndHalf();
        }
        else if (type == ESequenceType.PenaltyShot)
        {
            isPenaltyShotActive = false;
        }
    }

    void OnBallOut(BallOut.EBallOutType type)
    {
        // HalfOver ends the period only when no sequence is running; a running end-of-half
        // sequence calls EndHalf itself when it finishes.
        if (type == BallOut.EBallOutType.HalfOver)
        {
            if (!sequenceOverseer.IsRunningAnySequence)
            {
                EndHalf();
            }
        }
        else
        {
            // Any other ball-out stops the clock until something sets IsGamePaused back to false.
            isPaused = true;
        }
    }

    public static void TriggerEndHalf()
    {
        Validate();
        session.EndHalf();
    }

    /// <summary>
    /// Advances the period state machine. A finished first period or first overtime gets a
    /// half-time sequence. A finished second period leads to overtime or game over by
    /// OnOvertimeCheck. A finished second overtime leads to penalties if the goals are level,
    /// otherwise to game over. A finished shootout ends the match.
    /// </summary>
    void EndHalf()
    {
        // Cleared first so the clock can run again once the next kick-off has finished.
        isWaitingOnBallOut = false;

        if (state == EGameState.FirstPeriodStarted)
        {
            gameTimeSeconds = 0.0f;
            period = EGamePeriod.Second;
            InvokeHalfTimeEvent();
            StartSequenceInternal(ESequenceType.HalfTime, null);
            SetState(EGameState.SecondPeriodNotStarted);
        }
        else if (state == EGameState.SecondPeriodStarted)
        {
            if (OnOvertimeCheck == null)
            {
                throw new Exception("OnOvertimeCheck must be set!");
            }

            if (OnOvertimeCheck())
            {
                period = EGamePeriod.FirstOvertime;
                gameTimeSeconds = 0.0f;
                InvokeHalfTimeEvent();
                StartSequenceInternal(ESequenceType.HalfTime, null);
                SetState(EGameState.FirstOvertimePeriodNotStarted);
            }
            else
            {
                GameOverInternal();
            }
        }
        else if (state == EGameState.FirstOvertimePeriodStarted)
        {
            period = EGamePeriod.SecondOvertime;
            gameTimeSeconds = 0.0f;
            InvokeHalfTimeEvent();
            StartSequenceInternal(ESequenceType.HalfTime, null);
            SetState(EGameState.SecondOvertimePeriodNotStarted);
        }
        else if (state == EGameState.SecondOvertimePeriodStarted)
        {
            if (stats.GetGoalCount(TeamManager.Instance.HomeTeam) == stats.GetGoalCount(TeamManager.Instance.AwayTeam))
            {
                period = EGamePeriod.Penalties;
                EnterPenaltyShootout(); // Penalties created here
            }
            else
            {
                GameOverInternal();
            }
        }
        else if (state == EGameState.PenaltyShootout)
        {
            GameOverInternal();
        }
        else
        {
            // A call from a NotStarted or GameOver state is only logged and changes nothing.
            Debug.LogError("Invalid state for half time trigger: " + state);
        }
    }

    void InvokeHalfTimeEvent()
    {
        if (OnHalfTime != null)
        {
            // Scores are given from the player-controlled side's view, first player then opponent.
            OnHalfTime(stats.GetGoalCount(TeamManager.Instance.PlayerControlledTeam), stats.GetGoalCount(TeamManager.Instance.OpponentControlledTeam));
        }
    }

    public static void TriggerGameOver()
    {
        Validate();
        session.GameOverInternal();
    }

    void GameOverInternal()
    {
        TeamManager teams = TeamManager.Instance;

        if (OnGameOver != null)
        {
            // Listeners get the final score in player-then-opponent order, before the stats are
            // finalized and the state changes.
            OnGameOver(stats.GetGoalCount(teams.PlayerControlledTeam), stats.GetGoalCount(teams.OpponentControlledTeam));
        }

        // The opponent's possession is derived as the rest of 100, e.g. 58 for the player gives 42
        // for the opponent.
        stats.GetTeamStats(teams.OpponentControlledTeam).FinalizePossession(100 - stats.GetTeamStats(teams.PlayerControlledTeam).Possession);

        gameTimeSeconds = 0.0f;
        period = EGamePeriod.End;
        SetState(EGameState.GameOver);
        // The state is set to GameOver before the outro is requested, so listeners see game over
        // first.
        StartSequenceInternal(ESequenceType.Outro, null);
    }

    public static void EndGame(bool showAd)
    {
        Validate();
        session.EndGameInternal(showAd);
    }

    private void EndGameInternal(bool showAd)
    {
        // A second EndGame call is logged and ignored, so the scene is loaded once.
        if (isEndingGame)
        {
            Debug.LogError("Game is already ending!");
            return;
        }

        isEndingGame = true;
        TimeHandler.ClearQueuedTimeScale();
        AchievementHandler.StopGameTracking();

        if (showAd)
        {
            // The stored counter alternates between 0 and 1. From 0 the ad is skipped and 1 is
            // stored. From 1 the ad stays on and -1 is incremented to store 0. So every second
            // game may show an ad.
            int gp = PlayerPrefs.GetInt("ads_games_played", 0);
            
            if (gp < 1)
            {
                showAd = false;
            }
            else
            {
                gp = -1;
            }
            
            PlayerPrefs.SetInt("ads_games_played", ++gp);
        }

        if(OnPreGameEnd == null)
        {
            throw new Exception("OnPreGameEnd must be set!");
        }

        string postLoadMessage = OnPreGameEnd();

        // The callback runs after the menu scene has loaded. It notifies listeners, then cleans up
        // and restores the time scale, and calls waitFunc last to let the loader continue.
        LoadingScene.LoadLevel(Scenes.MenuSceneName, postLoadMessage, delegate (Action waitFunc)
        {
            if (OnGameEnded != null)
            {
                OnGameEnded();
            }
            CleanUp();
            Time.timeScale = 1.0f; // Needed if quitting game without matchresult Continue press
            waitFunc();
        });
    }

    private void CleanUp()
    {
        // Order matters: shared managers are torn down before Release, because Release clears the
        // session and any later static access would throw.
        Coroutiner.StopAllRoutines();
        if (PlayerController.HasInstance) PlayerController.Instance.enabled = false;
        if (DatabaseManager.HasInstance) DatabaseManager.Destroy();
        if (TeamManager.HasInstance)
        {
            TeamManager.Instance.EndGame();
        }

        // TeamManager.Destroy is called even when HasInstance was false, after EndGame was given
        // the chance to run on an existing instance.
        TeamManager.Destroy();
        SubstitutionManager.ResetSubstitutionManager();
        Release();
    }
    
    /// <summary>
    /// True exactly on the period's final minute: with 90 and 30 these are 45, 90, 105 and 120,
    /// each only in the matching started state.
    /// </summary>
    bool IsPeriodEnding()
    {
        return state == EGameState.FirstPeriodStarted && gameTimeMinutes == gameTotalMinutes / 2 ||
            state == EGameState.SecondPeriodStarted && gameTimeMinutes == gameTotalMinutes ||
            state == EGameState.FirstOvertimePeriodStarted && gameTimeMinutes == gameTotalMinutes + overtimeTotalMinutes / 2 ||
            state == EGameState.SecondOvertimePeriodStarted && gameTimeMinutes == gameTotalMinutes + overtimeTotalMinutes;
    }

    /// <summary>
    /// False when idle. Otherwise true if the active sequence type is one of the given types; with
    /// no types it is always false.
    /// </summary>
    public static bool IsRunningSequence(params ESequenceType[] types)
    {
        Validate();

        ESequenceType? activeType = session.sequenceOverseer.GetActiveSequenceType();

        if (activeType == null)
        {
            return false;
        }

        for (int i = 0; i < types.Length; i++)
        {
            if (activeType == types[i])
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// False when idle or when the active type is in the ignore list; e.g. an active ThrowIn with
    /// ignore ThrowIn gives false.
    /// </summary>
    public static bool IsRunningAnySequenceExcept(params ESequenceType[] ignore)
    {
        Validate();
        ESequenceType? activeType = session.sequenceOverseer.GetActiveSequenceType();

        if (activeType == null)
        {
            return false;
        }

        for (int i = 0; i < ignore.Length; i++)
        {
            if (activeType == ignore[i])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// True when idle or when the active type is one of the given types; with an empty list it is
    /// true only when idle.
    /// </summary>
    public static bool IsNotRunningAnySequenceOr(params ESequenceType[] orSequences)
    {
        Validate();
        ESequenceType? activeType = session.sequenceOverseer.GetActiveSequenceType();

        if (activeType == null)
        {
            return true;
        }

        for (int i = 0; i < orSequences.Length; i++)
        {
            if (activeType == orSequences[i])
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true if multiplayer sequence is not active and robot team input sync is allowed in multiplayer
    /// </summary>
    public static bool IsMPSequenceTeamSyncable(Player player = null) // player == null -> check any sequence
    {
        // With a player, it also fails while a running sequence reports that player as controlled
        // by that sequence.
        return IsNotRunningAnySequenceOr(ESequenceType.ThrowIn, ESequenceType.CornerKick, ESequenceType.FreeKick) &&
               (player == null || !IsRunningAnySequence || !SequenceOverseer.ActiveSequence.GetIsPlayerControlled(player));
    }

    public void SetState(EGameState nextState)
    {
        // Repeated states are dropped so OnGameStateChange fires only on real changes, which lets
        // the shootout state be set from two places without a duplicate event.
        if(state == nextState){
            return;
        }
        state = nextState;

        if (OnGameStateChange != null)
        {
            OnGameStateChange(state);
        }
    }
}
