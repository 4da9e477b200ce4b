using UnityEngine;

/// <summary>
/// Stops play while the referee shows a card to the offender (FoulCheck has booked it). The restart
/// of the foul (free kick or penalty) is queued behind this sequence.
/// </summary>
public class CardSequence : Sequence
{
    public float m_showCardTime = 2.0f;

    private CardSequenceParams m_params;
    private float m_timer;

    public override void Activate(bool wasReactivated, SequenceParams data)
    {
        m_params = data as CardSequenceParams;
        m_timer = m_showCardTime;

        DeactivateControl();
        GameSession.IsGamePaused = true;

        m_params.Player.Stop(false);
    }

    public override void Deactivate()
    {
        ActivateControl();
    }

    public override bool Run()
    {
        m_timer -= Time.deltaTime;
        return m_timer > 0.0f;
    }
}
