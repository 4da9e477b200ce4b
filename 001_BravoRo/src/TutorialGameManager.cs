/*
 * Runs the tutorial and free-play scene. Initialize gets the SequenceOverseer, sets up two teams
 * from the database cut to three players each, and hides every player once the teams load.
 * StartCorrectSequence then waits for initialization and starts free play or the tutorial,
 * depending on a PlayerPrefs key. Sequences take players from the bench with GetNewPlayer and send
 * them back with ReturnFieldPlayer. MovePlayerFromTo walks a player along waypoints using a
 * temporary StepwiseRunAI that a coroutine drives. When the ball goes out, the code waits a fixed
 * delay or until the ball settles, then restarts the active sequence or, in free play, resets the
 * ball.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Velverix.Utilities;

[RequireComponent(typeof(SequenceOverseer))]
public class TutorialGameManager : MonoBehaviour
{
    public Vector2 m_pitchScale = Vector2.one;
    public Vector2 m_pitchOffset = Vector2.zero;

    public static System.Action EventBallOut;
    /// <summary>
    /// Raised from Update only when the active sequence changes. It carries that sequence's header
    /// key, or an empty string when no sequence is active.
    /// </summary>
    public static System.Action<string> EventSequenceInfo;

    public GameSettings m_gameSettings;
    public GameObject m_headers;
    public GameObject m_visualsParent;
    public FreePlay m_freePlaySequence;
    /// <summary>
    /// Each checkbox must have a CanvasGroup, because HideAllInstructions and ResetAllInstructions
    /// fetch one with GetComponent.
    /// </summary>
    public List<UICheckbox> m_allInstructions;
    public CanvasGroup m_instructionBigWidget;
    public Text m_instructionBigLabel;
    public CameraFollowTarget m_cameraFollowTarget;
    public CanvasGroup m_buttonsGroup;
    public GameObject m_tutorialButton;

    /// <summary>
    /// Update switches this on or off to match whether the free-play sequence is running, and
    /// StartTutorial hides it.
    /// </summary>
    public GameObject playerIndicatorsUI;

    // Singleton instance.
    private static TutorialGameManager s_instance = null;

    /// <summary>
    /// Stays null until Initialize runs. Until then, Update skips sequence reporting and
    /// DeactivateActiveSequence does nothing.
    /// </summary>
    private SequenceOverseer m_sequenceOverseer = null;
    /// <summary>
    /// Set by OnTeamsLoaded; its first team becomes the player team and its second the opponent
    /// team.
    /// </summary>
    private Team m_playerTeam = null;
    private Team m_opponentTeam = null;
    /// <summary>
    /// The last active sequence Update has seen, so EventSequenceInfo fires only on a change.
    /// </summary>
    private Sequence m_sequence = null;
    /// <summary>
    /// Set at the end of Setup and cleared by CloseTutorial. StartRoutine waits on it, so no
    /// sequence starts until Initialize has completed.
    /// </summary>
    private bool m_isInitialized = false;
    /// <summary>
    /// Stops StartTutorial from making a second ReturnPlayers call while free-play players are
    /// still being returned.
    /// </summary>
    private bool m_isReturningPlayers = false;

    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static TutorialGameManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                // Throws instead of returning null; callers that may run without a manager should
                // check HasInstance first.
                throw new UnityException("TutorialGameManager: Missing instance!");
            }
            return s_instance;
        }
    }

    /// <summary>
    /// Asks whether singleton instance exists.
    /// </summary>
    public static bool HasInstance
    {
        get { return s_instance != null; }
    }

    private void Awake()
    {
        if (s_instance != null)
        {
            // A second manager in the scene throws here, leaving the first one as the instance.
            throw new UnityException("TutorialGameManager: Only one instance allowed!");
        }
        s_instance = this;
    }

    /// <summary>
    /// Gets the player team.
    /// </summary>
    public Team PlayerTeam       { get { return m_playerTeam; } }

    /// <summary>
    /// Gets the sequence overseer.
    /// </summary>
    public SequenceOverseer SequenceOverseer    { get { return m_sequenceOverseer; } }

    /// <summary>
    /// Gets the camera follow target.
    /// </summary>
    public CameraFollowTarget CameraFollowTarget        { get { return m_cameraFollowTarget; } }

    /// <summary>
    /// A reference comparison against the free-play sequence set in the inspector. It reads
    /// m_sequenceOverseer, so Initialize must have run first.
    /// </summary>
    public bool IsPlayingFreePlay   { get { return m_sequenceOverseer.ActiveSequence == m_freePlaySequence; } }
    /// <summary>
    /// True for any active sequence other than free play, and false when nothing is active.
    /// </summary>
    public bool IsPlayingTutorial   { get { return m_sequenceOverseer.ActiveSequence != null && !IsPlayingFreePlay; } }

    // Use this for initialization
    void Start()
    {
        HideAllInstructions(true);
    }

    void OnEnable()
    {
        // Stops any wait left over from an earlier enable before starting a new one.
        StopAllCoroutines();

        StartCoroutine(WaitForBallRoutine());
    }

    /// <summary>
    /// Checks once per frame until a Ball singleton exists. It then turns ball-out checks on,
    /// subscribes OnBallOut, resets the time scale and re-enables the player controller. OnDisable
    /// removes the subscription, so each enable adds exactly one.
    /// </summary>
    private IEnumerator WaitForBallRoutine()
    {
        while (!Ball.HasInstance)
        {
            yield return new WaitForEndOfFrame();
        }
        if (GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.TurnChecksOnOff(true, true);
            GameGlobals.BallOut.EventBallOut += OnBallOut;
        }
        else
        {
            Debug.LogWarning("Running game without ball out!");
        }

        GameGlobals.ResetTimeScale();

        TimeHandler.UsePlayerMaxSpeed = false;
        if (PlayerController.HasInstance)
        {
            PlayerController.Instance.enabled = true;
        }
    }

    void OnDisable()
    {
        if (GameGlobals.BallOut != null)
        {
            // Unsubscribing here means a disabled manager never reacts to the ball going out.
            GameGlobals.BallOut.EventBallOut -= OnBallOut;
        }
        StopAllCoroutines();
    }

    // Update is called once per frame
    void Update()
    {
        // Show the player indicators only during free play.
        if (!playerIndicatorsUI.activeSelf && GameSession.IsRunningSequence(ESequenceType.TutorialFreePlay))
            playerIndicatorsUI.SetActive(true);

        else if (playerIndicatorsUI.activeSelf && !GameSession.IsRunningSequence(ESequenceType.TutorialFreePlay))
            playerIndicatorsUI.SetActive(false);

        // The active sequence is tracked only while EventSequenceInfo has a subscriber, so a late
        // subscriber gets the current header on the next Update that sees a change.
        if (EventSequenceInfo != null && m_sequenceOverseer != null)
        {
            if (m_sequence != m_sequenceOverseer.ActiveSequence)
            {
                m_sequence = m_sequenceOverseer.ActiveSequence;
                if (m_sequence == null)
                {
                    EventSequenceInfo(string.Empty);
                }
                else
                {
                    // Any non-free-play sequence is read as a TutorialSequenceBase to get its
                    // m_headerKey.
                    TutorialSequenceBase sequence = m_sequence as TutorialSequenceBase;
                    EventSequenceInfo(sequence.m_headerKey);
                }
            }
        }
        // Stop Player AI
        if (m_playerTeam != null && m_playerTeam.AllFieldPlayers != null)
        {
            // This runs every frame, so a PlayerAI that something else enables on a player-team
            // field player is switched off again in the next Update. Every such player needs a
            // PlayerAI component.
            foreach (Player player in m_playerTeam.AllFieldPlayers)
            {
                PlayerAI ai = player.GetComponent<PlayerAI>();
                ai.enabled = false;
            }
        }
    }

    public void Initialize()
    {
        // Setup runs only once; later calls do nothing until CloseTutorial clears m_isInitialized.
        if (!m_isInitialized)
        {
            m_sequenceOverseer = GetComponent<SequenceOverseer>();
            if (!GameSettings.Current.IsValid)
            {
                // An invalid GameSettings is only logged, and setup goes on.
                Debug.LogError("GAME SETTINGS IS NOT VALID!");
            }
            Setup();
        }
    }

    /// <summary>
    /// Prepares the overseer, then subscribes OnTeamsLoaded before any TeamManager calls. That way
    /// the handler is already in place if those calls raise the load event.
    /// </summary>
    private void Setup()
    {
        m_sequenceOverseer.Setup();

        TeamManager.EventTeamsLoaded += OnTeamsLoaded;
        TeamManager teamManager = TeamManager.Instance;
        // Indices 0 and 1 are read without checks, so the database must return at least two teams.
        List<TeamData> teams = DatabaseManager.Instance.GetTeamsRandom(2);
        FullTeamData team1 = teams[0].GetFullTeamData();
        FullTeamData team2 = teams[1].GetFullTeamData();

        teamManager.Setup(team1, team2, true);
        teamManager.PlayerControlledTeam.AssignPlayerDynamicInfos(false);
        teamManager.PrepareForGame(EFormationType.T442, true);

        // RestrictNumberOfPlayers(3) is applied after PrepareForGame and before StartGame.
        team1.RestrictNumberOfPlayers(3);
        team2.RestrictNumberOfPlayers(3);

        teamManager.StartGame(true);

        // If the manager was inactive, activating it runs OnEnable and starts the wait for the
        // ball.
        gameObject.SetActive(true);
        m_visualsParent.SetActive(true);

        m_cameraFollowTarget.gameObject.SetActive(true);
        m_cameraFollowTarget.Initialize();

        // The arena view is set 0.1 seconds after the camera target is initialized, not straight
        // away.
        StartCoroutine(SetArenaViewDelayedRoutine());

        m_isInitialized = true;
    }

    IEnumerator SetArenaViewDelayedRoutine()
    {
        yield return new WaitForSeconds(0.1f);

        m_cameraFollowTarget.SetStateToArenaView(true, null);
    }

    public void StartCorrectSequence()
    {
        gameObject.SetActive(true);

        // The routine goes through Coroutiner rather than this component's StartCoroutine. It then
        // waits frame by frame for m_isInitialized.
        Coroutiner.StartRoutine(StartRoutine());
    }

    private IEnumerator StartRoutine()
    {
        while (!m_isInitialized)
        {
            yield return new WaitForEndOfFrame();
        }

        // Only the key's presence matters: any stored value counts as a finished tutorial and
        // opens free play.
        if (PlayerPrefs.HasKey(TutorialCompleted.TutorialCompleteKey))
            StartFreePlay();

        else
            StartTutorial();
    }

    /// <summary>
    /// From free play, the players are returned first and TakeControl starts in the callback. From
    /// an idle state it starts at once. If a tutorial is already running, no new sequence starts;
    /// only the indicators and buttons change.
    /// </summary>
    public void StartTutorial()
    {
        if (IsPlayingFreePlay)
        {
            if (!m_isReturningPlayers)
            {
                // Set before ReturnPlayers and cleared in its callback, so repeated presses while
                // players walk off start only one tutorial.
                m_isReturningPlayers = true;
                
                m_freePlaySequence.ReturnPlayers(() =>
                {
                    ResetAllInstructions();

                    m_isReturningPlayers = false;

                    m_sequenceOverseer.StartSequence(ESequenceType.TutorialTakeControl);

                    m_tutorialButton.SetActive(false);
                });
            }
        }
        else if (!IsPlayingTutorial)
        {
            ResetAllInstructions();

            m_sequenceOverseer.StartSequence(ESequenceType.TutorialTakeControl);

            m_tutorialButton.SetActive(false);
        }

        playerIndicatorsUI.SetActive(false);

        // Fades the other buttons to 0.1 alpha while the tutorial runs.
        FadeButtons(true);
    }

    /// <summary>
    /// Starts free play, hides the instructions at once and brings the buttons back to full alpha.
    /// </summary>
    private void StartFreePlay()
    {
        m_sequenceOverseer.StartSequence(ESequenceType.TutorialFreePlay);

        HideAllInstructions(true);

        FadeButtons(false);

        m_tutorialButton.SetActive(true);
    }

    public void CloseTutorial()
    {
        // Does nothing if the manager is already inactive, so a second call has no effect.
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            m_tutorialButton.SetActive(true);
            // Clearing this makes the next Initialize run Setup again, and makes StartRoutine wait
            // for it.
            m_isInitialized = false;
            m_isReturningPlayers = false;

            TimeHandler.SetTimeScale(1f, false);
            TutorialGameManager.Instance.DeactivateActiveSequence();
            TutorialGameManager.Instance.gameObject.SetActive(false);
            // Both teams are reset, including any players that sequences moved between bench and
            // field.
            TeamManager.Instance.m_team1.Reset();
            TeamManager.Instance.m_team2.Reset();

            FadeButtons(false);
        }
    }

    private void OnTeamsLoaded(Team team1, Team team2)
    {
        m_playerTeam = team1;
        m_opponentTeam = team2;

        // Unsubscribes straight away, so each subscription made in Setup handles exactly one load.
        TeamManager.EventTeamsLoaded -= OnTeamsLoaded;
        InitializeTeams();
    }

    private void InitializeTeams()
    {
        // Does nothing unless both teams were received.
        if (m_playerTeam != null && m_opponentTeam != null)
        {
            // Disable and hide all players.
            Vector2 hidePos = new Vector2(float.MaxValue, float.MaxValue);
            foreach (Player player in m_playerTeam.AllFieldPlayers)
            {
                // Every player is teleported to (float.MaxValue, float.MaxValue), deactivated and
                // made uncontrollable. GetNewPlayer later brings players back one at a time.
                player.Physics.Teleport(hidePos);
                player.gameObject.SetActive(false);
                player.CanBeControlled = false;
            }
            foreach (Player player in m_playerTeam.BenchedPlayers)
            {
                player.Physics.Teleport(hidePos);
                player.gameObject.SetActive(false);
                player.CanBeControlled = false;
            }
            foreach (Player player in m_opponentTeam.AllFieldPlayers)
            {
                player.Physics.Teleport(hidePos);
                player.gameObject.SetActive(false);
                player.CanBeControlled = false;
            }
            foreach (Player player in m_opponentTeam.BenchedPlayers)
            {
                player.Physics.Teleport(hidePos);
                player.gameObject.SetActive(false);
                player.CanBeControlled = false;
            }

            // Put the ball in the center.
            Ball.Instance.SetStartPosition();
        }
    }

    private void DeactivateActiveSequence()
    {
        if (m_sequenceOverseer != null)
        {
            m_sequenceOverseer.DeactivateActiveSequence();
        }
    }

    public void HideAllInstructions(bool instant)
    {
        foreach (UICheckbox checkbox in m_allInstructions)
        {
            if (instant)
            {
                checkbox.gameObject.SetActive(false);
            }
            else
            {
                // A non-instant hide fades the CanvasGroup alpha to 0 over 0.5 seconds with a sine
                // ease, then deactivates the checkbox when the fade completes.
                Go.to(checkbox.GetComponent<CanvasGroup>(), 0.5f, new GoTweenConfig().floatProp("alpha", 0f).setEaseType(GoEaseType.SineInOut)
                    .onComplete(t => checkbox.gameObject.SetActive(false)));
            }
        }
    }

    public void ResetAllInstructions()
    {
        foreach (UICheckbox checkbox in m_allInstructions)
        {
            // Each checkbox is unchecked and shown at half alpha. The big label is hidden, and its
            // parent's alpha goes back to 1.
            checkbox.SetIsDone(false);
            checkbox.gameObject.SetActive(true);
            checkbox.GetComponent<CanvasGroup>().alpha = 0.5f;
        }

        m_instructionBigLabel.transform.parent.GetComponent<CanvasGroup>().alpha = 1f;
        m_instructionBigLabel.gameObject.SetActive(false);
    }

    public Player FindPlayer(EFormationPosition position, bool opponentTeam = false)
    {
        // Returns the first field player whose current dynamic position matches, or null if none
        // does.
        Team team = (opponentTeam ? m_opponentTeam : m_playerTeam);//Player team default value: m_playerTeam
        foreach (Player player in team.AllFieldPlayers)
        {
            if (player.Info.DynamicInfo.CurrentPosition == position)
            {
                return player;
            }
        }
        return null;
    }

    /// <summary>
    /// Finds the closest field player in comparison to the target player.
    /// </summary>
    /// <param name="targetPlayer">The target player.</param>
    /// <returns>The closest player.</returns>
    public Player FindClosestFieldPlayer(Player targetPlayer, bool onPlayerTeam = true)
    {
        // Returns null for a team with no field players; otherwise the first entry of
        // GetClosestPlayers, or null if that list is empty.
        Team team = onPlayerTeam ? m_playerTeam : m_opponentTeam;
        if (team.AllFieldPlayers.Count == 0)
        {
            return null;
        }

        List<Player> closestPlayers = team.GetClosestPlayers(targetPlayer);

        return closestPlayers.Count > 0 ? closestPlayers[0] : null;
    }

    public Player FindClosestFieldPlayer(Vector2 position, bool onPlayerTeam)
    {
        Team team = onPlayerTeam ? m_playerTeam : m_opponentTeam;
        // Also covers a null AllFieldPlayers list, then hands the search to Team.FindClosestPlayer
        // with every option off or null.
        if (team.AllFieldPlayers == null || team.AllFieldPlayers.Count == 0)
        {
            return null;
        }

        return team.FindClosestPlayer(position, false, null, false, false);
    }

    public Player GetNewPlayer(bool onPlayerTeam, bool disableAI = false)
    {
        Team team = onPlayerTeam ? m_playerTeam : m_opponentTeam;
        // Candidates are benched-list players whose PitchIndex is neither Benched nor GoalKeeper.
        // Random.Range excludes its upper bound for ints, so with 3 candidates the index is 0, 1
        // or 2, and all of them can be picked.
        List<Player> players = team.BenchedPlayers.FindAll(p => p.PitchIndex != EPitchIndex.Benched && p.PitchIndex != EPitchIndex.GoalKeeper);
        Player player = players.Count > 0 ? players[Random.Range(0, players.Count)] : null;
        if (player == null)
        {
            Debug.LogError("Failed to get new player!");
            return null;
        }

        // Activate new player.
        player.gameObject.SetActive(true);
        // The player is parked at (1000, 1000) until a caller moves it, for example with
        // MovePlayerFromTo.
        player.transform.position = new Vector3(1000, 1000);
        player.UnbenchPlayer(true);

        TutorialTeammateAI tutAI = player.gameObject.GetComponent<TutorialTeammateAI>();
        if (tutAI == null)
        {
            // The tutorial AI is added once per player and reused afterwards. It stays disabled
            // with PlayerIndex 0 until a sequence enables it.
            tutAI = player.gameObject.AddComponent<TutorialTeammateAI>();
        }
        tutAI.PlayerIndex = 0;
        tutAI.enabled = false;

        if (disableAI)
        {
            player.GetComponent<PlayerAI>().enabled = false;
        }

        // Move from bench to field.
        team.BenchedPlayers.Remove(player);
        // The player is added to both FieldPlayers and AllFieldPlayers; ReturnFieldPlayer removes
        // it from both.
        team.FieldPlayers.Add(player);
        team.AllFieldPlayers.Add(player);

        return player;
    }

    public Player GetFieldPlayer(EPitchIndex index, bool onPlayerTeam)
    {
        Team team = onPlayerTeam ? m_playerTeam : m_opponentTeam;
        // List.Find returns null when no field player has that pitch index.
        return team.AllFieldPlayers.Find(p => p.PitchIndex == index);
    }

    /// <summary>
    /// Undoes GetNewPlayer: benches, hides and resets the player, disables its tutorial AI and
    /// destroys any StepwiseRunAI left from MovePlayerFromTo.
    /// </summary>
    public void ReturnFieldPlayer(Player player)
    {
        if (player == null)
        {
            Debug.LogError("CAN NOT RETURN NULL PLAYER!");
            return;
        }
        player.BenchPlayer();
        player.Physics.Teleport(new Vector2(float.MaxValue, float.MaxValue));
        player.gameObject.SetActive(false);
        player.ResetActionState();
        player.ResetTutorialSkillChange();

        // Remove Tutorial-AI
        TutorialTeammateAI tutAI = player.gameObject.GetComponent<TutorialTeammateAI>();
        if (tutAI != null)
        {
            tutAI.enabled = false;
        }

        StepwiseRunAI ai = player.gameObject.GetComponent<StepwiseRunAI>();
        if (ai != null)
        {
            Destroy(ai);
        }

        // Move player from field to bench.
        if (!m_playerTeam.AllFieldPlayers.Remove(player))
        {
            m_opponentTeam.AllFieldPlayers.Remove(player);
            m_opponentTeam.FieldPlayers.Remove(player);
            m_opponentTeam.BenchedPlayers.Add(player);
        }
        else
        {
            m_playerTeam.FieldPlayers.Remove(player);
            m_playerTeam.BenchedPlayers.Add(player);
        }
    }

    public void ResetSkillOnAllFieldPlayers()
    {
        // Covers only the player team's FieldPlayers, not the opponents.
        foreach (Player player in m_playerTeam.FieldPlayers)
        {
            player.ResetTutorialSkillChange();
        }
    }

    public void MovePlayerFromTo(Player player, Vector2? from, Vector2 to, System.Action<Player> onDone)
    {
        // Wraps the single target in a one-element waypoint array.
        MovePlayerFromTo(player, from, new Vector2[] { to }, onDone);
    }

    public void MovePlayerFromTo(Player player, Vector2? from, Vector2[] to, System.Action<Player> onDone)
    {
        // Coroutines can't run on an inactive object, so an inactive manager teleports the player
        // to the last waypoint and calls onDone at once.
        if (!gameObject.activeSelf)
        {
            player.Physics.Teleport(to[to.Length - 1]);
            if (onDone != null)
            {
                onDone(player);
            }
            return;
        }
        List<Vector2> targetPos = new List<Vector2>();

        // With no start given, the first waypoint is the pitch's left edge at centre height, and
        // the player starts 10 units further left. For bounds with xMin -50 and centre y 0, the
        // waypoint is (-50, 0) and the start is (-60, 0).
        if(!from.HasValue)
        {
            Vector2 start = new Vector2(GameGlobals.Pitch.Bounds.xMin, GameGlobals.Pitch.Bounds.center.y);
            targetPos.Add(start);
            start.x -= 10f;
            from = start;
        }

        player.Physics.Teleport(from.Value);
        // A new StepwiseRunAI is added on every call; RunStepWiseAI destroys it when the walk
        // ends.
        StepwiseRunAI runAI = player.gameObject.AddComponent<StepwiseRunAI>();
        if (to != null)
        {
            // The desired position is set to the final waypoint.
            player.Physics.SetDesiredPosition(to[to.Length - 1]);
            foreach (Vector2 vec in to)
            {
                targetPos.Add(vec);
            }
        }
        runAI.Setup(player, targetPos.ToArray());
        StartCoroutine(RunStepWiseAI(runAI, player, onDone));
    }

    /// <summary>
    /// Each frame calls Run until it returns false or throws. During the walk it keeps the tutorial
    /// AI off and takes ball possession and user control away from the player. Afterwards it
    /// restores the previous PlayerAI state and calls onDone. The player must have a
    /// TutorialTeammateAI, which GetNewPlayer adds.
    /// </summary>
    private IEnumerator RunStepWiseAI(StepwiseRunAI stepAI, Player player, System.Action<Player> onDone)
    {
        player.InteractionCooldown = 0f;

        PlayerAI playerAI = stepAI.gameObject.GetComponent<PlayerAI>();
        bool prevEnabled = playerAI.enabled;
        playerAI.enabled = false;

        TutorialTeammateAI teammateAI = player.GetComponent<TutorialTeammateAI>();

        bool run = true;
        while (run)
        {
            try
            {
                if (!stepAI.Run())
                {
                    run = false;
                }
            } catch
            {
                // An exception from Run ends the walk instead of repeating every frame.
                run = false;
            }
            if (teammateAI.enabled)
            {
                teammateAI.enabled = false;
            }

            if (Ball.Instance.PlayerInPossession == player)
            {
                Ball.Instance.AssignPlayerInPossession(null);
            }

            if (PlayerController.Instance.ControlledPlayer == player)
            {
                PlayerController.Instance.ReleaseControls(false);
            }

            yield return new WaitForEndOfFrame();
        }
        // DestroyImmediate removes the component before onDone runs, so a callback that calls
        // ReturnFieldPlayer won't find it.
        DestroyImmediate(stepAI);
        playerAI.enabled = prevEnabled;

        if (onDone != null)
        {
            onDone(player);
        }
    }

    public void EndGame()
    {
        TeamManager.Instance.EndGame();
    }

    /// <summary>
    /// Goals in LearnShoot are ignored: no reset and no training score. Other goals wait 0.05
    /// seconds in LearnTackle and 1.5 seconds elsewhere. Balls that go out without a goal pass -1,
    /// which means wait until the ball's speed is 1 or less.
    /// </summary>
    private void OnBallOut(BallOut.EBallOutType ballOutType)
    {
        // Bypass the wait for the special case where you shot the ball from the start line
        if (ballOutType == BallOut.EBallOutType.GoalMade && m_sequenceOverseer.ActiveSequence is LearnShoot)
        {
            return;
        }

        if(m_sequenceOverseer.ActiveSequence is LearnTackle)
        {
            StartCoroutine(WaitForBallStill(ballOutType == BallOut.EBallOutType.GoalMade ? 0.05f : -1f));
        }
        else
        {
            StartCoroutine(WaitForBallStill(ballOutType == BallOut.EBallOutType.GoalMade ? 1.5f : -1f));
        }

        if(ballOutType == BallOut.EBallOutType.GoalMade)
        {
            // A training score is registered for each goal that reaches this point.
            AchievementHandler.RegisterTrainingScore();
        }
    }

    private IEnumerator WaitForBallStill(float forcedDelay)
    {
        if (forcedDelay > 0)
        {
            yield return new WaitForSeconds(forcedDelay);
        }
        else
        {
            // Checked once per frame; at speeds of 1 or less the reset goes ahead.
            while (Ball.Instance.Velocity.magnitude > 1f)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        ResetOnBallOut();
    }

    private void ResetOnBallOut()
    {
        // Turns ball-out checks back on, returns control to the player and clears the camera
        // target before resetting.
        GameGlobals.BallOut.TurnChecksOnOff(true, true);

        PlayerController.Instance.enabled = true;
        m_cameraFollowTarget.SetTarget(null);

        FreePlay freePlay = m_sequenceOverseer.ActiveSequence as FreePlay;

        // Any sequence other than free play is restarted from the beginning; free play only resets
        // the ball.
        if (freePlay == null)
        {
            m_sequenceOverseer.RestartSequence();
        }
        else
        {
            freePlay.ResetBall();
        }
    }

    /// <summary>
    /// Fade buttons that are not aimed for user interaction during tutorial
    /// </summary>
    /// <param name="fadeOut"></param>
    public void FadeButtons(bool fadeOut)
    {
        // Skips the tween when the alpha already equals the target. A call made mid-fade starts a
        // new tween from the current alpha.
        if((fadeOut && m_buttonsGroup.alpha == .1f) || (!fadeOut && m_buttonsGroup.alpha == 1f))
            return;

        // Tweens to 0.1 when fading out, or to 1 otherwise, over one second.
        Go.to(m_buttonsGroup, 1f, new GoTweenConfig().floatProp("alpha", fadeOut ? .1f : 1).setEaseType(GoEaseType.SineInOut));
    }


    /// <summary>
    /// After the initial tutorial, we want to show the button so we can take the tutorial again
    /// </summary>
    public void ShowTutorialButton()
    {
        m_tutorialButton.SetActive(true);
    }
}
