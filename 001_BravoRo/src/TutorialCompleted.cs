/*
 * Ends the tutorial. On the first activation it records completion in PlayerPrefs, turns off touch
 * input and control, and runs a finish-up coroutine while Run returns true. The coroutine switches
 * the camera to the arena view and puts the ball at the last holder. It then starts one pause
 * routine per player-team field player and waits until every one has reported done. After that it
 * hides the instructions, waits a second, restores input, lets Run return false, and raises
 * OnComplete. Deactivate registers the training achievement and restores control.
 */
using UnityEngine;
using System.Collections;

public class TutorialCompleted : TutorialSequenceBase
{
    public static string TutorialCompleteKey = "tutorial_completed";

    public static System.Action OnComplete;

    private bool m_run;
    
	public override void Activate(bool wasReactivated, SequenceParams sequenceParams = null)
	{
		TimeHandler.UsePlayerMaxSpeed = false;

        m_run = true;
        EasyTouch.instance.enable = false;

        if (wasReactivated == false)
        {
            PlayerPrefs.SetInt(TutorialCompleteKey, 1);
        }

        DeactivateControl();
		StartStep();

        StartCoroutine(FinishUpRoutine());
    }

    public override void Deactivate()
    {
        AchievementHandler.RegisterTrainingComplete();
        ActivateControl();

        base.Deactivate();
    }

    IEnumerator FinishUpRoutine()
    {
        TutorialGameManager.Instance.CameraFollowTarget.SetStateToArenaView(false, GameGlobals.Pitch.GetComponent<UIPitch>().CompleteBounds.center);

        Ball.Instance.SetPosition(Ball.Instance.LastPlayerInPossession.Physics.Position);
        
        yield return new WaitForSeconds(1f);

        TimeHandler.SetTimeScale(2f, false);

        Vector2 target = new Vector2(GameGlobals.Pitch.Bounds.xMin, GameGlobals.Pitch.Bounds.center.y);
        
        Vector2 end = target - new Vector2(10f, 0f);

        // The counter starts at the player count, and each routine decrements it once, so with
        // zero players the wait is skipped. For example, three players release the wait after the
        // slowest of their 2 to 3 second pauses.
        int counter = TutorialGameManager.Instance.PlayerTeam.AllFieldPlayers.Count;

        foreach (Player player in TutorialGameManager.Instance.PlayerTeam.AllFieldPlayers)
        {
            StartCoroutine(FinishUpPlayerRoutine(player, new[] { target, end }, () => counter--));
        }

        while (counter > 0)
        {
            yield return new WaitForEndOfFrame();
        }

        TutorialGameManager.Instance.HideAllInstructions(false);

        yield return new WaitForSeconds(1f);

        EasyTouch.instance.enable = true;
        m_run = false;
        TutorialGameManager.Instance.FadeButtons(false);
        TutorialGameManager.Instance.ShowTutorialButton();

        if (OnComplete != null)
        {
            OnComplete();
        }
    }

    IEnumerator FinishUpPlayerRoutine(Player player, Vector2[] endWaypoints, System.Action onDone)
    {
        player.enabled = false;
        
        UIPlayer uiPlayer = player.GetComponent<UIPlayer>();
        
        player.GetComponent<TutorialTeammateAI>().enabled = false;
        player.Stop(true);
        
        uiPlayer.PlayAnimation(UIPlayer.EAnimation.GoalIdleSouth);
        
        yield return new WaitForSeconds(Random.Range(2f, 3f));
        
        onDone();
    }

    public override bool Run()
    {
        return m_run;
    }
}
