/*
 * Loading screen that waits for the data loader, the ball and the game session. It then opens the
 * next menu, fades itself out and deactivates.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UILoadingMenu : UIBaseMenu
{
	public DataLoader		loader          = null;
    public Image            logo            = null;
    public Text             labelLegal      = null;
    public float            idleTime        = 1.0f;

    void OnEnable()
    {
        StartCoroutine(LoadingRoutine());
    }
    
    private IEnumerator LoadingRoutine()
    {
        float loadingStart = Time.realtimeSinceStartup;
        
        while (!loader.isReady)
            yield return new WaitForEndOfFrame();
        
        while (!Ball.HasInstance || !GameSession.Exists())
            yield return new WaitForEndOfFrame();
        
        ShowNextMenu();

        // The fade waits out whatever remains of idleTime in real time: with idleTime 1, a 0.3
        // second load waits 0.7 seconds, and a 2 second load starts at once.
        Go.to(GetComponent<CanvasGroup>(), 1.0f, new GoTweenConfig()
            .setDelay(Mathf.Max(0.0f, idleTime - (Time.realtimeSinceStartup - loadingStart)))
            .floatProp("alpha", 0.0f)
            .setEaseType(GoEaseType.SineOut)
            .onComplete(delegate(AbstractGoTween t)
            {
                gameObjectCached.SetActive(false);
            }));
    }
}
