using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Commands for playing over the network: frames paced at real time, so that two Host processes
    /// exchange packets while both run, and typing into a text field.
    /// </summary>
    public static class NetworkCommands
    {
        /// <summary>realtime &lt;seconds&gt;: runs frames of 1/60 s, each when its real time comes.</summary>
        [Command("realtime")]
        private static void Realtime(string argument, TextWriter output)
        {
            double seconds;
            if (!double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
                throw new ArgumentException("usage: realtime <seconds>");
            RunRealtime(seconds);
            output.WriteLine("frame " + Time.frameCount);
        }

        public static void RunRealtime(double seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            int frames = (int)Math.Round(seconds * 60.0);
            for (int i = 1; i <= frames; i++)
            {
                EngineLoop.RunFrame();
                double ahead = i * 1000.0 / 60.0 - clock.Elapsed.TotalMilliseconds;
                if (ahead > 0)
                    Thread.Sleep((int)ahead);
            }
        }

        /// <summary>
        /// wait &lt;seconds&gt; &lt;text&gt;: runs frames paced at real time until a line of "screen" (an
        /// active text with its object's path) contains the text, at most that long.
        /// </summary>
        [Command("wait")]
        private static void Wait(string argument, TextWriter output)
        {
            WaitFor(argument, output, OnScreen);
        }

        /// <summary>
        /// until &lt;seconds&gt; &lt;text&gt; | &lt;command&gt;: as wait, with the output of the command (e.g.
        /// stats or an invoke) in place of the screen.
        /// </summary>
        [Command("until")]
        private static void Until(string argument, TextWriter output)
        {
            int bar = argument.IndexOf(" | ");
            if (bar < 0)
                throw new ArgumentException("usage: until <seconds> <text> | <command>");
            string command = argument.Substring(bar + 3);
            WaitFor(argument.Substring(0, bar), output, delegate (string text)
            {
                StringWriter result = new StringWriter();
                Commands.Run(new StringReader(command), result);
                return result.ToString().Contains(text);
            });
        }

        private static void WaitFor(string argument, TextWriter output, Func<string, bool> seen)
        {
            string[] parts = argument.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            double seconds;
            if (parts.Length < 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                throw new ArgumentException("usage: wait <seconds> <text>");
            Stopwatch clock = Stopwatch.StartNew();
            while (!seen(parts[1]))
            {
                if (clock.Elapsed.TotalSeconds >= seconds)
                {
                    output.WriteLine("timeout waiting for " + parts[1]);
                    return;
                }
                RunRealtime(1.0 / 60.0);
            }
            output.WriteLine("seen " + parts[1]);
        }

        private static bool OnScreen(string text)
        {
            foreach (GameObject go in EngineLoop.Objects)
            {
                Text label = go.GetComponent<Text>();
                if (label != null && label.enabled && go.activeInHierarchy && (Commands.PathOf(go) + ": " + label.text).Contains(text))
                    return true;
            }
            return false;
        }

        /// <summary>type &lt;object&gt; &lt;text&gt;: what typing does to that object's text field (a path or a name).</summary>
        [Command("type")]
        private static void Type(string argument, TextWriter output)
        {
            string[] parts = argument.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            GameObject go = parts.Length == 2 ? Commands.Find(parts[0]) : null;
            Text text = go != null ? go.GetComponent<Text>() : null;
            if (text == null)
                throw new ArgumentException("usage: type <object with a Text> <text>");
            text.text = parts[1];
            output.WriteLine("ok");
        }
    }
}
