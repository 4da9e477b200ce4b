/*
 * Plays referee whistles from match events. A short whistle sounds for ball out, fouls, offside
 * and a player reaching kick-off position. The end-game whistle sounds when a half-time,
 * penalty-shootout or outro sequence starts. Hooks are added on enable and removed on disable.
 */
using UnityEngine;

public class RefereeSounds : MonoBehaviour
{
    public PlayableSoundObject m_whistleShort;
    public PlayableSoundObject m_whistleEndGame;


    void OnEnable()
    {
        if (GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.EventBallOut += OnBallOut;
        }
        else
        {
            // Without the BallOut global, ball-out whistles stay off for this enable cycle.
            Debug.LogWarning("BallOut Instance is not set!");
        }

        FoulCheck.EventFoulOccurred += OnFoulOccurred;
        OffsideCheck.EventOffsideOffense += OnOffsideOffense;
        SequenceOverseer.OnSequenceActivated += OnSequenceActivated;

        KickOffSequence.OnPlayerInPosition += OnPlayerInKickOffPosition;
    }

    void OnDisable()
    {
        if (GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.EventBallOut -= OnBallOut;
        }

        FoulCheck.EventFoulOccurred -= OnFoulOccurred;
        OffsideCheck.EventOffsideOffense -= OnOffsideOffense;
        SequenceOverseer.OnSequenceActivated -= OnSequenceActivated;

        KickOffSequence.OnPlayerInPosition -= OnPlayerInKickOffPosition;
    }

    private void PlayShortWhistle()
    {
        if (m_whistleShort != null)
        {
            m_whistleShort.PlaySound();
        }
    }

    private void PlayEndGameWhistle()
    {
        if (m_whistleEndGame != null)
        {
            m_whistleEndGame.PlaySound();
        }
    }

    void OnBallOut(BallOut.EBallOutType ballOutType)
    {
        // The half-over ball-out plays no short whistle.
        if (ballOutType != BallOut.EBallOutType.HalfOver)
		{
            if (ballOutType == BallOut.EBallOutType.GoalMade)
            {
                // A goal's whistle is delayed a quarter second through Delayer; other ball-out
                // types whistle at once.
                Delayer.Delay(0.25f, () =>
                {
                    PlayShortWhistle();
                });
            }
            else
            {
                PlayShortWhistle();
            }
        }
    }

    void OnFoulOccurred(Player penalizedPlayer, Player victim, FoulCheck.EFoulType foulType, FoulCheck.ECardType cardType, Vector2 foulPosition)
    {
        PlayShortWhistle();
    }

    void OnOffsideOffense(Player offsidePlayer, Vector2 offensePosition)
    {
        PlayShortWhistle();
    }

    void OnPlayerInKickOffPosition(Player player)
    {
        PlayShortWhistle();
    }

    void OnSequenceActivated(ESequenceType sequenceType)
    {
        // Each of these three sequence starts gets the same end-game whistle.
        if (sequenceType == ESequenceType.HalfTime ||
            sequenceType == ESequenceType.PenaltyShootout ||
            sequenceType == ESequenceType.Outro)
        {
            PlayEndGameWhistle();
        }
    }
}
