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

        /// <summary>Runs until the camera is on its target, so a finger held still stays on one pitch point.</summary>
        private static void Steady()
        {
            Vector3 last;
            do
            {
                last = Camera.main.transform.position;
                EngineLoop.RunFrames(10);
            }
            while ((Camera.main.transform.position - last).magnitude > 1f);
        }

        /// <summary>The home field player nearest the position, leaving out the given ones.</summary>
        private static Player Nearest(Vector2 position, params Player[] except)
        {
            Player nearest = null;
            foreach (Player player in Home.FieldPlayers)
            {
                if (System.Array.IndexOf(except, player) < 0 && (nearest == null
                    || (player.Physics.Position - position).sqrMagnitude < (nearest.Physics.Position - position).sqrMagnitude))
                    nearest = player;
            }
            return nearest;
        }

        /// <summary>Runs until a player of the home team has the ball at his feet and is controlled.</summary>
        private static Player Settled()
        {
            Assert.True(RunUntil(() => Ball.Instance.PlayerInPossession != null && Ball.Instance.PlayerInPossession.IsPCPlayer
                && Controlled == Ball.Instance.PlayerInPossession && !Controlled.IsDribbling, 600));
            return Controlled;
        }

        /// <summary>The force level of the player's last shot.</summary>
        private static Ball.EShotForce ShotForce(Player shooter)
        {
            return (Ball.EShotForce)typeof(Player).GetField("m_shotForceLevel", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(shooter);
        }

        /// <summary>
        /// Attack, against a standing team: a tap on a team-mate passes to him, a tap on an empty
        /// spot dribbles there, a hold passes to a point and a swipe shoots, with the force from the
        /// swipe's speed.
        /// </summary>
        [Fact]
        public void AttackTapsPassOrDribbleHoldPassesToAPointSwipeShoots()
        {
            List<string> passes = new List<string>();
            List<Vector2?> destinations = new List<Vector2?>();
            List<Player> shooters = new List<Player>();
            System.Action<Player, Player, Vector2?> onPassed = delegate(Player passer, Player receiver, Vector2? destination)
            {
                passes.Add(passer.PlayerName + " > " + (receiver != null ? receiver.PlayerName : "-"));
                destinations.Add(destination);
            };
            System.Action<Player, Vector2, Vector2, float> onShot = delegate(Player shooter, Vector2 position, Vector2 direction, float force)
            {
                shooters.Add(shooter);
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

                Assert.Equal(mate, Settled());
                Steady();
                Vector2 spot = EmptySpot(mate.Physics.Position, 6f);
                Tap(spot);
                Assert.True(RunUntil(() => mate.IsDribbling && (mate.Physics.RunDestination - spot).magnitude < 1f, 60));

                holder = Settled();
                Steady();
                Vector2 point = EmptySpot(holder.Physics.Position, 12f);
                destinations.Clear();
                Command("hold " + At(point) + " 0.6");
                Assert.Single(destinations);
                Assert.True((destinations[0].Value - point).magnitude < 1f, "passed to " + destinations[0] + ", held " + point);

                // A slow swipe towards the opponents' goal: a low shot (a fast one, in
                // SwipeAfterAShotPutsSpinOnIt, kicks harder).
                holder = Settled();
                Command("swipe " + At(holder.Physics.Position) + " " + At(holder.Physics.Position + new Vector2(0f, 30f)) + " 0.5");
                Assert.Equal(new Player[] { holder }, shooters);
                Assert.Equal(Ball.EShotForce.Low, ShotForce(holder));
            }
            finally
            {
                Ball.EventBallPassed -= onPassed;
                Ball.EventBallShot -= onShot;
            }
        }

        /// <summary>
        /// Defence, against a standing ball carrier: the nearest player is put on him, a tap on
        /// another team-mate switches the control to him, and a swipe slide-tackles.
        /// </summary>
        [Fact]
        public void DefenceTapSwitchesThePlayerSwipeSlideTackles()
        {
            StartMatch();
            KickOff();
            StandStill(TeamManager.Instance.AwayTeam);
            // The carrier is the opponent farthest from the home players, so the one put on him
            // takes a while to reach him.
            Player carrier = null;
            foreach (Player player in TeamManager.Instance.AwayTeam.FieldPlayers)
            {
                if (carrier == null || (Nearest(player.Physics.Position).Physics.Position - player.Physics.Position).sqrMagnitude
                    > (Nearest(carrier.Physics.Position).Physics.Position - carrier.Physics.Position).sqrMagnitude)
                    carrier = player;
            }
            Settled();
            Ball.Instance.ReleaseBall();
            Ball.Instance.SetPosition(carrier.Physics.CollisionPoint, true);
            Assert.True(RunUntil(() => Ball.Instance.TrySnatchBall(carrier), 60));
            Assert.True(RunUntil(() => Controlled != null && Controlled.IsDefending, 60));

            Player first = Controlled;
            Player other = Nearest(carrier.Physics.Position, first);
            Steady();
            Vector2 tapped = other.Physics.Position;
            Tap(tapped);
            // The control goes to the team-mate under the finger (the collider boxes of players
            // close together overlap, so it may be his neighbour).
            Assert.NotEqual(first, Controlled);
            other = Controlled;
            Assert.True((other.Physics.Position - tapped).magnitude < 6f);

            Command("swipe " + At(other.Physics.Position) + " " + At(carrier.Physics.Position) + " 0.1");
            Assert.True(other.IsSliding);
        }

        /// <summary>
        /// Aftertouch (InputTimer): a swipe along the pitch while the player's shot (a fast swipe, a
        /// middle-force shot) still rises puts spin on it.
        /// </summary>
        [Fact]
        public void SwipeAfterAShotPutsSpinOnIt()
        {
            StartMatch();
            KickOff();
            StandStill(TeamManager.Instance.AwayTeam);
            Player holder = Settled();
            Vector2 towardsGoal = new Vector2(0f, 30f);
            Command("swipe " + At(holder.Physics.Position) + " " + At(holder.Physics.Position + towardsGoal) + " 0.05");
            Assert.Equal(InputTimer.EActionType.Shot, PlayerController.Instance.LastActionTaken);
            Assert.Equal(Ball.EShotForce.Middle, ShotForce(holder));
            Assert.True(Ball.Instance.IsLoose && !Ball.Instance.IsSpinning);
            Command("swipe " + At(Ball.Instance.Position) + " " + At(Ball.Instance.Position + towardsGoal) + " 0.05");
            Assert.True(Ball.Instance.IsSpinning);
        }

        /// <summary>
        /// First-time pass (InputTimer): while a pass runs to a team-mate, a tap on another
        /// team-mate has the receiver pass on to him at his first touch.
        /// </summary>
        [Fact]
        public void TapWhileThePassRunsPassesOnFirstTime()
        {
            List<string> passes = new List<string>();
            System.Action<Player, Player, Vector2?> onPassed = delegate(Player passer, Player receiver, Vector2? destination)
            {
                passes.Add(passer.PlayerName + " > " + (receiver != null ? receiver.PlayerName : "-"));
            };
            Ball.EventBallPassed += onPassed;
            try
            {
                StartMatch();
                KickOff();
                StandStill(TeamManager.Instance.AwayTeam);
                Player holder = Settled();
                Steady();
                // A team-mate far enough for the ball to run while the second tap is made.
                Player receiver = null;
                foreach (Player player in Home.FieldPlayers)
                {
                    float distance = (player.Physics.Position - holder.Physics.Position).magnitude;
                    if (!player.IsGoalKeeper && distance > 10f && (receiver == null
                        || distance < (receiver.Physics.Position - holder.Physics.Position).magnitude))
                        receiver = player;
                }
                Player next = Nearest(receiver.Physics.Position, receiver, holder);
                passes.Clear();
                Tap(receiver.Physics.Position);
                // The second tap after the double-tap time, so it is a tap of its own.
                EngineLoop.RunFrames(20);
                Assert.True(Ball.Instance.IsLoose);
                // A quick tap: the camera follows the ball, and a finger left down for the Host's
                // 0.1 s tap slides more than InputWrapper's tap threshold over the pitch.
                Command("hold " + At(next.Physics.Position) + " 0.02");
                Assert.Equal(Player.EPlayerAction.Pass, receiver.ActionState);
                Assert.True(RunUntil(() => passes.Count == 2, 300));
                Assert.Equal(new string[] { holder.PlayerName + " > " + receiver.PlayerName, receiver.PlayerName + " > " + next.PlayerName }, passes);
            }
            finally
            {
                Ball.EventBallPassed -= onPassed;
            }
        }

        /// <summary>Runs until the home team's taker of the set piece has the ball and the camera has settled.</summary>
        private static Player Taker(ESequenceType type)
        {
            Assert.True(RunUntil(() => Sequence == type && Ball.Instance.PlayerInPossession != null && Ball.Instance.PlayerInPossession.IsPCPlayer, 900), "no taker for " + type + ", sequence " + Sequence);
            EngineLoop.RunFrames(30);
            Steady();
            return Ball.Instance.PlayerInPossession;
        }

        /// <summary>
        /// Set pieces of the home team, started as the game starts them (ball out, foul, goal): a
        /// tap skips the intro, a tap picks the kick-off receiver and the throw-in, corner and goal
        /// kick target, a tap ends the goal celebration, a swipe takes the free kick and the
        /// penalty.
        /// </summary>
        [Fact]
        public void SetPiecesTapPicksTheTargetSwipeTakesTheKickTapSkipsIntroAndCelebration()
        {
            List<Player> receivers = new List<Player>();
            List<Vector2?> destinations = new List<Vector2?>();
            List<Player> shooters = new List<Player>();
            System.Action<Player, Player, Vector2?> onPassed = delegate(Player passer, Player receiver, Vector2? destination)
            {
                receivers.Add(receiver);
                destinations.Add(destination);
            };
            System.Action<Player, Vector2, Vector2, float> onShot = delegate(Player shooter, Vector2 position, Vector2 direction, float force)
            {
                shooters.Add(shooter);
            };
            Ball.EventBallPassed += onPassed;
            Ball.EventBallShot += onShot;
            try
            {
                Host.Program.Start();
                Command("play France Germany 1");
                Assert.True(RunUntil(() => GameSession.Exists() && Sequence == ESequenceType.Intro, 200));
                Command("tap 960 540");
                // Without the tap the intro runs for some 750 frames.
                Assert.True(RunUntil(() => Sequence == ESequenceType.KickOff, 300));
                Player taker = Taker(ESequenceType.KickOff);
                Player mate = Nearest(taker.Physics.Position + new Vector2(0f, -10f), taker);
                Tap(mate.Physics.Position);
                Assert.True(RunUntil(() => receivers.Count > 0, 120));
                Assert.Equal(new Player[] { mate }, receivers);

                GameSession.TriggerThrowIn(true, new Vector2(0f, 60f), false);
                taker = Taker(ESequenceType.ThrowIn);
                Vector2 point = Nearest(taker.Physics.Position, taker).Physics.Position;
                destinations.Clear();
                Tap(point);
                Assert.True((destinations[0].Value - point).magnitude < 1f, "thrown to " + destinations[0] + ", tapped " + point);

                GameSession.TriggerCornerKick(true, new Vector2(0f, 100f), false);
                taker = Taker(ESequenceType.CornerKick);
                point = GameGlobals.Pitch.RightGoal.PenaltySpot;
                destinations.Clear();
                Tap(point);
                Assert.True(RunUntil(() => destinations.Count > 0, 60));
                Assert.True((destinations[0].Value - point).magnitude < 1f, "crossed to " + destinations[0] + ", tapped " + point);

                GameSession.TriggerGoalKick(true, Vector2.zero, false);
                taker = Taker(ESequenceType.GoalKick);
                mate = Nearest(taker.Physics.Position);
                receivers.Clear();
                Tap(mate.Physics.Position);
                Assert.True(RunUntil(() => receivers.Count > 0, 60));
                Assert.Equal(mate, receivers[0]);

                Assert.True(RunUntil(() => Sequence == null, 900));
                GameSession.TriggerGoalMade(true, true, mate.Info.realId, false);
                Assert.True(RunUntil(() => Sequence == ESequenceType.GoalCelebration, 60));
                EngineLoop.RunFrames(30);
                Command("tap 960 540");
                // Untapped, the celebration run lasts ten seconds.
                Assert.True(RunUntil(() => Sequence != ESequenceType.GoalCelebration, 5));

                // A foul on a home player: a free kick, then a penalty, taken with a swipe towards goal.
                Player victim = Nearest(new Vector2(32f, 70f));
                Player offender = TeamManager.Instance.AwayTeam.FieldPlayers[0];
                foreach (FoulCheck.EFoulType foul in new FoulCheck.EFoulType[] { FoulCheck.EFoulType.FreeKick, FoulCheck.EFoulType.PenaltyShot })
                {
                    GameSession.TriggerFoul(false, offender.Info.realId, victim.Info.realId, foul, FoulCheck.ECardType.None, new Vector3(32f, 70f, 0f));
                    taker = Taker(foul == FoulCheck.EFoulType.FreeKick ? ESequenceType.FreeKick : ESequenceType.PenaltyShot);
                    shooters.Clear();
                    Command("swipe " + At(taker.Physics.Position) + " " + At(taker.Physics.Position + new Vector2(0f, 20f)) + " 0.1");
                    Assert.True(RunUntil(() => shooters.Count > 0, 180), foul + " not taken");
                    Assert.Equal(taker, shooters[0]);
                }

            }
            finally
            {
                Ball.EventBallPassed -= onPassed;
                Ball.EventBallShot -= onShot;
            }
        }
    }
}
