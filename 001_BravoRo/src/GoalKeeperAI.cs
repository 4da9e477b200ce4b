using System;
using NorvoLor.StaticConstants;
using UnityEngine;
using Velverix.Utilities;
using SmartLocalization;
using TipsObjects;
using AlmeLio;


public class GoalKeeperAI
{
    #region Enums and delegates

    /// <summary>
    /// A list of different states the AI can have.
    /// </summary>
    public enum EGoalKeeperState { TendGoal, SnatchBall, InBallPossession, Dive, ChaseBall, Jump, PenaltyShot, FollowDesired, AdaptToOwnTeamAction }

    /// <summary>
    /// Hook
    /// </summary>
    public delegate bool BoolDelegate();

    #endregion
    //----------------------------------------------------------------

    #region Member variables

    // Artificial intelligence
    private Velverix.Utilities.StateMachineClass<EGoalKeeperState> m_stateMachine = new Velverix.Utilities.StateMachineClass<EGoalKeeperState>();
    private GKDiveToBall m_diveState;

    // References
    private Player m_goalKeeper;
    private UIGoalKeeper m_goalKeeperUI;

    /// <summary>
    /// The center position of the goal.
    /// </summary>
    private Vector2 m_goalCenterPoint = Vector2.zero;

    /// <summary>
    /// If the goal keeper got a pass
    /// </summary>
    private bool m_gotPass = false;

    /// <summary>
    /// The goal for which the keeper plays.
    /// </summary>
    private Goal m_goal;

    /// <summary>
    /// Update hook.
    /// </summary>
    public GoalKeeperAI.BoolDelegate OnUpdateHook;

    #endregion
    //----------------------------------------------------------------

    #region Constructor

    /// <summary>
    /// Creates a new goal keeper AI.
    /// </summary>
    public GoalKeeperAI()
    {
        // Create internal states
        m_diveState = new GKDiveToBall(this);

        // Initialize state machine
        m_stateMachine.AddState(EGoalKeeperState.TendGoal, new GKTendGoal(this));
        m_stateMachine.AddState(EGoalKeeperState.SnatchBall, new GKSnatchBall(this));
        m_stateMachine.AddState(EGoalKeeperState.InBallPossession, new GKInBallPossession(this));
        m_stateMachine.AddState(EGoalKeeperState.Dive, m_diveState);
        m_stateMachine.AddState(EGoalKeeperState.ChaseBall, new GKChaseBall(this));
        m_stateMachine.AddState(EGoalKeeperState.Jump, new GKJump(this));
        m_stateMachine.AddState(EGoalKeeperState.PenaltyShot, new GKPenaltyShot(this));
        m_stateMachine.AddState(EGoalKeeperState.FollowDesired, new GKFollowDesired(this));
        m_stateMachine.AddState(EGoalKeeperState.AdaptToOwnTeamAction, new GKAdaptToTeam(this));
    }

    #endregion
    //----------------------------------------------------------------

    #region Accessors

    /// <summary>
    /// Gets the player controller.
    /// </summary>
    public Player Player
    {
        get { return m_goalKeeper; }
    }

    /// <summary>
    /// Gets the goal keeper UI.
    /// </summary>
    public UIGoalKeeper GoalKeeperUI
    {
        get { return m_goalKeeperUI; }
    }

    /// <summary>
    /// Gets the dive state.
    /// </summary>
    public GKDiveToBall DiveState
    {
        get { return m_diveState; }
    }


    /// <summary>
    /// Gets the physics controller.
    /// </summary>
    public PlayerMovement Physics
    {
        get { return m_goalKeeper.Physics; }
    }

    /// <summary>
    /// Gets or sets if the keeper got a pass.
    /// </summary>
    public bool GotPass
    {
        get { return m_gotPass; }
        set { m_gotPass = value; }
    }

    /// <summary>
    /// The goal for which the keeper plays.
    /// </summary>
    public Goal Goal
    {
        get { return m_goal; }
    }

