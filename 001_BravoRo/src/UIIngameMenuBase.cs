/*
 * Base for in-game panels. Open runs the subclass Setup and fades the CanvasGroup in, while Close
 * fades it out and deactivates the object at the end, or deactivates it at once when instant.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class UIIngameMenuBase : MonoBehaviourCached
{
    protected CanvasGroup canvasGroup;
    protected bool isFading = false;
    public float fadeTime = 1f;

    public virtual void Open()
    {
        Setup();
        Fade(true, 0f);
    }

    public void Close()
    {
        this.Close(false, 0f);
    }

    public virtual void Close(bool instant, float delay)
    {
        if (instant)
        {
            gameObjectCached.SetActive(false);
        }
        else
        {
            Fade(false, delay);
        }
    }

    protected virtual void Setup()
    {

    }

    private void Fade(bool fadeIn, float delay)
    {
        isFading = true;

        if (fadeIn)
            gameObjectCached.SetActive(true);

        if (canvasGroup == null)
            canvasGroup = GetComponent<CanvasGroup>();

        canvasGroup.alpha = fadeIn ? 0f : 1f;
        // The tween ignores Time.timeScale, so it still fades when the game runs at scale zero.
        // isFading stays true until it completes.
        Go.to(canvasGroup, fadeTime, new GoTweenConfig().floatProp("alpha", fadeIn ? 1f : 0f).setDelay(delay).setEaseType(GoEaseType.SineOut).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).onComplete((t) =>
        {
            isFading = false;

            if (!fadeIn)
            {
                gameObjectCached.SetActive(false);
            }
        }));
    }
}
