using System;
using System.Collections;
using UnityEngine;
using Velverix.Utilities;

/// <summary>
/// Calls an action after a delay in game time.
/// </summary>
public static class Delayer
{
    public static void Delay(float seconds, Action action)
    {
        Coroutiner.StartRoutine(DelayRoutine(seconds, action));
    }

    private static IEnumerator DelayRoutine(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }
}