    /// <summary>
    /// The goal area for which the keeper plays.
    /// </summary>
    public Rect GoalArea
    {
        get { return m_goal.GoalArea; }
    }

    /// <summary>
    /// Gets if the goalkeeper has possession of the ball.
    /// </summary>
    public bool IsPlayerAllowedToControl
    {
        // True only while in the ball possession state. This holds before any state is triggered
        // too, where it reads false.
        get { return m_stateMachine.HasCurrentState && m_stateMachine.CurrentStateType == EGoalKeeperState.InBallPossession; }
    }

    /// <summary>
    /// Gets the value between 0 and 1 based on the goal keepers overall level.
    /// </summary>
    public float Technique01 { get; private set; }

    /// <summary>
    /// Gets the distance the player will dive.
    /// </summary>
    public float DiveRange { get; private set; }

    /// <summary>
    /// Gets the minimum distance the player will dive.
    /// </summary>
    public float DiveRangeMin { get; private set; }

    /// <summary>
    /// Gets the dive speed factor.
    /// </summary>
    public float DiveSpeedFactor { get; private set; }

    /// <summary>
    /// Gets the minimum dive radius.
    /// </summary>
    public float DiveMinRadius { get; private set; }

    /// <summary>
    /// Gets the dive radius.
    /// </summary>
    public float DiveRadius { get; private set; }

    /// <summary>
    /// Gets the time stayed after land.
    /// </summary>
    public float LandStayTime { get; private set; }

    #endregion
    //----------------------------------------------------------------

    #region Unity events

    /// <summary>
    /// Called when the object is being enabled.
    /// </summary>
    public void OnEnable()
    {
        GameSession.OnHalfTime += OnHalfTime;
        CollisionBehaviour.OnBounceOffPlayer += OnBallBounce;
        // Requires Initialize to have run, because the UI and player references are only set
        // there.
        m_goalKeeperUI.enabled = true;

        m_goalKeeper.DisableDive();
    }

    /// <summary>
    /// Called when the object is being disabled.
    /// </summary>
    public void OnDisable()
    {
        // Unsubscribes the same handlers added in OnEnable, so repeated enable and disable cycles
        // do not stack half-time swaps.
        GameSession.OnHalfTime -= OnHalfTime;
        CollisionBehaviour.OnBounceOffPlayer -= OnBallBounce;
    }

    #endregion
    //----------------------------------------------------------------

    #region Initialization

    /// <summary>
    /// Instantiates the AI.
    /// </summary>
    public void Initialize(Player goalKeeper, UIGoalKeeper gkUI)
    {
        GameSettings.Settings gameSettings = GameSettings.Current;

        // Initialize references
        m_goalKeeper = goalKeeper;
        m_goalKeeperUI = gkUI;

        // Set goal for which we play
        this.SetGoal(null);

        // Initialize settings
        Technique01 = (float)m_goalKeeper.TechniqueSkill / (float)GameGlobals.SkillMax;
        // Linear blend between the min and max settings by skill. For example, with min 1, max 2
        // and Technique01 0.25, the factor is 1.25. DiveRange and DiveRadius below follow the same
        // pattern.
        DiveSpeedFactor = gameSettings.diveMinSpeedFactor + (gameSettings.diveMaxSpeedFactor - gameSettings.diveMinSpeedFactor) * Technique01;
        DiveRangeMin = gameSettings.diveMinRange;
        DiveRange = gameSettings.diveMinRange + (gameSettings.diveMaxRange - gameSettings.diveMinRange) * Technique01;
        // Half the minimum radius, with no skill term, so every keeper shares the same inner
        // radius.
        DiveMinRadius = gameSettings.diveRadiusMin * 0.5f;
        DiveRadius = gameSettings.diveRadiusMin + (gameSettings.diveRadiusMax - gameSettings.diveRadiusMin) * Technique01;
        // Uses (1 - Technique01), so skill works in reverse here. A keeper at maximum skill stays
        // the minimum time after landing, and an unskilled keeper stays the maximum.
        LandStayTime = gameSettings.diveStayTimeMin + (gameSettings.diveStayTimeMax - gameSettings.diveStayTimeMin) * (1f - Technique01);

        // Initialize state machine
        m_stateMachine.TriggerState(EGoalKeeperState.TendGoal);
    }

