/*
 * Teaches dribbling. Once a player holds the ball, a tap within 24 world units of the target
 * marker starts a watch for one full dribble, and that dribble completes the step. Activate clears
 * the success flag, resets the ball when reactivated, and starts a coroutine that waits for
 * possession before it subscribes to tap and possession events and attaches the marker. An
 * accepted tap hides the visuals, disables touch input and unsubscribes, so only one dribble check
 * starts; the check turns input back on. Losing the ball removes the tap handler and hides the
 * visuals.
 */
using UnityEngine;
using System.Collections;

public class LearnDribble : TutorialSequenceBase
{
    public GameObject m_targetPoint;
    public float m_requiredDribbleTime = 1f;
    private bool m_checkForSuccess;
    
	public override void Activate(bool wasReactivated, SequenceParams sequenceParams = null)
    {
        base.Activate(wasReactivated, sequenceParams);

        m_checkForSuccess = false;
        
        if (wasReactivated)
        {            
            ResetBall();
        }

        StartCoroutine(ActivateRoutine());
    }

    /// <summary>
    /// Polls once per frame. The tap handler is added only after someone has the ball, so taps made
    /// before possession are never seen.
    /// </summary>
    IEnumerator ActivateRoutine()
    {
        while (Ball.Instance.PlayerInPossession == null)
        {
            yield return new WaitForEndOfFrame();
        }

        InputWrapper.EventTap += OnGotTap;
        Ball.EventBallPossessionChanged += OnPossessionChanged;

        StartStep();

        AttachVisualsTo(m_targetPoint.transform);
    }

    public override void Deactivate()
    {
        InputWrapper.EventTap -= OnGotTap;
        Ball.EventBallPossessionChanged -= OnPossessionChanged;
    }

    private void OnPossessionChanged(Player player, Player previousPlayer)
    {
        if (player == null)
        {
            InputWrapper.EventTap -= OnGotTap;

            ActivateVisuals(false);
        }
    }

    private void OnGotTap(Gesture obj)
    {
        Vector3 touchPoint = obj.GetTouchToWorldPoint(0f, false);
        Vector3 targetPoint = m_targetPoint.transform.position;

        Vector3 dist = touchPoint - targetPoint;
        // Depth is dropped so the 24-unit radius is measured in the pitch plane only. For example,
        // a touch at (10, 20, 5) against a target at (0, 0, 0) gives a magnitude of about 22.4,
        // which counts as a hit.
        dist.z = 0;

        if (dist.magnitude <= 24f)
        {
            ActivateVisuals(false);

            StartCoroutine(DribbleCheckRoutine());
            EasyTouch.instance.enable = false;
            InputWrapper.EventTap -= OnGotTap;
        }
    }

    IEnumerator DribbleCheckRoutine()
    {
        // There are two phases: wait until the holder starts dribbling, then wait until dribbling
        // stops. A null holder keeps either loop waiting instead of advancing.
        while (Ball.Instance.PlayerInPossession == null || !Ball.Instance.PlayerInPossession.IsDribbling)
        {
            yield return new WaitForEndOfFrame();
        }

        while (Ball.Instance.PlayerInPossession == null || Ball.Instance.PlayerInPossession.IsDribbling)
        {
            yield return new WaitForEndOfFrame();
        }

        m_checkForSuccess = true;
        EasyTouch.instance.enable = true;

        CompletedStep();
    }

    public override bool Run()
    {
        // Returns false only after the dribble check has finished and a holder exists who is not
        // dribbling. While nobody has the ball, or the holder is still dribbling, it keeps
        // returning true.
        if (m_checkForSuccess && Ball.Instance.PlayerInPossession != null && !Ball.Instance.PlayerInPossession.IsDribbling)
        {
            return false;
        }
        
        return true;
    }
}
