using System;
using UnityEngine;

/// <summary>
/// Passes the application's pause and focus changes on to code that is not a MonoBehaviour; sits
/// on a persistent object.
/// </summary>
public class ApplicationTunnel : MonoBehaviour
{
    /// <summary>
    /// True when the app is sent to the background, false when it comes back.
    /// </summary>
    public static event Action<bool> OnPause;

    private void OnApplicationPause(bool paused)
    {
        if (OnPause != null)
        {
            OnPause(paused);
        }
    }
}
