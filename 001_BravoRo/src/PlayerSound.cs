/*
 * Plays player-action sounds by hooking static tackle, slide, substitution and foul events while
 * enabled. Slide tackles, normal tackles, slide starts, substitutions and red cards each map to
 * one assigned clip. A missing clip is skipped silently, except for the tackle pair, which logs a
 * warning.
 */
using UnityEngine;

public class PlayerSound : MonoBehaviour
{
    public PlayableSoundObject m_slideTackleSound;
    public PlayableSoundObject m_tackleSuccess1;
    public PlayableSoundObject m_tackleSuccess2;
    public PlayableSoundObject m_onSlideStart;
    public PlayableSoundObject m_redCard;
    public PlayableSoundObject m_subsitution;

    void OnEnable()
    {
        Player.EventTackleOccurred += OnTackleOccurred;
        Player.EventTackleFailed += OnTackleFailed;
        Player.EventSlideStart += OnSlideStart;
        SubstitutionManager.EventSubstitutionSwapBegin += OnSubsitution;
        FoulCheck.EventFoulOccurred += OnFoul;
    }

    void OnDisable()
    {
        Player.EventTackleOccurred -= OnTackleOccurred;
        Player.EventTackleFailed -= OnTackleFailed;
        Player.EventSlideStart -= OnSlideStart;
        SubstitutionManager.EventSubstitutionSwapBegin -= OnSubsitution;
        FoulCheck.EventFoulOccurred -= OnFoul;
    }

    private void PlaySlideTackle()
    {
        if (m_slideTackleSound != null)
        {
            m_slideTackleSound.PlaySound();
        }
    }

    private void PlayTackle()
    {
        // Both tackle clips are required; if either is missing, no tackle sound plays.
        if (m_tackleSuccess1 == null || m_tackleSuccess2 == null)
        {
            Debug.LogWarning("Tackle Sound not set!");
            return;
        }

        // Picks one of the two clips with roughly equal odds.
        if (Random.Range(0f, 1f) > 0.5)
        {
            m_tackleSuccess1.PlaySound();
        }
        else
        {
            m_tackleSuccess2.PlaySound();
        }
    }

    private void PlayOnSlide()
    {
        if (m_onSlideStart != null)
        {
            m_onSlideStart.PlaySound();
        }
    }

    private void PlayRedCard()
    {
        if (m_redCard != null)
        {
            m_redCard.PlaySound();
        }
    }

    private void PlaySubstitution()
    {
        if (m_subsitution != null)
        {
            m_subsitution.PlaySound();
        }
    }


    /// <summary>
    /// A slide tackle uses its own clip; any other tackle uses the random pair.
    /// </summary>
    void OnTackleOccurred(Player tackler, Player victim, Vector2 direction, float tackleAngle, bool slideTackle, bool wasInjured)
    {
        if (slideTackle)
        {
            PlaySlideTackle();
        }
        else
        {
            PlayTackle();
        }
    }

    void OnTackleFailed(Player player)
    {
        // A failed tackle reuses the same clips as a successful one.
        PlayTackle();
    }

    void OnSlideStart(Player player)
    {
        PlayOnSlide();
    }

    void OnSubsitution(Player player)
    {
        PlaySubstitution();
    }

    void OnFoul(Player penalizedPlayer, Player victim, FoulCheck.EFoulType foulType, FoulCheck.ECardType cardType, Vector2 foulPosition)
    {
        // Fouls with any other card result play nothing here.
        if (cardType == FoulCheck.ECardType.RedCard)
        {
            PlayRedCard();
        }
    }
}
