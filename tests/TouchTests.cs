using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The player's touches in a quick match with the home team under touch control, typed into the
    /// Host as a tester would (tap, hold and swipe in screen pixels), through EasyTouch, InputWrapper
    /// and PlayerController.
    /// </summary>
    public class TouchTests : EngineTest
    {
        private readonly StringWriter m_output = new StringWriter();

        private void Command(string line)
        {
            Host.Commands.Run(new StringReader(line + "\n"), m_output);
        }

        private static string At(Vector2 pitchPosition)
        {
            Vector2 pixel = Host.TouchCommands.Pixel(pitchPosition);
            return pixel.x + " " + pixel.y;
        }

        private void Tap(Vector2 pitchPosition)
        {
            Command("tap " + At(pitchPosition));
        }

        private static ESequenceType? Sequence
        {
            get { return GameSession.SequenceOverseer.GetActiveSequenceType(); }
        }

        private static Team Home
        {
            get { return TeamManager.Instance.HomeTeam; }
        }

        private static Player Controlled
        {
            get { return PlayerController.Instance.ControlledPlayer; }
        }

        /// <summary>
        /// From the Host start to the opening kick-off: the home team (touch) kicks off from the left
        /// and its taker waits for the player's pick. The intro is skipped with a tap.
        /// </summary>
        private void StartMatch()
        {
            Host.Program.Start();
            Command("play France Germany 1");
            Assert.True(RunUntil(() => GameSession.Exists() && Sequence == ESequenceType.Intro, 200));
            Command("tap 960 540");
            Assert.True(RunUntil(() => Sequence == ESequenceType.KickOff && Ball.Instance.PlayerInPossession != null, 600));
            EngineLoop.RunFrames(60);
        }

        /// <summary>Kicks off to the nearest team-mate by a tap and runs until he has the ball.</summary>
        private Player KickOff()
        {
            Player taker = Ball.Instance.PlayerInPossession;
            Player mate = Home.FindClosestPlayer(taker.Physics.Position, false, taker, false);
            Tap(mate.Physics.Position);
            Assert.True(RunUntil(() => Ball.Instance.PlayerInPossession == mate, 300));
            return mate;
        }

        /// <summary>A point at that distance from the position, on the pitch, with no player within 5 units.</summary>
        private static Vector2 EmptySpot(Vector2 from, float distance)
        {
            for (int angle = 0; angle < 360; angle += 15)
            {
                Vector2 spot = from + new Vector2(Mathf.Sin(angle * Mathf.Deg2Rad), Mathf.Cos(angle * Mathf.Deg2Rad)) * distance;
                bool empty = GameGlobals.Pitch.Bounds.Contains(spot);
                foreach (Team team in new Team[] { TeamManager.Instance.HomeTeam, TeamManager.Instance.AwayTeam })
                {
                    foreach (Player player in team.FieldPlayers)
                        empty &= (player.Physics.Position - spot).magnitude > 5f;
                }
                if (empty)
                    return spot;
            }
            throw new System.InvalidOperationException("no empty spot");
        }

        /// <summary>The team's field players stand (their AI off), as in the intro.</summary>
        private static void StandStill(Team team)
        {
            foreach (Player player in team.FieldPlayers)
                player.PlayerAI.enabled = false;
        }

        /// <summary>Runs until a player of the home team has the ball at his feet and is controlled.</summary>
        private static Player Settled()
        {
            Assert.True(RunUntil(() => Ball.Instance.PlayerInPossession != null && Ball.Instance.PlayerInPossession.IsPCPlayer
                && Controlled == Ball.Instance.PlayerInPossession && !Controlled.IsDribbling, 600));
            return Controlled;
        }

        /// <summary>
        /// Attack, against a standing team: a tap on a team-mate passes to him, a tap on an empty
        /// spot dribbles there, a hold passes to a point and a swipe shoots, a fast swipe higher
        /// (stronger) than a slow one.
        /// </summary>
        [Fact]
        public void AttackTapsPassOrDribbleHoldPassesToAPointSwipeShoots()
        {
            List<string> passes = new List<string>();
            List<Vector2?> destinations = new List<Vector2?>();
            List<float> shotHeights = new List<float>();
            System.Action<Player, Player, Vector2?> onPassed = delegate(Player passer, Player receiver, Vector2? destination)
            {
                passes.Add(passer.PlayerName + " > " + (receiver != null ? receiver.PlayerName : "-"));
                destinations.Add(destination);
            };
            System.Action<Player, Vector2, Vector2, float> onShot = delegate(Player shooter, Vector2 position, Vector2 direction, float force)
            {
                shotHeights.Add(Ball.Instance.ZVelocity);
            };
            Ball.EventBallPassed += onPassed;
            Ball.EventBallShot += onShot;
            try
            {
                StartMatch();
                Player holder = KickOff();
                StandStill(TeamManager.Instance.AwayTeam);
                Assert.Equal(holder, Controlled);

                Player mate = Home.FindClosestPlayer(holder.Physics.Position, false, holder, false);
                passes.Clear();
                Tap(mate.Physics.Position);
                Assert.Equal(new string[] { holder.PlayerName + " > " + mate.PlayerName }, passes);
                Assert.True(RunUntil(() => Ball.Instance.PlayerInPossession == mate && Controlled == mate, 300));

                Vector2 spot = EmptySpot(mate.Physics.Position, 6f);
                Tap(spot);
                Assert.True(RunUntil(() => mate.IsDribbling && (mate.Physics.RunDestination - spot).magnitude < 1f, 60));

                holder = Settled();
                Vector2 point = EmptySpot(holder.Physics.Position, 12f);
                destinations.Clear();
                Command("hold " + At(point) + " 0.6");
                Assert.Single(destinations);
                Assert.True((destinations[0].Value - point).magnitude < 1f, "passed to " + destinations[0] + ", held " + point);

                // Slow and fast swipes of the same length towards the opponents' goal.
                Vector2 towardsGoal = new Vector2(0f, 30f);
                holder = Settled();
                Command("swipe " + At(holder.Physics.Position) + " " + At(holder.Physics.Position + towardsGoal) + " 0.5");
                Assert.Single(shotHeights);
                Player other = Home.FindClosestPlayer(GameGlobals.Pitch.CenterPoint, false, holder, false);
                Ball.Instance.SetPosition(other.Physics.CollisionPoint, true);
                Ball.Instance.TrySnatchBall(other);
                Assert.Equal(other, Settled());
                Command("swipe " + At(other.Physics.Position) + " " + At(other.Physics.Position + towardsGoal) + " 0.05");
                Assert.Equal(2, shotHeights.Count);
                Assert.True(shotHeights[1] > shotHeights[0], "shot heights " + string.Join(", ", shotHeights));
            }
            finally
            {
                Ball.EventBallPassed -= onPassed;
                Ball.EventBallShot -= onShot;
            }
        }
    }
}
