/*
 * Teaches passing to a second field player. On the first activation with exactly one field player,
 * a new player is spawned and walked into place at double time scale. On arrival it is frozen and
 * marked with the instruction visuals, and the tap and possession handlers are subscribed. On
 * reactivation the ball is reset, the receiver is frozen again, and a coroutine steers the first
 * player onto the ball before subscribing the same handlers. Tapping the receiver while someone
 * holds the ball unfreezes it and waits until it has the ball; that completes the step and makes
 * Run return false. Meanwhile Run keeps the first player chasing loose balls.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class LearnPass : TutorialSequenceBase
{
    private bool m_hasPassed;

    private Player m_firstPlayer;
    private Player m_secondPlayer;

    private CameraFollowTarget m_cameraFollow;
    
	public override void Activate(bool wasReactivated, SequenceParams sequenceParams = null)
    {
        base.Activate(wasReactivated, sequenceParams);

        if (m_cameraFollow == null)
        {
            m_cameraFollow = Camera.main.GetComponent<CameraFollowTarget>();
        }
        
        m_hasPassed = false;
        EasyTouch.instance.enable = false;

        // Picks the first field player that is not the receiver. On the first activation
        // m_secondPlayer is still null, so the first listed player is chosen.
        m_firstPlayer = TutorialGameManager.Instance.PlayerTeam.AllFieldPlayers.Find(p => p != m_secondPlayer);
        
        if (wasReactivated)
        {            
            ResetBall();
            MakePlayerStill(m_secondPlayer, true);
            StartCoroutine(ActivateRoutine());
        }
        else
        {
            // The receiver is spawned only when the team has exactly one field player. With any
            // other count no receiver is created, and touch input stays disabled from above.
            if (TutorialGameManager.Instance.PlayerTeam.AllFieldPlayers.Count == 1)
            {
                TimeHandler.SetTimeScale(2f, false);
                
                m_secondPlayer = TutorialGameManager.Instance.GetNewPlayer(true);
                m_secondPlayer.TutorialSkillChange(false);

                m_cameraFollow.SetTarget(m_secondPlayer.transform);

                // Walks the receiver from an offset of the centre to the centre minus
                // m_startOffset. For example, a centre of (0, 0) starts it at (-20, 15).
                TutorialGameManager.Instance.MovePlayerFromTo(m_secondPlayer, GameGlobals.Pitch.CenterPoint - new Vector2(20f, -15f),
                    GameGlobals.Pitch.CenterPoint - m_startOffset,
                    delegate(Player runner)
                    {
                        MakePlayerStill(m_secondPlayer, true);

						StartStep();

                        AttachVisualsTo(m_secondPlayer.transform, 0, 48);
                        EasyTouch.instance.enable = true;

                        InputWrapper.EventTap += OnGotTap;
                        Ball.EventBallPossessionChanged += OnPossessionChanged;

                        TimeHandler.SetTimeScale(1f, false);
                    });
            }
        }       
    }
    
    IEnumerator ActivateRoutine()
    {
        m_firstPlayer.Physics.SetDesiredPosition(Ball.Instance.Position);
        PlayerController.Instance.AssignControlledPlayer(m_firstPlayer);

        TimeHandler.SetTimeScale(2f, false);

        // The destination is refreshed every frame because the ball can move before the first
        // player reaches it.
        while (Ball.Instance.PlayerInPossession == null)
        {
            m_firstPlayer.Physics.SetDesiredPosition(Ball.Instance.Position);
            yield return new WaitForEndOfFrame();
        }

        TimeHandler.SetTimeScale(1f, false);

        EasyTouch.instance.enable = true;

        InputWrapper.EventTap += OnGotTap;
        Ball.EventBallPossessionChanged += OnPossessionChanged;

        ActivateVisuals(true);
        AttachVisualsTo(m_secondPlayer.transform, 0, 48);
    }

    public override void Deactivate()
    {
        base.Deactivate();

        AllPlayerStill(false);
        
        if (m_cameraFollow != null)
        {
            m_cameraFollow.SetTarget(null);
        }

        InputWrapper.EventTap -= OnGotTap;
        Ball.EventBallPossessionChanged -= OnPossessionChanged;
    }

    void OnPass(Player from, Player to, Vector2? targetPoint)
    {
        to.Physics.SetDesiredPosition(targetPoint.Value);
    }

    private void OnPossessionChanged(Player player, Player previousPlayer)
    {
        if (player == null)
        {
            ActivateVisuals(false);
        }
    }

    private void OnGotTap(Gesture obj)
    {
        // Taps are ignored while the ball is loose.
        if (Ball.Instance.PlayerInPossession == null)
            return;

        Player player = obj.pickObject != null ? obj.pickObject.GetComponent<Player>() : null;

        // A tap on anything other than the receiver only resets the camera view below.
        if (player == m_secondPlayer)
        {
            MakePlayerStill(m_secondPlayer, false);

            ActivateVisuals(false);
            // The step completes only when the receiver actually gains possession, not at the
            // moment of the tap. The receiver's teammate AI is switched on after that.
            StartCoroutine(WaitForReciver(m_secondPlayer, delegate() {
                CompletedStep();
                m_hasPassed = true;
                m_secondPlayer.gameObject.GetComponent<TutorialTeammateAI>().enabled = true;
            }));

			// Unsubscribing after the first accepted tap stops a second tap from starting a second
			// wait.
			InputWrapper.EventTap -= OnGotTap;
        }

        TutorialGameManager.Instance.CameraFollowTarget.SetStateToNormalView();
    }

    IEnumerator WaitForReciver(Player receiver, System.Action onDone)
    {
        while (Ball.Instance.PlayerInPossession != receiver)
        {
            yield return new WaitForEndOfFrame();
        }
        
        onDone();
    }

    public override bool Run()
    {
        if (Ball.HasInstance && m_firstPlayer != null)
        {
            if (Ball.Instance.IsOut)
            {
                m_firstPlayer.Physics.SetDesiredPosition(GameGlobals.Pitch.CenterPoint);
            }
            else if (Ball.Instance.IsLoose && m_firstPlayer.Team.Receiver == null)
            {
                m_firstPlayer.Physics.ChaseBall();
            }
        }

		return m_hasPassed == false;
    }
}
