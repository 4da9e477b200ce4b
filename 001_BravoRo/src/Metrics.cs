using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Times named sections of code; Begin and End nest, and End logs the time of the innermost open
/// section.
/// </summary>
public static class Metrics
{
    static Stack<KeyValuePair<string, Stopwatch>> s_sections = new Stack<KeyValuePair<string, Stopwatch>>();

    public static void Begin(string name)
    {
        s_sections.Push(new KeyValuePair<string, Stopwatch>(name, Stopwatch.StartNew()));
    }

    public static void End()
    {
        if (s_sections.Count == 0)
        {
            return;
        }

        KeyValuePair<string, Stopwatch> section = s_sections.Pop();
        UnityEngine.Debug.Log(string.Format("Metrics: {0} took {1} ms", section.Key, section.Value.ElapsedMilliseconds));
    }
}
