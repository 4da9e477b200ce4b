/*
 * Keeps a single loading overlay alive across scene loads and uses it to cover the screen during
 * level changes. LoadLevel shows the overlay and waits 0.1 s of real time. If the caller passes
 * onAboutToLoad, the load is held until that caller runs the continuation it is given. The level
 * then loads asynchronously, unused assets are unloaded and garbage is collected. Finally the
 * overlay is hidden and the caller's onDone runs. Every static entry point goes through Validate,
 * so an instance must already have run Awake.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class LoadingScene : MonoBehaviour
{
	private static LoadingScene instance = null;
	public Text labelHeader;

	private CanvasGroup canvasGroup = null;
	private Action onShowDone = null;

	private static void Validate()
	{
		if(instance == null)
			throw new UnityException("No LoadingOverlay instance!");
	}

	private void Awake()
	{
		// A second copy destroys itself, so the first instance stays the one the static methods
		// use.
		if(instance != null)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;
		// It starts hidden and only appears through ShowOverlay.
		gameObject.SetActive(false);
		DontDestroyOnLoad(gameObject);
	}

	public static void ShowOverlay(string header, Action onDone)
	{
		Validate();
		instance.ShowOverlayInternal(header, onDone);
	}

	private void ShowOverlayInternal(string header, Action onDone)
	{
		if(canvasGroup == null)
			canvasGroup = GetComponent<CanvasGroup>();

		labelHeader.text = header;
		canvasGroup.alpha = 1.0f;
		gameObject.SetActive(true);
		onShowDone = onDone;
		StartCoroutine(ShowRoutine());
	}

	IEnumerator ShowRoutine()
	{
		// Uses realtimeSinceStartup, so the delay still finishes when Time.timeScale is zero.
		yield return StartCoroutine(WaitForRealTime(0.1f));
		onShowDone.Invoke();
	}

	IEnumerator WaitForRealTime(float delay)
	{
		// The outer loop runs only once; break leaves it as soon as the inner wait ends.
		while(true) {
			float pauseEndTime = Time.realtimeSinceStartup + delay;
			while (Time.realtimeSinceStartup < pauseEndTime) {
				yield return 0;
			}
			break;
		}
	}

	public static void HideOverlay()
	{
		Validate();
		instance.canvasGroup.alpha = 0.0f;
		instance.gameObject.SetActive(false);
	}

	/// A Simple wrapper for loading a level to help Reduce code cost.
	public static void LoadLevel(string levelName, string loadingText = "", Action<Action> onAboutToLoad = null, Action onDone = null)
	{
		Validate();
		instance.LoadLevelInternal(levelName, loadingText, onAboutToLoad, onDone);
	}

	private void LoadLevelInternal(string levelName, string loadingText = "", Action<Action> onAboutToLoad = null, Action onDone = null)
	{
		// The nested callbacks run in a fixed order: the overlay is shown, then the level loads,
		// then the overlay is hidden, then the caller's onDone runs.
		ShowOverlay(loadingText,
			delegate()
			{
				StartCoroutine(LoadLevelRoutine(levelName, onAboutToLoad,
					delegate()
					{
						HideOverlay();
						if(onDone != null)
							onDone.Invoke();
					}));
			});
	}

	private IEnumerator LoadLevelRoutine(string levelName, Action<Action> onAboutToLoad, Action onDone)
	{
		bool waitForHoldUp = false;
		if(onAboutToLoad != null)
		{
			waitForHoldUp = true;
			// The load does not start until the caller invokes this callback, and the flag is
			// checked once per frame until then.
			onAboutToLoad(() => waitForHoldUp = false);
		}

		while(waitForHoldUp)
			yield return new WaitForEndOfFrame();

		AsyncOperation op = Application.LoadLevelAsync(levelName);
		while (!op.isDone)
			yield return new WaitForEndOfFrame();
	
		// Throw away old stuff
		yield return Resources.UnloadUnusedAssets();
		GC.Collect();

		onDone();
	}
}
