using UnityEngine;

/// <summary>
/// Stops play while the referee shows a card to the offender (FoulCheck has booked it). The restart
/// of the foul (free kick or penalty) is queued behind this sequence. A player shown the red card
/// leaves the team's field players (Team.OnFoul has moved a team-mate into his formation slot) and
/// walks off as a substituted player does; when the sequence ends he is out of the match, inactive
/// as Team's searches expect, and his team plays on with one player less.
/// </summary>
public class CardSequence : Sequence
{
    public float m_showCardTime = 2.0f;

    private CardSequenceParams m_params;
    private float m_timer;
    private StepwiseRunAI m_sentOffAI;

    public override void Activate(bool wasReactivated, SequenceParams data)
    {
        m_params = data as CardSequenceParams;
        m_timer = m_showCardTime;

        DeactivateControl();
        GameSession.IsGamePaused = true;

        m_params.Player.Stop(false);
        Ball.Instance.ReleaseBall();

        if (m_params.CardType == FoulCheck.ECardType.RedCard)
        {
            m_params.Player.Team.FieldPlayers.Remove(m_params.Player);
            m_sentOffAI = m_params.Player.gameObject.AddComponent<StepwiseRunAI>();
            m_sentOffAI.Setup(m_params.Player, new Vector2[] { new Vector2(GameGlobals.Pitch.Bounds.xMin, GameGlobals.Pitch.Bounds.center.y), new Vector2(GameGlobals.Pitch.Bounds.xMin - 10, GameGlobals.Pitch.Bounds.center.y) });
        }
    }

    public override void Deactivate()
    {
        ActivateControl();

        if (m_sentOffAI != null)
        {
            // Stands where he stopped, so the waits for all players' positions (half time) pass him.
            MonoBehaviour.DestroyImmediate(m_sentOffAI);
            m_params.Player.Physics.SetDesiredPosition(m_params.Player.Physics.CollisionPoint, true);
            m_params.Player.gameObject.SetActive(false);
            m_sentOffAI = null;
        }
    }

    public override bool Run()
    {
        m_timer -= Time.deltaTime;
        return m_timer > 0.0f || (m_sentOffAI != null && m_sentOffAI.Run());
    }
}
