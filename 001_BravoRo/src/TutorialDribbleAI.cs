/*
 * Each Run points the player's dribble direction at the fixed target as a unit vector, then
 * updates its controlled behaviour.
 */
using UnityEngine;

public class TutorialDribbleAI : TemporaryPlayerAI
{
    public override void Setup(Player player, Vector2 targetPosition)
    {
        m_player = player;

        m_playerControlledTeam = player.IsPCPlayer;

        m_targetPosition = targetPosition;
    }

    public override bool Run()
    {
        m_player.SetDribbleDirection((m_targetPosition - m_player.Physics.Position).normalized);

        m_player.UpdateControlledPlayerBehavior();

        return true;
    }
}
