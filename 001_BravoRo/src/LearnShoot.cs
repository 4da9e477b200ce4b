/*
 * Teaches shooting. A goal-made subscription completes the step, and Run returns false once a goal
 * has been scored, 1.5 seconds have passed and the ball is still. On reactivation the ball is
 * reset, raised, freed from any holder, and controls are released.
 */
using UnityEngine;
using System.Collections;

public class LearnShoot : TutorialSequenceBase
{
    private bool m_hasScoredGoal;
    
    private Player m_thirdPlayer;
    
	public override void Activate(bool wasReactivated, SequenceParams sequenceParams = null)
    {
        base.Activate(wasReactivated, sequenceParams);
        
        m_hasScoredGoal = false;

        GameGlobals.BallOut.EventGoalMade += OnBallGoal;

        if (wasReactivated)
        {
            ResetBall();
            Ball.Instance.Height = 5f;
            Ball.Instance.AssignPlayerInPossession(null);
            PlayerController.Instance.ReleaseControls(false);
        }

        if (m_thirdPlayer == null)
        {
            TimeHandler.SetTimeScale(1f, false);
            EasyTouch.instance.enable = true;

			StartStep();
        }
    }

    public override void Deactivate()
    {
        base.Deactivate();

        GameGlobals.BallOut.EventGoalMade -= OnBallGoal;
    }

    public override bool Run()
    {
        // Touch input is forced on in every Run call.
        EasyTouch.instance.enable = true;
		return (m_hasScoredGoal && Ball.Instance.IsStill3D) == false;
    }

    private void OnBallGoal(Team team, Player player)
    {
        // Unsubscribing first stops a later goal event from completing the step a second time.
        GameGlobals.BallOut.EventGoalMade -= OnBallGoal;
        CompletedStep();

        StartCoroutine(EndRoutine());
    }

    IEnumerator EndRoutine()
    {
        yield return new WaitForSeconds(1.5f);
        m_hasScoredGoal = true;
    }
}