    #endregion
    //----------------------------------------------------------------

    #region Helper events

    /// <summary>
    /// Called when the ball is touched by a player.
    /// </summary>
    private void OnBallBounce(Player player, bool isGK)
    {
    }

    #endregion
    //----------------------------------------------------------------

    #region Helper methods

    /// <summary>
    /// Restricts the goal keeper position to a goal-side area.
    /// </summary>
    /// <param name="targetPosition">The position we want to move to. By reference.</param>
    public void RestrictPositionToPatrolArea(ref Vector2 targetPosition)
    {
        // Check if target position is inside penalty area, and patrol on an arc instead
        Vector2 distToGoalCenter = targetPosition - m_goal.GoalLineCenterPoint;
        // The arc patrol applies only while the ball is held and the target is inside the penalty
        // area. A loose ball, or a target outside, falls through to the goal-line box below.
        if (m_goal.PenaltyArea.Contains(targetPosition) && !Ball.Instance.IsLoose)
        {
            // Limit distance to goal based on ball distance
            float distToGoal = distToGoalCenter.magnitude;

            // Scales patrol depth by how far the target sits beyond the goal area's height, over a
            // 0.06 band. At the goal area edge the factor is 1. About 0.05 past it, the factor is
            // near 0.17. The factor is clamped to at least 0.1, so the max depth term never fully
            // vanishes.
            float ballPosFactor = Mathf.Clamp(1f - ((distToGoal - m_goal.GoalArea.height) / 0.06f), 0.1f, 1f);
            // Only pulls the target inward along its line to the goal centre and never pushes it
            // outward. A target already closer than the allowed depth keeps its distance.
            targetPosition = m_goal.GoalLineCenterPoint + distToGoalCenter.normalized * Mathf.Min(distToGoal, GameSettings.Current.gkTendGoalPatrolDepthMin + (GameSettings.Current.gkTendGoalPatrolDepthMax * ballPosFactor));
        }
        // Constrain to goal-side area
        else
        {
            // Constrain sideways movement
            float width = Mathf.Min(GameGlobals.Pitch.Info.goalWidth * 0.5f, GameSettings.Current.gkTendGoalPatrolWidthMax);
            // Half the goal width, capped by the patrol width setting. The keeper can shuffle
            // sideways but never past a post.
            targetPosition.x = Mathf.Clamp(targetPosition.x, m_goal.GoalLineCenterPoint.x - width, m_goal.GoalLineCenterPoint.x + width);

            // Constrain heightwise movement
            targetPosition.y = m_goal.GoalLineCenterPoint.y + (m_goalKeeper.IsOnLeftSide ? GameSettings.Current.gkTendGoalPatrolDepthMin : -GameSettings.Current.gkTendGoalPatrolDepthMin);
        }
    }

    /// <summary>
    /// Sets the goal.
    /// </summary>
    /// <param name="goal">Goal instance.</param>
    public void SetGoal(Goal goal = null)
    {
        if (goal != null)
        {
            m_goal = goal;
        }
        else
        {
            // With no goal given, the team's side picks the goal.
            m_goal = m_goalKeeper.Team.IsLeftSide ? GameGlobals.Pitch.LeftGoal : GameGlobals.Pitch.RightGoal;
        }
    }

