using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The player's finger on the screen, in pixels from the bottom left of the 1920x1080 screen,
    /// fed to EasyTouch frame by frame as the device would; where the players and the ball are on
    /// the screen, to aim at; and a quick match with the home team under the player's control.
    /// </summary>
    public static class TouchCommands
    {
        public const float TapSeconds = 0.1f;

        /// <summary>play &lt;home team&gt; &lt;away team&gt; [real minutes]: "match" with the home team steered by touch.</summary>
        [Command("play")]
        private static void Play(string argument, TextWriter output)
        {
            Commands.Run(new StringReader("match " + argument), output);
            if (TeamManager.HasInstance)
            {
                TeamManager.Instance.PlayerTeamUnderAIControl = false;
                output.WriteLine("the home team is under touch control");
            }
        }

        /// <summary>tap &lt;x&gt; &lt;y&gt;: the finger touches and lifts within TapSeconds.</summary>
        [Command("tap")]
        private static void Tap(string argument, TextWriter output)
        {
            float[] v = Numbers(argument, 2, "tap <x> <y>");
            Vector2 point = new Vector2(v[0], v[1]);
            Touch(point, point, TapSeconds);
            output.WriteLine("tap " + point + ", frame " + Time.frameCount);
        }

        /// <summary>hold &lt;x&gt; &lt;y&gt; &lt;seconds&gt;: the finger stays down that long.</summary>
        [Command("hold")]
        private static void Hold(string argument, TextWriter output)
        {
            float[] v = Numbers(argument, 3, "hold <x> <y> <seconds>");
            Vector2 point = new Vector2(v[0], v[1]);
            Touch(point, point, v[2]);
            output.WriteLine("hold " + point + " " + v[2] + " s, frame " + Time.frameCount);
        }

        /// <summary>swipe &lt;x1&gt; &lt;y1&gt; &lt;x2&gt; &lt;y2&gt; &lt;seconds&gt;: the finger moves evenly from the first point to the second.</summary>
        [Command("swipe")]
        private static void Swipe(string argument, TextWriter output)
        {
            float[] v = Numbers(argument, 5, "swipe <x1> <y1> <x2> <y2> <seconds>");
            Touch(new Vector2(v[0], v[1]), new Vector2(v[2], v[3]), v[4]);
            output.WriteLine("swipe " + new Vector2(v[0], v[1]) + " -> " + new Vector2(v[2], v[3]) + " " + v[4] + " s, frame " + Time.frameCount);
        }

        /// <summary>
        /// positions: the screen pixel of the ball and of every player, keeper included (keeper,
        /// controlled player, ball holder and receiver marked), with the sequence running.
        /// </summary>
        [Command("positions")]
        private static void Positions(string argument, TextWriter output)
        {
            if (!Ball.HasInstance || !TeamManager.HasInstance || Camera.main == null)
            {
                output.WriteLine("no match");
                return;
            }
            ESequenceType? sequence = GameSession.Exists() ? GameSession.SequenceOverseer.GetActiveSequenceType() : null;
            output.WriteLine("sequence " + (sequence.HasValue ? sequence.Value.ToString() : "none") + ", ball " + Pixel(Ball.Instance.Position)
                + (Ball.Instance.IsLoose ? " loose" : "") + (Ball.Instance.IsOut ? " out" : ""));
            Player controlled = PlayerController.HasInstance ? PlayerController.Instance.ControlledPlayer : null;
            foreach (Team team in new Team[] { TeamManager.Instance.HomeTeam, TeamManager.Instance.AwayTeam })
            {
                output.WriteLine(team.TeamName + (team.IsPlayerControlled ? " (touch)" : " (AI)") + (team.IsLeftSide ? ", defends the left goal" : ", defends the right goal"));
                // The keeper (none in the tutorial) first: he takes goal kicks and holds the ball too.
                List<Player> players = new List<Player>(team.FieldPlayers);
                if (team.GoalKeeper != null)
                    players.Insert(0, team.GoalKeeper);
                foreach (Player player in players)
                {
                    output.WriteLine(string.Format("  {0,-24} {1}{2}{3}{4}{5}", player.PlayerName, Pixel(player.Physics.Position),
                        player == team.GoalKeeper ? " keeper" : "", player == controlled ? " controlled" : "", player == Ball.Instance.PlayerInPossession ? " ball" : "", player == team.Receiver ? " receiver" : ""));
                }
            }
        }

        /// <summary>The screen pixel (x, y) of a pitch position, through the main camera.</summary>
        public static Vector2 Pixel(Vector2 pitchPosition)
        {
            Vector3 pixel = Camera.main.WorldToScreenPoint(MathHelper.ConvertWorldPosToScreen(pitchPosition));
            return new Vector2(Mathf.Round(pixel.x), Mathf.Round(pixel.y));
        }

        /// <summary>
        /// Finger 0 goes down at <paramref name="from"/>, moves evenly to <paramref name="to"/> over
        /// <paramref name="seconds"/> of frames and lifts there; a frame runs after the lift.
        /// </summary>
        public static void Touch(Vector2 from, Vector2 to, float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds * 60f));
            EasyTouch.FeedTouch(0, from, true);
            EngineLoop.RunFrame();
            for (int i = 1; i <= frames; i++)
            {
                EasyTouch.FeedTouch(0, from + (to - from) * ((float)i / frames), true);
                EngineLoop.RunFrame();
            }
            EasyTouch.FeedTouch(0, to, false);
            EngineLoop.RunFrame();
        }

        private static float[] Numbers(string argument, int count, string usage)
        {
            string[] parts = argument.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            float[] values = new float[count];
            if (parts.Length != count)
                throw new ArgumentException("usage: " + usage);
            for (int i = 0; i < count; i++)
            {
                if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    throw new ArgumentException("usage: " + usage);
            }
            return values;
        }
    }
}
