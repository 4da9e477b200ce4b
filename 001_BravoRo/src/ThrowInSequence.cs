/*
 * Runs a throw-in as a state machine driven by Run. Defenders are kept out of a square around the
 * throw-in point while players take their positions and attackers get guarded. A temporary AI then
 * moves the nearest player to the ball, gives him possession and waits for his throw. Activate
 * pauses the game and turns off ball-out checks. Deactivate turns them back on, removes the AI,
 * clears the forbidden area and fires OnThrowInDone. Run returns true until the thrown ball is
 * back inside the pitch bounds.
 */
using System;
using UnityEngine;

public class ThrowInSequence : PostponableSequence
{
    private enum EState
    {
        WaitForPositions,
        WaitForShooter,
        WaitForPlayer,
        WaitForBall,
        Done,
    };

    private TeamAndPositionParams m_params;
    private Player m_player;
    private TemporaryPlayerAI m_eventAI;
    private Rect m_pitchBounds;

    /// <summary>
    /// Activate overwrites this with WaitForPositions, so every run starts from positioning.
    /// </summary>
    private EState m_state = EState.WaitForShooter;
    public static Action OnThrowInDone = null;

    /// <summary>
    /// Half the side of the square that defenders must avoid; 6 gives a 12 by 12 square.
    /// </summary>
    public float m_freeAreaSize = 6.0f;
    /// <summary>
    /// Distance from an attacker, toward the goal, at which a guarding defender is placed.
    /// </summary>
    public float m_defenderGuardRange = 5.0f;

    public ThrowInSequence()
    {
    }

    public override Team GetTeamInControl()
    {
        if (m_player == null)
        {
            return null;
        }
        else
        {
            return m_player.Team;
        }
    }

    public override void Activate(bool wasReactivated, SequenceParams data)
    {
        // Postponing is allowed until the thrower is in position, when OnShooterInPosition clears
        // it.
        m_postponable = true;

        m_params = data as TeamAndPositionParams;

        // fix to prevent a bug that has occurred a couple of times with this sequence...
        Ball.Instance.ReleaseBall();
        if (!GameMode.IsMultiplayer())
        {
            // In multiplayer the ball is not moved to the throw-in position here.
            Ball.Instance.SetPosition(m_params.Position, true);
        }

        m_state = EState.WaitForPositions;

        DeactivateControl();
        GameGlobals.BallOut.TurnChecksOnOff(false, true, true);
        GameSession.IsGamePaused = true;

        m_pitchBounds = GameGlobals.Pitch.Bounds;

        // to make sure nobody is combining the pass receiver state with a throw-in...
        m_params.Team.SetReceiver(null, null, null, false);
        // Both teams drop any pending pass receiver.
        TeamManager.Instance.GetOpposingTeam(m_params.Team).SetReceiver(null, null, null, false);

        // create an wide open area around the throw in position
        SetForbiddenArea(GetSafeArea());

        // The throwing team's closest player takes the throw and receives the ThrowInAI component.
        m_player = m_params.Team.FindClosestPlayer(m_params.Position, false, null, true, false);
        m_eventAI = m_player.gameObject.AddComponent<ThrowInAI>();
        controlledPlayers.Add(m_player);

        Vector2 throwinPoint = m_params.Position;
        // When the throw-in x is below the pitch center x, the ball moves two radii further down;
        // otherwise it moves one radius up. Example with radius 0.5 at x = 2 on the low side: the
        // ball goes to x = 1.
        throwinPoint.x += throwinPoint.x < GameGlobals.Pitch.CenterPoint.x ?
            -m_player.Physics.Radius * 2.0f :
            m_player.Physics.Radius;
        Ball.Instance.SetPosition(throwinPoint, true);

        m_eventAI.Setup(m_player, throwinPoint);
    }

