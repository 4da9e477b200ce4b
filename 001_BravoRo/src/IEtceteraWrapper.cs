/*
 * Defines the platform-neutral operations for prompting, immediately requesting and resetting app
 * reviews.
 */
using UnityEngine;

interface IEtceteraWrapper
{
    void AskForReview(int launchCount, int hoursBetweenPrompts, string title, string message);
    void AskForReviewImmediately(string title, string message);
    void ResetAskForReview();
}
