/*
 * Teaches tackling. An opponent is spawned, or reused, and given a TutorialDribbleAI aimed at
 * m_goalTarget. It is walked onto the ball at the pitch centre while all player-team field players
 * are frozen. On arrival it gets the ball, its dribble AI starts, and the tap and possession
 * handlers are subscribed. Tapping the opponent unfreezes the player returned by
 * FindClosestFieldPlayer, hands it to the controller and sets it to defend. When another
 * qualifying player gains the ball, Run completes the step. Deactivate removes the AI and walks
 * the opponent off the left edge before returning it and unfreezing players.
 */
using UnityEngine;

public class LearnTackle : TutorialSequenceBase
{
    public Transform m_goalTarget;
    
    private bool m_tackled;
    
    private Player m_defender;
    private TutorialDribbleAI m_opponentDribbleAI;
    private Player m_opponentPlayer;
    
    private bool m_hasCompleted;

    public override bool Setup()
    {
        return true;
    }    

	public override void Activate(bool wasReactivated, SequenceParams data)
    {
        base.Activate(wasReactivated, data);

        StatCalculationsHelper.TutorialTackleOverride = true;
        GameGlobals.BallOut.TurnChecksOnOff(toggleGoal: true, toggleThrowIn: true, toggleCornerKick: true);
        
        // An opponent left over from an earlier activation is reused. Deactivate clears the field
        // only in its walk-off callback, so a quick reactivation can still find it.
        bool keepExisting = m_opponentPlayer != null;
        
        EasyTouch.instance.enable = true;
        PlayerController.Instance.enabled = false;
        
        m_tackled = false;
        m_hasCompleted = false;
        
        m_opponentPlayer = keepExisting ? m_opponentPlayer : TutorialGameManager.Instance.GetNewPlayer(false);
        // A new TutorialDribbleAI is added on every activation; Deactivate destroys it again.
        m_opponentDribbleAI = m_opponentPlayer.gameObject.AddComponent<TutorialDribbleAI>();
        
        // The goal target's position is converted with ConvertScreenPosToWorld before the AI
        // steers toward it.
        m_opponentDribbleAI.Setup(m_opponentPlayer, MathHelper.ConvertScreenPosToWorld(m_goalTarget.position));
        // The AI stays off until the opponent has walked onto the ball, because Run only drives it
        // while it is enabled.
        m_opponentDribbleAI.enabled = false;
        
        m_opponentPlayer.TutorialSkillChange(true);
        TutorialGameManager.Instance.CameraFollowTarget.SetTarget(m_opponentPlayer.transform);
        
        // The ball sits at the centre of the pitch bounds. The opponent walks from 10 units below
        // it to half a unit below; for example, a centre of (0, 0) gives a walk from (0, -10) to
        // (0, -0.5).
        Vector2 startOffset = new Vector2(GameGlobals.Pitch.Bounds.center.x, GameGlobals.Pitch.Bounds.center.y);
        Vector2 end = startOffset - new Vector2(0f, 10f);
        
        Ball.Instance.ReleaseBall();
        Ball.Instance.SetPosition(startOffset);
        
        AllPlayerStill(true);
        
        TutorialGameManager.Instance.MovePlayerFromTo(m_opponentPlayer, end, 
            startOffset - new Vector2(0f, 0.5f), delegate(Player runner)
            {
                Ball.Instance.AssignPlayerInPossession(m_opponentPlayer);
                m_opponentDribbleAI.enabled = true;

                TimeHandler.SetTimeScale(1f, false);
                
                Ball.EventBallPossessionChanged += OnBallPossessionChanged;
                InputWrapper.EventTap += OnGotTap;
				
				StartStep();
                
                AttachVisualsTo(m_opponentPlayer.transform, 0, 20);
            });
    }

    public override void Deactivate()
    {
        base.Deactivate();

        InputWrapper.EventTap -= OnGotTap;
        Ball.EventBallPossessionChanged -= OnBallPossessionChanged;
        
        TutorialGameManager.Instance.CameraFollowTarget.SetTarget(null);
        StatCalculationsHelper.TutorialTackleOverride = false;
        PlayerController.Instance.enabled = true;
        
        if (m_opponentPlayer != null)
        {
            Destroy(m_opponentDribbleAI);
            m_opponentDribbleAI = null;    
            
            // The opponent walks through a point on the left edge at mid height and on to 10 units
            // beyond it. It is then returned to TutorialGameManager and all players are unfrozen.
            Vector2 target = new Vector2(GameGlobals.Pitch.Bounds.xMin, GameGlobals.Pitch.Bounds.center.y);
            
            Vector2 end = target - new Vector2(10f, 0f);

            TutorialGameManager.Instance.MovePlayerFromTo(m_opponentPlayer, m_opponentPlayer.Physics.Position, new[] { target, end}, delegate(Player player)
            {
                TutorialGameManager.Instance.ReturnFieldPlayer(m_opponentPlayer);
                m_opponentPlayer = null;
                
                AllPlayerStill(false);
            });
        }
        else
        {
            AllPlayerStill(false);
        }
    }

    private void OnGotTap(Gesture obj)
    {
        Player player = obj.pickObject != null ? obj.pickObject.GetComponent<Player>() : null;

        // Only a tap on the opponent itself selects a defender. A repeated tap looks up the
        // closest player again.
        if ((player != null)
            && (player == m_opponentPlayer))
        {
            m_defender = TutorialGameManager.Instance.FindClosestFieldPlayer(m_opponentPlayer);

            MakePlayerStill(m_defender, false);
            PlayerController.Instance.AssignControlledPlayer(m_defender);
            m_defender.SetDefending(m_opponentPlayer);
            ActivateVisuals(false);
        }
    }

    private void OnBallPossessionChanged(Player player, Player previousPlayer)
    {
        // Only possession by a player whose IsPCPlayer is set, and who is not the opponent, counts
        // as a tackle. The handler then removes itself so the flag is set once.
        if (player != null && player.IsPCPlayer && player != m_opponentPlayer)
        {
            Ball.EventBallPossessionChanged -= OnBallPossessionChanged;
            
            m_tackled = true;
            EasyTouch.instance.enable = true;
        }
    }

    public override bool Run()
    {
        // CompletedStep runs on each Run call while m_tackled is set. m_hasCompleted makes the
        // same call return false.
        if (m_tackled)
        {
            m_hasCompleted = true;
            CompletedStep();
        }
        
        if (m_opponentDribbleAI != null && m_opponentDribbleAI.enabled)
        {
            m_opponentDribbleAI.Run();
        }

        if (m_opponentPlayer != null)
        {
            // The opponent's PlayerAI is switched off on every call, so the tutorial dribble AI is
            // what steers it.
            m_opponentPlayer.GetComponent<PlayerAI>().enabled = false;
        }
        
		return m_hasCompleted == false;
    }
}
