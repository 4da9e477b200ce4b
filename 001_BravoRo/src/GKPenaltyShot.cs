/*
 * Goalkeeper state for facing a penalty: it moves the keeper to the penalty goal's line centre and
 * picks a dive side, from the player's tap or at random for the AI. After the shooter-ready event,
 * once the ball moves, StartDive switches to the dive state and starts its in-air dive toward that
 * side. Event handlers are added in StateEnter and removed in StateLeave.
 */
using UnityEngine;
using Velverix.Utilities;

public class GKPenaltyShot : IState<GoalKeeperAI.EGoalKeeperState> 
{
    public GoalKeeperAI m_goalKeeperAI;
    /// <summary>
    /// Set by the shooter-ready event; from then on the keeper stops moving and waits for the ball.
    /// </summary>
    private bool readyToDive = false;
    private Vector2 m_diveDirection = Vector2.zero;

    //---------------------------------------------------------------------------
    public GKPenaltyShot(GoalKeeperAI ai)
    {
        m_goalKeeperAI = ai;
    }

    //---------------------------------------------------------------------------
    public override bool ShouldRunStateUpdate()
    {
        // Outside a shootout the state hands over to goal tending.
        if (!GameSession.IsInPenaltyShootout)
        {
            TriggerState(GoalKeeperAI.EGoalKeeperState.TendGoal);
            return false;
        }

        return true;
    }
 

    //---------------------------------------------------------------------------
    public override void StateEnter()
    {
        m_goalKeeperAI.SetGoal(GameSession.PenaltyGoal);
        m_goalKeeperAI.Physics.SetDesiredPosition(m_goalKeeperAI.Goal.GoalLineCenterPoint);
        readyToDive = false;

        PenaltyShotSequence.OnShooterReady += OnShooterReady;

        // A human keeper starts centred and the latest tap sets the side; the AI stays centred 20%
        // of the time, otherwise picks left or right evenly.
        if (m_goalKeeperAI.Player.IsPCPlayer)
        {
            m_diveDirection = Vector2.zero;
            InputWrapper.EventTap += OnGotTap;
        }
        else
        {
            if (Random.Range(0.0f, 1.0f) < 0.2f)
            {
                m_diveDirection = Vector2.zero;
            }
            else
            {
                m_diveDirection.y = 0.0f;
                m_diveDirection.x = Random.Range(0.0f, 1.0f) <= 0.5f ? -1 : 1;
            }
        }  
    }

    //---------------------------------------------------------------------------
    public override void StateUpdate()
    {
        if (readyToDive)
        {
            if (Ball.Instance.Velocity.sqrMagnitude > 0)
            {
                StartDive();
            }
            return;
        }
    
        m_goalKeeperAI.Physics.RunTowardsDesiredPosition();
    }

    //---------------------------------------------------------------------------
    public override void StateLeave()
    {
        InputWrapper.EventTap -= OnGotTap;
        PenaltyShotSequence.OnShooterReady -= OnShooterReady;
        m_goalKeeperAI.GoalKeeperUI.OverrideAnimations();
    }

    //---------------------------------------------------------------------------
    private void StartDive()
    {
        if (m_diveDirection != Vector2.zero)
        {
            // Target lies half the goal width to the chosen side; height band 0 gives half the
            // reach under the crossbar, 1 a quarter, 2 all of it, so a reach of 2.0 gives 1.0, 0.5
            // or 2.0.
            float halfSize = m_goalKeeperAI.Goal.GoalFrame.width * 0.5f;
            int heightBand = Random.Range(0, 3);
            float targetHeight = GameGlobals.Pitch.Info.goalHeight - (GameGlobals.Pitch.Info.goalPostRadius * 2) - Ball.Instance.Radius;

            if (heightBand == 0)
            {
                targetHeight *= 0.5f;
            }
            else if (heightBand == 1)
            {
                targetHeight *= 0.25f;
            }

            Vector2 ws_targetPos = m_goalKeeperAI.Physics.Position + m_diveDirection * halfSize;
            float timeToGetThere = m_goalKeeperAI.Physics.TimeToCoverDistance(ws_targetPos);
            // The dive state is triggered first, then given a forced height and direction so it
            // skips its own aiming.
            TriggerState(GoalKeeperAI.EGoalKeeperState.Dive);
            m_goalKeeperAI.DiveState.StartInAirDive(ws_targetPos, timeToGetThere, targetHeight, m_diveDirection);
        }
        else
        {
            // With no direction the keeper stays put; outside a shootout it returns to goal
            // tending.
            if (GameSession.Exists() && !GameSession.IsInPenaltyShootout)
            {
                TriggerState(GoalKeeperAI.EGoalKeeperState.TendGoal, 1.0f);
            }
        }
    }

    //---------------------------------------------------------------------------
    private void OnShooterReady()
    {
        readyToDive = true;
    }

    //---------------------------------------------------------------------------
    private void OnGotTap(Gesture gesture)
    {
        // Only the tap's side of the keeper counts, giving (1,0) or (-1,0).
        m_diveDirection = new Vector2(MathHelper.ConvertInputPosToWorld(gesture).x - m_goalKeeperAI.Physics.Position.x, 0).normalized;
    }
}
