/*
 * Handles a goalkeeper holding the ball. A human keeper waits for input as GoalKickAI does. An AI
 * keeper in single-player counts WaitTime down and then calls DoPassOrGoalKick with a goal-kick
 * probability of 0.25.
 */
using UnityEngine;

public class GKPossessionAI : GoalKickAI
{
    float m_waitTime = 2.5f;
    float m_goalKickProbability = 0.25f;

    public override void Setup(Player player, Vector2 targetPosition)
    {
        base.Setup(player, targetPosition);

        player.Physics.UpdateFacingDirection(GameGlobals.Pitch.CenterPoint, false);
    }

    public override bool WaitForAction()
    {
        if (m_player.IsPCPlayer)
        {
            return base.WaitForAction();
        }
        else
        {
            // In multiplayer an AI keeper never counts down and returns true on every frame.
            if (GameMode.IsMultiplayer())
                return true;

            if (WaitTime > 0f)
            {
                WaitTime -= Time.deltaTime;
            }
            else
            {
                DoPassOrGoalKick(m_player, m_goalKickProbability);
                return false;
            }
        }

        return true;
    }

    private void DoGoalKick()
    {
        Ball.Instance.GoalKick(m_player, null);
    }
}