    private bool DoGuardSetup()
    {
        if (GameMode.IsMultiplayer())
        {
            return false;
        }
        
        bool hitDefenders = false;

        Team offense = m_params.Team;
        Team defense = TeamManager.Instance.GetOpposingTeam(m_params.Team);
        // Attackers target the goal on the side opposite their own.
        Goal goal = offense.IsLeftSide ? GameGlobals.Pitch.RightGoal : GameGlobals.Pitch.LeftGoal;

        // find players (non-GK) that are closer to the goal
        foreach (Player attacker in offense.FieldPlayers)
        {
            // Only players in attacking formation positions are considered.
            if (!FormationPositionHelper.IsPositionAttacking(attacker.DynamicInfo.CurrentPosition))
            {
                continue;
            }

            Vector2 attackPosition = attacker.Physics.Position;
            Player defender = defense.FindClosestPlayer(attacker.Physics.Position, false, null, false, false);

            if (defender == null)
            {
                Debug.LogWarning("Failed to find defender for attacker: " + attacker.PlayerName);
                continue;
            }

            Vector2 directionToGoal = goal.GoalLineCenterPoint - attackPosition;

            // is the attacker between the defender and the goal
            if (defender.IsOnLeftSide)
            {
                // A defender on the left side is moved only when the attacker is nearer the goal
                // than he is. He is then placed m_defenderGuardRange from the attacker toward the
                // goal.
                if (directionToGoal.sqrMagnitude <
                    (defender.Physics.Position - goal.GoalLineCenterPoint).sqrMagnitude)
                {
                    defender.Physics.SetDesiredPosition(
                        attackPosition + directionToGoal.normalized * m_defenderGuardRange, true);
                    hitDefenders = true;
                }
            }
        }

        // True means a defender was moved this frame, which keeps Run in positioning for another
        // frame.
        return hitDefenders;
    }

    private void ClearSetup()
    {
        SetForbiddenArea(null);
    }

    private Rect GetSafeArea()
    {
        // A square centered on the throw-in position; for example, position (10, 0) with size 6
        // gives x from 4 to 16 and y from -6 to 6.
        return new Rect(
            m_params.Position.x - m_freeAreaSize,
            m_params.Position.y - m_freeAreaSize,
            m_freeAreaSize * 2.0f,
            m_freeAreaSize * 2.0f);
    }

    private void SetForbiddenArea(Rect? rect)
    {
        Team defendingTeam = TeamManager.Instance.GetOpposingTeam(m_params.Team);

        if (rect != null)
        {
            DebugUtility.DrawRectTimed(rect.Value, Color.red, 10.0f);
        }

        foreach (Player player in defendingTeam.FieldPlayers)
        {
            // Passing null lifts the restriction, as ClearSetup does.
            player.Physics.SetForbiddenArea(rect);
        }
    }

    public override void Deactivate()
    {
        Destroy(m_eventAI);
        m_eventAI = null;

        if (GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.TurnChecksOnOff(true, true, true);
        }

        if (CollisionChecker.HasInstance)
        {
            CollisionChecker.Instance.enabled = true;
        }

        if (PlayerController.HasInstance)
        {
            PlayerController.Instance.enabled = true;
        }

        controlledPlayers.Clear();
        GameSession.IsGamePaused = false;

        if (OnThrowInDone != null)
        {
            OnThrowInDone();
        }

        ResetVisuals();
        ClearSetup();
    }

    private void ResetVisuals()
    {
        m_player.PlayerUI.EventAnimationOverride -= OnOverridePlayerAnimation;
        Ball.Instance.ShowGraphics(true);
    }

