/*
 * Teaches taking control of a player. On the first activation the ball is placed at the centre
 * plus m_ballOffset, raised and freed, and a new player-team player walks in at double speed. On
 * arrival the tap handler is subscribed and the instruction is shown. Tapping any player while
 * this is the active sequence turns on that player's teammate AI, sets m_player's dribble
 * direction to its facing, and completes the step. Run returns true only while PlayerController
 * has no controlled player.
 */
using UnityEngine;

public class LearnTakeControl : TutorialSequenceBase
{
    private Player m_player;
    
	public override void Activate(bool wasReactivated, SequenceParams data)
    {
        base.Activate(wasReactivated, data);

        if (wasReactivated == false)
        {
            Ball.Instance.SetPosition(GameGlobals.Pitch.CenterPoint + m_ballOffset);
        }
        else
        {
            ResetBall();
            // This return skips spawning, the walk-in and the tap subscription, so reactivation
            // only repositions the ball.
            return;
        }
        
        TimeHandler.SetTimeScale(2f, false);
        
        Ball.Instance.Height = 5f;
        Ball.Instance.AssignPlayerInPossession(null);
        PlayerController.Instance.ReleaseControls(false);
        
        m_player = TutorialGameManager.Instance.GetNewPlayer(true);
        TutorialGameManager.Instance.ResetSkillOnAllFieldPlayers();
        TutorialGameManager.Instance.CameraFollowTarget.SetStateToArenaView();
        TutorialGameManager.Instance.PlayerTeam.SetIsOffense(false);

        TutorialGameManager.Instance.MovePlayerFromTo(m_player, null, GameGlobals.Pitch.CenterPoint - new Vector2(10f, -5f), delegate(Player runner)
        {
            TimeHandler.SetTimeScale(1f, false);

            InputWrapper.EventTap += OnGotTap;

            m_player.GetComponent<TutorialTeammateAI>().enabled = false;
            
			StartStep();

            AttachVisualsTo(m_player.transform, 0, 32);
        });
    }

    public override void Deactivate()
    {
        base.Deactivate();

        InputWrapper.EventTap -= OnGotTap;
    }

    private void OnGotTap(Gesture obj)
    {
        // ignore if inactive
        if (TutorialGameManager.Instance.SequenceOverseer.ActiveSequence != this)
        {
            return;
        }

        Player player = obj.pickObject != null ? obj.pickObject.GetComponent<Player>() : null;

        // Any tapped player counts, not only m_player. The tapped player's AI is enabled, while
        // m_player is the one that gets the dribble direction.
        if (player != null)
        {
            player.gameObject.GetComponent<TutorialTeammateAI>().enabled = true;
            InputWrapper.EventTap -= OnGotTap;
           
            m_player.SetDribbleDirection(m_player.FacingDirectionReal);
			CompletedStep();

            TutorialGameManager.Instance.CameraFollowTarget.SetStateToNormalView();
        }
    }

    public override bool Run()
    {
        return PlayerController.Instance.ControlledPlayer == null;
    }
}
