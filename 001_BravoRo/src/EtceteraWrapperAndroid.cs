/*
 * Implements the review-prompt wrapper on Android by forwarding to EtceteraAndroid, except the
 * immediate request, which opens the store page.
 */
using UnityEngine;

public class EtceteraWrapperAndroid : IEtceteraWrapper
{
    #region IEtceteraWrapper implementation

    public void AskForReview(int launchCount, int hoursBetweenPrompts, string title, string message)
    {
        EtceteraAndroid.askForReview(launchCount, 48, hoursBetweenPrompts, title, message, false);
    }
	
	public void AskForReviewImmediately(string title, string message)
	{
		// Title and message are ignored here; the page id comes from the current game settings.
		UnityEngine.Application.OpenURL("market://details?id=" + GameSettings.Current.androidAppPageID);
	}
	
	public void ResetAskForReview()
	{
		EtceteraAndroid.resetAskForReview();
	}

    #endregion
}