    public override bool Run()
    {
        if (!TeamManager.HasInstance)
        {
            // Without a TeamManager the sequence keeps running without advancing.
            return true;
        }

        if (m_state == EState.WaitForPositions)
        {
            // Keeps the thrower at his current collision point while the others take their
            // positions.
            m_player.Physics.SetDesiredPosition(m_player.Physics.CollisionPoint, false);

            // All three must hold at once: the AI reports no further work, players have reached
            // their positions, and no defender had to move this frame.
            if ((!m_eventAI.Run()) &&
                HasPlayersReachedPositions(false) &&
                (!DoGuardSetup()))
            {
                OnPositionsReached();
            }
        }
        else if (m_state == EState.WaitForShooter)
        {
            if (!m_eventAI.Run())
            {
                OnShooterInPosition();
            }
        }
        else
        {
            // In multiplayer, when the team in control is not player controlled, the sequence
            // keeps running without advancing.
            if (GameMode.IsMultiplayer() && !GetTeamInControl().IsPlayerControlled)
            {
                return true;
            }
            else if (m_state == EState.WaitForPlayer)
            {
                // A listener returning true holds the sequence in the waiting state.
                if (OnWaitingForReady != null && OnWaitingForReady(0))
                {
                    return true;
                }

                m_player.Team.SupportRunners.DoSupportFor(m_player);

                // Once the decision is made, game sequence control returns, visuals are reset and
                // the AI is removed before waiting for the ball.
                if (!OnWaitForDecision())
                {
                    InvokeActivateGameSequence();
                    ResetVisuals();
                    Destroy(m_eventAI);
                    m_eventAI = null;

                    m_state = EState.WaitForBall;
                }
            }
        }

        // Also checked in the same frame the state became WaitForBall.
        if (m_state == EState.WaitForBall)
        {
            // The sequence ends only when the thrown ball is inside the pitch rectangle captured at
            // activation (a thrower standing inside it has not thrown yet).
            if (m_pitchBounds.Contains(Ball.Instance.Position))
            {
                m_state = EState.Done;
            }
        }

        return m_state != EState.Done;
    }

    public override PostponedSequenceState PostponeSequence()
    {
        if (m_eventAI != null)
        {
            m_eventAI.enabled = false;
            // Stops the thrower so he does not keep moving while the sequence is postponed.
            m_eventAI.Player.Stop(false);
        }

        return base.PostponeSequence();
    }

    public override void ResumeSequence()
    {
        if (m_eventAI != null)
        {
            m_eventAI.enabled = true;
        }
    }

    protected virtual void OnPositionsReached()
    {
        GameGlobals.ResetTimeScale();
        InvokeDeactivateGameSequence();

        m_state = EState.WaitForShooter;
    }

    protected virtual void OnShooterInPosition()
    {
        // From here on, the throw can no longer be postponed.
        m_postponable = false;

        TimeHandler.UsePlayerMaxSpeed = false;
        GameGlobals.ResetTimeScale();

        Ball.Instance.AssignPlayerInPossession(m_player);
        // The ball stays hidden while the thrower holds it; ResetVisuals shows it again.
        Ball.Instance.ShowGraphics(false);
        Ball.Instance.SetPosition(m_player.Physics.CollisionPoint, true);

        m_player.Team.ClearBestPositionedPlayers();

        UIPlayer uiPlayer = m_player.GetComponent<UIPlayer>();
        uiPlayer.EventAnimationOverride += OnOverridePlayerAnimation;
        uiPlayer.UpdateAnimation(true);

        m_state = EState.WaitForPlayer;

        if (OnReady != null)
        {
            OnReady(0);
        }
    }

    protected virtual bool OnWaitForDecision()
    {
        // Returns true while WaitForAction does; the first false lets Run move on to WaitForBall.
        if (!m_eventAI.WaitForAction())
        {
            return false;
        }

        return true;
    }

    protected virtual bool OnOverridePlayerAnimation(UIPlayer.EDirection direction, UIPlayer player, out UIPlayer.EAnimation animation)
    {
        // A thrower below the pitch center x uses the south throw animation and any other uses the
        // north one; the method always returns true.
        animation = m_player.Physics.Position.x <
            GameGlobals.Pitch.CenterPoint.x ?
            UIPlayer.EAnimation.ThrowInSouth :
            UIPlayer.EAnimation.ThrowInNorth;
        return true;
    }
}