    /// <summary>
    /// Updates the AI
    /// </summary>
    public void MakeDecision()
    {
        // A hook returning true skips both the goal check and the state machine for this frame.
        if (OnUpdateHook != null && OnUpdateHook())
        {
            return;
        }

        // man the frikken goal
        if (GameSession.Exists() &&
            GameSession.State != EGameState.PenaltyShootout &&
            ((m_goalKeeper.IsOnLeftSide && this.m_goal != GameGlobals.Pitch.LeftGoal) ||
             (!m_goalKeeper.IsOnLeftSide && this.m_goal != GameGlobals.Pitch.RightGoal)))
        {
            SetGoal();
        }

        m_stateMachine.Update();
    }


    /// <summary>
    /// Starts tend goal state.
    /// </summary>
    public void StartTendGoal()
    {
        m_goalKeeperUI.OverrideAnimations();
    }

    /// <summary>
    /// Ends the tend goal state.
    /// </summary>
    public void EndTendGoal()
    {
        m_goalKeeperUI.StopOverrideAnimations();
    }

    /// <summary>
    /// Starts dive.
    /// </summary>
    public void StartDive()
    {
        m_goalKeeper.Physics.Stop(false);
        m_goalKeeper.EnableDive(DiveSpeedFactor);
        m_goalKeeperUI.StartDive();
    }

    /// <summary>
    /// Updates dive visuals.
    /// </summary>
    public void UpdateDiveVisuals(float height, bool hasBall)
    {
        m_goalKeeperUI.UpdateDiveState(height, false, hasBall);
    }

    /// <summary>
    /// Ends dive.
    /// </summary>
    public void EndDive()
    {
        m_goalKeeper.DisableDive();

        // Only resets the dive animation when the UI is actually mid-dive. Disabling the dive
        // physics above always runs.
        if (m_goalKeeperUI.IsDiving)
        {
            m_goalKeeperUI.UpdateDiveState(0f, false, Ball.Instance.PlayerInPossession == this.Player);
            m_goalKeeperUI.EndDive();
            m_goalKeeper.PlayerUI.UpdateAnimation(true);
        }
    }

    /// <summary>
    /// Starts jump state.
    /// </summary>
    public void StartJump()
    {
        PlayerMovement physics = m_goalKeeper.Physics;
        physics.Stop(false);
        // Shifts the keeper half a unit along +x before the jump starts, whichever side he plays
        // on.
        physics.Teleport(physics.Position + Vector2.right * 0.5f, false);
        m_goalKeeper.EnableJump();
        m_goalKeeperUI.StartJump();
    }

    /// <summary>
    /// Ends jump state.
    /// </summary>
    public void EndJump()
    {
        m_goalKeeper.Physics.Stop(false);
        m_goalKeeper.DisableJump();
        m_goalKeeperUI.EndJump();
    }

    /// <summary>
    /// Forcibly goes to the tend goal state.
    /// </summary>
    public void ForceTendGoal()
    {
        // exit clean
        m_goalKeeper.DisableJump();
        m_goalKeeperUI.EndJump();
        m_goalKeeperUI.EndDive();
        m_goalKeeper.DisableDive();
        m_goalKeeper.PlayerUI.UpdateAnimation(true);

        // go to tend goal
        m_stateMachine.TriggerState(EGoalKeeperState.TendGoal);
    }

    /// <summary>
    /// Prepares for a penalty shot.
    /// </summary>
    public void PreparePenaltyShot(bool isDefender)
    {
        // The defending side's keeper faces the shot. The other keeper follows the desired
        // position instead.
        m_stateMachine.TriggerState(isDefender ? EGoalKeeperState.PenaltyShot : EGoalKeeperState.FollowDesired);
    }

    /// <summary>
    /// Is called during the game after both teams traded sides.
    /// </summary>
    private void OnHalfTime(int homeTeamGoals, int awayTeamGoals)
    {
        // Toggles to the other goal. A keeper whose goal is neither pitch goal is sent to the left
        // one.
        if (this.m_goal == GameGlobals.Pitch.LeftGoal) this.SetGoal(GameGlobals.Pitch.RightGoal);
        else this.SetGoal(GameGlobals.Pitch.LeftGoal);
    }

    #endregion
    //----------------------------------------------------------------
}
