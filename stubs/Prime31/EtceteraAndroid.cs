// Stand-in for Prime31's Etcetera plugin for Android (EtceteraAndroid): there is no store or review
// dialog here, so the review prompt is never shown.
public partial class EtceteraAndroid
{
    public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isCustomDialog = false)
    {
    }

    public static void resetAskForReview()
    {
    }
}
