/*
 * Plays ball sounds in response to static ball, collision and ball-out events, hooking them on
 * enable and releasing them on disable. Shots and kicks share one cooldown timestamp, so a shot
 * sound mutes ordinary kick sounds for half a second. A bounce off the goalkeeper forces a kick
 * sound through that cooldown.
 */
using UnityEngine;

public class BallSound : MonoBehaviour
{
    public PlayableSoundObject m_kickballSound1;
    public PlayableSoundObject m_kickballSound2;
    public PlayableSoundObject m_kickballSound3;
    public PlayableSoundObject m_ballBounceSound;
    public PlayableSoundObject m_ballHitPostSound;
    public PlayableSoundObject m_ballGoalSound;
    /// <summary>
    /// Realtime moment until which kick sounds are suppressed, set half a second ahead after a shot
    /// or kick. Example: a shot at 10.0 gives 10.5, so a pass at 10.3 is silent and one at 10.6
    /// plays.
    /// </summary>
    private float shootPlayedTime;

    void OnEnable()
    {
        Ball.EventBallPassed += OnBallPassed;
        Ball.EventBallShot += OnBallShot;
        Ball.EventBallShotSlideTackle += OnBallShotSlideTackle;
        Ball.EventBallBounced += OnBallBounce;
        CollisionBehaviour.OnBounceOffPlayer += OnBounceOffPlayer;

        // BallOut events are hooked only when the global exists at enable time; otherwise no post
        // or goal sounds play.
        if(GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.EventHitPost += OnBallHitPost;
            GameGlobals.BallOut.EventBallOut += OnBallOut;
        }
    }

    void OnDisable()
    {
        // Ball events are released only while a Ball instance exists.
        if(Ball.HasInstance)
        {
            Ball.EventBallPassed -= OnBallPassed;
            Ball.EventBallShot -= OnBallShot;
            Ball.EventBallShotSlideTackle -= OnBallShotSlideTackle;
            Ball.EventBallBounced -= OnBallBounce;
        }

        CollisionBehaviour.OnBounceOffPlayer -= OnBounceOffPlayer;

        if(GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.EventHitPost -= OnBallHitPost;
            GameGlobals.BallOut.EventBallOut -= OnBallOut;
        }
    }

    private void PlayBallShotSound()
    {
        if(shootPlayedTime < Time.realtimeSinceStartup)
        {
            if (m_kickballSound3 != null)
            {
                m_kickballSound3.PlaySound();
            }

            // The cooldown is renewed even when the shot clip is unassigned, so passes stay muted
            // after any shot.
            shootPlayedTime = Time.realtimeSinceStartup + 0.5f;
        }
    }

    private void PlayBallKickedSound(bool force = false)
    {
        // A forced call skips the cooldown but still obeys the throw-in check below.
        if( !force )
        {
            if( shootPlayedTime >= Time.realtimeSinceStartup )
            {
                return;
            }
        }

        if( GameSession.IsRunningSequence( ESequenceType.ThrowIn ) )
        {
            return;
        }

        if ( m_kickballSound1 != null && m_kickballSound2 != null )
        {
            // Roughly even choice between the two kick clips.
            if ( Random.Range( 0.0f, 1.0f ) > 0.5f )
            {
                m_kickballSound1.PlaySound();
            }
            else
            {
                m_kickballSound2.PlaySound();
            }

            // The cooldown is renewed only when both kick clips exist and one actually played.
            shootPlayedTime = Time.realtimeSinceStartup + 0.5f;
        }
    }

    void OnBallPassed(Player from, Player to, Vector2? passDestination )
    {
        PlayBallKickedSound();
    }

    void OnBallShot(Player player, Vector2 position, Vector2 direction, float force )
    {
        PlayBallShotSound();
    }

    void OnBallShotSlideTackle(Player shooter)
    {
        PlayBallShotSound();
    }

    void OnBallBounce()
    {
        if (m_ballBounceSound != null)
        {
            m_ballBounceSound.PlaySound();
        }
    }

    void OnBallHitPost(Vector3 reflectionDirection)
    {
        if (m_ballHitPostSound != null)
        {
            m_ballHitPostSound.PlaySound();
        }
    }

    void OnBallOut( BallOut.EBallOutType ballOutType )
    {
        // Only a goal plays a sound here; other ball-out types are ignored.
        if ( m_ballGoalSound != null && ballOutType == BallOut.EBallOutType.GoalMade )
        {
            m_ballGoalSound.PlaySound();
        }
    }

    void OnBounceOffPlayer( Player player, bool isGoalKeeper )
    {
        // Bounces off outfield players stay silent.
        if ( isGoalKeeper )
        {
            PlayBallKickedSound( true );
        }
    }
}
