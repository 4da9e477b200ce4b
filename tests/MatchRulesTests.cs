/*
 * Plays a quick match on the engine clock and drives each rule from inside it. StartMatch starts
 * the Host match and waits for open play. Kick and SlideTackle set up a pass or a tackle by
 * placing the ball and players directly, and Score and Scores shoot until a goal. Play runs frames
 * until a condition holds, so every check ends within a bounded number of frames. GameSession,
 * Ball and TeamManager are shared statics read throughout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The restarts and rule sequences of a quick match started from the Host (France - Germany, both
    /// under AI): each event comes from play (a player kicking the ball, a slide tackle) or from the
    /// GameSession.Trigger* call the play makes, and runs through its sequence back to open play.
    /// </summary>
    public class MatchRulesTests : EngineTest
    {
        /// <summary>
        /// The team on the left side at kick-off and the other one; these fields keep pointing at
        /// the same teams when the sides swap at half time.
        /// </summary>
        private Team m_left;
        private Team m_right;

        /// <summary>Host start, "match France Germany 1", frames until the first kick-off is over.</summary>
        private void StartMatch()
        {
            Host.Program.Start();
            Host.Commands.Run(new StringReader("match France Germany 1\n"), new StringWriter());
            // Up to 3000 frames for the first kick-off sequence to finish with the first period
            // running.
            Assert.True(Play(() => GameSession.Exists() && GameSession.State == EGameState.FirstPeriodStarted && !GameSession.IsRunningAnySequence, 3000));
            m_left = TeamManager.Instance.GetTeam(true);
            m_right = TeamManager.Instance.GetTeam(false);
        }

        /// <summary>Runs frames on the engine clock until the condition holds (bounded).</summary>
        private static bool Play(Func<bool> condition, int maxFrames)
        {
            // The condition is tested before each frame, so one that already holds costs no frame;
            // the final call gives the answer even when the bound is reached.
            for (int i = 0; i < maxFrames && !condition(); i++)
                EngineLoop.RunFrame();
            return condition();
        }

        private static bool Running(ESequenceType type)
        {
            return GameSession.IsRunningSequence(type);
        }

        private static bool OpenPlay()
        {
            return !GameSession.IsRunningAnySequence;
        }

        /// <summary>The player plays the ball along the ground to the point (a pass as the AI makes it).</summary>
        private static void Kick(Player player, Vector2 target, float pace = 1.5f)
        {
            // The ball is put at the player's feet on the ground and given to him, so the pass
            // counts as his touch.
            Ball.Instance.SetPosition(player.Physics.CollisionPoint, true);
            Ball.Instance.Height = 0f;
            Ball.Instance.AssignPlayerInPossession(player);
            // The force needed to cover the distance is multiplied by pace; the default 1.5
            // over-hits, so the ball runs on past the target, for example over a line.
            Ball.Instance.PassBallToPoint((target - player.Physics.CollisionPoint).normalized, null, target, Ball.Instance.ForceToCoverDistance(target, -5f) * pace);
        }

        private static bool OnPitch()
        {
            return GameGlobals.Pitch.Bounds.Contains(Ball.Instance.Position);
        }

        [Fact]
        public void BallOverTheTouchlineGivesTheOtherTeamAThrowIn()
        {
            StartMatch();
            Player kicker = m_left.FindClosestPlayer(new Vector2(0, 50));
            // The pass runs out over the touchline toward x -5, so the throw is set up outside the
            // pitch, below x 0.
            Kick(kicker, new Vector2(-5, kicker.Physics.Position.y));

            Assert.True(Play(() => Running(ESequenceType.ThrowIn), 300));
            Assert.Equal(m_right, GameSession.SequenceOverseer.ActiveSequence.GetTeamInControl());
            Assert.True(Ball.Instance.Position.x < 0);
            // The game stays paused while the throw-in is set up.
            Assert.True(GameSession.IsGamePaused);

            // The throw stops just short of the line: play was handed back, so it is played on.
            Assert.True(Play(() => Ball.Instance.Velocity.sqrMagnitude > 0, 3000));
            Ball.Instance.SetPosition(new Vector2(-0.03f, Ball.Instance.Position.y), true);
            Assert.True(Play(() => OpenPlay() && OnPitch(), 3000));
            Assert.Equal(m_right, Ball.Instance.LastPlayerToTouch.Team);
            Assert.False(GameSession.IsGamePaused);
        }

        [Fact]
        public void DefenderPlayingTheBallOverHisGoalLineGivesACorner()
        {
            StartMatch();
            // A left player passes over the goal line the left team defends; his team touched it
            // last, so the right team gets a corner.
            Kick(m_left.FindClosestPlayer(new Vector2(10, 10)), new Vector2(10, -5));

            Assert.True(Play(() => Running(ESequenceType.CornerKick), 300));
            Assert.Equal(m_right, GameSession.SequenceOverseer.ActiveSequence.GetTeamInControl());
            Assert.Equal(GameGlobals.Pitch.GetCornerPosition(true, true), Ball.Instance.Position);
            // Only the attacking side's corner count goes up.
            Assert.Equal(1, GameSession.Stats.GetTeamStats(m_right).Corners);
            Assert.Equal(0, GameSession.Stats.GetTeamStats(m_left).Corners);

            Assert.True(Play(OpenPlay, 3000));
            // The corner is played as a pass by the right team.
            Assert.Equal(m_right, Ball.Instance.LastPassingPlayer.Team);
            Assert.False(GameSession.IsGamePaused);
        }

        [Fact]
        public void GoalKickAndTheKeeperHoldingTheBallReturnToPlay()
        {
            StartMatch();
            // A pass straight at the keeper: he holds the ball, then plays it out.
            Player shooter = m_right.FindClosestPlayer(new Vector2(32.5f, 25));
            // The shooter stands 14 units straight up the field from the left keeper and passes
            // right at him.
            shooter.Physics.SetPosition(m_left.GoalKeeper.Physics.Position + new Vector2(0, 14));
            Kick(shooter, m_left.GoalKeeper.Physics.Position);
            Assert.True(Play(() => Running(ESequenceType.GKPossessionSequence), 300));
            Assert.Equal(m_left.GoalKeeper, Ball.Instance.PlayerInPossession);
            Assert.True(Play(OpenPlay, 3000));
            // Once the keeper plays the ball out he is the last to touch it, and no one holds it.
            Assert.Equal(m_left.GoalKeeper, Ball.Instance.LastPlayerToTouch);
            Assert.Null(Ball.Instance.PlayerInPossession);
            Assert.False(GameSession.IsGamePaused);

            // The same pass as in the corner case but by a right player: the attackers touched it
            // last, so the left team gets a goal kick.
            Kick(m_right.FindClosestPlayer(new Vector2(10, 10)), new Vector2(10, -5));

            Assert.True(Play(() => Running(ESequenceType.GoalKick), 300));
            Assert.Equal(m_left, GameSession.SequenceOverseer.ActiveSequence.GetTeamInControl());
            // The goal kick is set inside the left goal's penalty area, and the keeper takes it.
            Assert.True(GameGlobals.Pitch.LeftGoal.PenaltyArea.Contains(Ball.Instance.Position));
            Assert.True(Play(OpenPlay, 3000));
            Assert.Equal(m_left.GoalKeeper, Ball.Instance.LastPlayerToTouch);
        }

        /// <summary>The tackler slides into the victim (at the given spot) before touching the ball; injured forces the injury roll, as a multiplayer guest replays it.</summary>
        private static FoulCheck.ECardType SlideTackle(Player tackler, Player victim, Vector2 spot, bool? injured = null)
        {
            FoulCheck.ECardType card = FoulCheck.ECardType.None;
            Action<Player, Player, FoulCheck.EFoulType, FoulCheck.ECardType, Vector2> onFoul = delegate(Player p, Player v, FoulCheck.EFoulType f, FoulCheck.ECardType c, Vector2 pos) { card = c; };
            // card is read right after SlideTackle returns, so the foul event must fire within
            // that call; the handler is removed again so it catches only this tackle.
            FoulCheck.EventFoulOccurred += onFoul;
            // The victim dribbles at the left goal; the tackler slides into him from behind.
            victim.Physics.SetPosition(spot);
            // The ball sits one unit ahead of the victim toward the low-y end, so he is on the
            // ball; the tackler starts 1.5 units behind and slides the same way, reaching the man
            // first.
            Ball.Instance.SetPosition(spot + new Vector2(0, -1), true);
            Ball.Instance.AssignPlayerInPossession(victim);
            tackler.Physics.SetPosition(spot + new Vector2(0, 1.5f));
            tackler.DoSlide(new Vector2(0, -1));
            tackler.SlideTackle(victim, injured);
            FoulCheck.EventFoulOccurred -= onFoul;
            return card;
        }

        [Fact]
        public void FoulIsBookedThenTheFreeKickIsTakenOverTheWall()
        {
            StartMatch();
            Player victim = m_right.FindClosestPlayer(new Vector2(40, 26));
            Player tackler = m_left.FindClosestPlayer(new Vector2(40, 26));
            FoulCheck.ECardType card = SlideTackle(tackler, victim, new Vector2(40, 26));

            Assert.NotEqual(FoulCheck.ECardType.None, card);
            // The card sequence starts at once and the ball is taken from the victim.
            Assert.True(Running(ESequenceType.Card));
            Assert.Null(Ball.Instance.PlayerInPossession);
            Assert.Equal(card, tackler.DynamicInfo.Card);
            GameStatistics stats = GameSession.Stats.GetTeamStats(m_left);
            Assert.Equal(1, stats.FoulsConceded);
            // A red card counts as a sending-off, any other card as a booking.
            Assert.Equal(1, card == FoulCheck.ECardType.RedCard ? stats.SendingsOff : stats.Bookings);

            Assert.True(Play(() => Running(ESequenceType.FreeKick), 600));
            Assert.Equal(m_right, GameSession.SequenceOverseer.ActiveSequence.GetTeamInControl());
            // The left team lines up a wall, and the ball stays on the foul spot.
            Assert.True(Play(() => m_left.FieldPlayers.Exists(p => p.GetComponent<WallPlayerAI>() != null), 600));
            Assert.Equal(new Vector2(40, 26), Ball.Instance.Position);

            Assert.True(Play(OpenPlay, 3000));
            Assert.Equal(m_right, Ball.Instance.LastPlayerToTouch.Team);
            Assert.False(GameSession.IsGamePaused);

            // A second yellow is a red card: the tackler walks off the pitch and stays off, his team plays on with ten.
            Assert.Equal(FoulCheck.ECardType.RedCard, SlideTackle(tackler, victim, new Vector2(40, 26)));
            // Up to 1200 frames for him to walk off while the free kick is under way.
            Assert.True(Play(() => !tackler.gameObject.activeSelf, 1200));
            Assert.True(Running(ESequenceType.FreeKick));
            Assert.True(Play(OpenPlay, 3000));
            Assert.False(tackler.gameObject.activeSelf || GameGlobals.Pitch.Bounds.Contains(tackler.Physics.Position));
            Assert.DoesNotContain(tackler, m_left.FieldPlayers);

            // Full time before the wall has dispersed: every player walks off and the outro ends.
            GameSession.TriggerGameOver();
            // The outro starts at once, while the wall players are still in place.
            Assert.True(Running(ESequenceType.Outro) && m_left.FieldPlayers.Exists(p => p.GetComponent<WallPlayerAI>() != null));
            Assert.True(Play(OpenPlay, 3000));
        }

        [Fact]
        public void FoulInThePenaltyAreaGivesAPenalty()
        {
            StartMatch();
            Player victim = m_right.FindClosestPlayer(new Vector2(32.5f, 12));
            Player tackler = m_left.FindClosestPlayer(new Vector2(32.5f, 12));
            // The same tackle inside the left team's penalty area.
            SlideTackle(tackler, victim, new Vector2(32.5f, 12), true);
            Assert.True(victim.IsInjured);

            Assert.True(Play(() => Running(ESequenceType.PenaltyShot), 600));
            Assert.Equal(m_right, GameSession.SequenceOverseer.ActiveSequence.GetTeamInControl());
            Assert.Equal(GameGlobals.Pitch.LeftGoal.PenaltySpot, Ball.Instance.Position);
            // The right-hand tap helper shows only while the penalty is being taken.
            Assert.True(Host.Commands.Find("Canvas/PenaltyTapHelper/Right").activeSelf);

            // The penalty sequence ends once the right team has taken the kick.
            Assert.True(Play(() => !Running(ESequenceType.PenaltyShot), 3000));
            Assert.False(Host.Commands.Find("Canvas/PenaltyTapHelper/Right").activeSelf);
            Assert.Equal(m_right, Ball.Instance.LastPlayerToTouch.Team);
            Assert.True(Play(OpenPlay, 3000));
        }

        [Fact]
        public void OffsideGivesTheOtherTeamAFreeKick()
        {
            StartMatch();
            // A pass to a forward standing beyond the last defender.
            Player lastDefender = m_left.GetLastDefender();
            Player receiver = m_right.FindClosestPlayer(new Vector2(32, 20));
            Player passer = m_right.FindClosestPlayer(new Vector2(32, 40), false, receiver);
            // The passer stands 8 units behind the last defender on the y axis, and the receiver 4
            // units past him toward the left goal, so the receiver is beyond the last defender
            // when the ball is played.
            passer.Physics.SetPosition(new Vector2(30, lastDefender.Physics.Position.y + 8));
            receiver.Physics.SetPosition(new Vector2(34, lastDefender.Physics.Position.y - 4));
            // The right team is marked as attacking before the pass.
            m_right.SetIsOffense(true);
            Ball.Instance.SetPosition(passer.Physics.CollisionPoint, true);
            Ball.Instance.Height = 0f;
            Ball.Instance.AssignPlayerInPossession(passer);
            Vector2 to = receiver.Physics.CollisionPoint;
            // Unlike Kick, this pass names the receiver and uses pace 1.2.
            Ball.Instance.PassBallToPoint((to - passer.Physics.CollisionPoint).normalized, receiver, to, Ball.Instance.ForceToCoverDistance(to, -5f) * 1.2f);

            Assert.True(Play(() => Running(ESequenceType.Offside), 300));
            // Where the receiver stands when offside is called is where the free kick must be
            // taken.
            Vector2 spot = receiver.Physics.Position;
            Assert.True(Play(() => Running(ESequenceType.FreeKick), 600));
            // The free kick goes to the defending left team, and the ball is carried to that spot.
            Assert.Equal(m_left, GameSession.SequenceOverseer.ActiveSequence.GetTeamInControl());
            Assert.True(Play(() => Ball.Instance.Position == spot, 600));

            Assert.True(Play(OpenPlay, 3000));
            Assert.Equal(m_left, Ball.Instance.LastPlayerToTouch.Team);
            Assert.False(GameSession.IsGamePaused);
        }

        /// <summary>A forward of the right team, close in front of the goal he attacks, shoots at the side the keeper leaves open.</summary>
        private void Score()
        {
            // The goal the right team attacks, which changes with the half.
            Goal goal = m_right.IsLeftSide ? GameGlobals.Pitch.RightGoal : GameGlobals.Pitch.LeftGoal;
            // outward points from the pitch through that goal line: the shooter stands 4 units in
            // front of the line and aims 2 units behind it.
            float outward = m_right.IsLeftSide ? 1f : -1f;
            Player shooter = m_right.FindClosestPlayer(goal.PenaltySpot);
            // The shot goes to the side of the goal away from the keeper: x 30.5 when he stands
            // beyond the goal centre's x, otherwise 34.5.
            float x = TeamManager.Instance.GetOpposingTeam(m_right).GoalKeeper.Physics.Position.x > goal.GoalLineCenterPoint.x ? 30.5f : 34.5f;
            shooter.Physics.SetPosition(new Vector2(x, goal.GoalLineCenterPoint.y - outward * 4));
            Kick(shooter, new Vector2(x, goal.GoalLineCenterPoint.y + outward * 2), 3f);
        }

        /// <summary>Shoots until the ball is in the net (a save leaves the keeper holding it, then play goes on).</summary>
        private bool Scores(ESequenceType celebration)
        {
            // Up to five shots; after a save the loop waits for open play before shooting again.
            for (int i = 0; i < 5; i++)
            {
                Score();
                // 300 frames for a celebration of the expected kind to start.
                if (Play(() => Running(celebration), 300))
                    return true;
                Play(OpenPlay, 3000);
            }
            return false;
        }

        [Fact]
        public void GoalIsCelebratedAndTheOtherTeamKicksOffAndAGoalAtTheEndOfAHalfEndsIt()
        {
            StartMatch();
            SubstitutionManager.RequestSubstitution(); // requested in play: one screen, after the celebration
            Assert.True(Scores(ESequenceType.GoalCelebration));
            Assert.Equal(1, GameSession.Stats.GetGoalCount(m_right));
            Assert.Equal(0, GameSession.Stats.GetGoalCount(m_left));
            Assert.True(Play(() => Running(ESequenceType.Substitution), 1000));
            // SubstitutionDone(false) closes the screen.
            SubstitutionManager.SubstitutionDone(false);
            // Stops early if a second substitution screen opens; requiring KickOff afterwards
            // shows there was only one.
            Assert.True(Play(() => Running(ESequenceType.KickOff) || SubstitutionManager.IsSubstitutionStarted, 3000) && Running(ESequenceType.KickOff));
            // The conceding left team kicks off from the centre.
            Assert.Equal(GameGlobals.Pitch.CenterPoint, Ball.Instance.Position);
            Assert.True(Play(OpenPlay, 3000));
            Assert.Equal(m_left, Ball.Instance.LastPlayerToTouch.Team);

            // The clock reaches 45 minutes: the half waits for the ball to go out; a goal ends it.
            Assert.True(Play(() => GameSession.IsWaitingOnBallOut && OpenPlay(), 20000));
            int goals = GameSession.Stats.GetGoalCount(m_right);
            // A goal during that wait gets the half-end celebration and still counts.
            Assert.True(Scores(ESequenceType.HalfEndGoalCelebration));
            Assert.Equal(goals + 1, GameSession.Stats.GetGoalCount(m_right));
            Assert.True(Play(() => Running(ESequenceType.HalfTime), 3000));
            // Half time leaves the second period to start, and the right team then plays on the
            // left.
            Assert.Equal(EGameState.SecondPeriodNotStarted, GameSession.State);
            Assert.True(Play(() => GameSession.State == EGameState.SecondPeriodStarted, 6000));
            Assert.True(m_right.IsLeftSide);

            // At 90 minutes a goal ends the match.
            Assert.True(Play(() => GameSession.IsWaitingOnBallOut && OpenPlay(), 20000));
            // At full time a goal gets the game-end celebration, followed by the outro and game
            // over.
            Assert.True(Scores(ESequenceType.GameEndGoalCelebration));
            Assert.True(Play(() => Running(ESequenceType.Outro), 3000));
            Assert.Equal(EGameState.GameOver, GameSession.State);
        }

        private static bool KickedOffIn(EGameState state)
        {
            // A period counts as kicked off once its state is set and no sequence is running.
            return GameSession.State == state && OpenPlay();
        }

        [Fact]
        public void HalfTimeSwitchesSidesThenExtraTimeAndAShootoutDecideADraw()
        {
            StartMatch();
            // As a cup match's host does: a draw after 90 minutes goes to extra time.
            GameSession.BoolCheckDelegate extraTimeOnDraw = () => GameSession.Stats.GetGoalCount(m_left) == GameSession.Stats.GetGoalCount(m_right);
            // OnOvertimeCheck is a static event, so the finally block removes the handler whatever
            // happens and it cannot reach other tests.
            GameSession.OnOvertimeCheck += extraTimeOnDraw;
            try
            {
                // TriggerEndHalf starts half time at once; 6000 frames are allowed for the second
                // period's kick-off.
                GameSession.TriggerEndHalf();
                Assert.True(Running(ESequenceType.HalfTime));
                Assert.True(Play(() => KickedOffIn(EGameState.SecondPeriodStarted), 6000));
                Assert.False(m_left.IsLeftSide);
                Assert.True(m_right.IsLeftSide);
                // The clock is set to 45 minutes at the restart, even though the half ended early.
                Assert.Equal(45, GameSession.GameTimeMinutes);

                GameSession.TriggerEndHalf();
                // Level after the second half, the handler sends the match into the first overtime
                // period from minute 90, then into the second from minute 105.
                Assert.True(Play(() => KickedOffIn(EGameState.FirstOvertimePeriodStarted), 6000));
                Assert.Equal(EGamePeriod.FirstOvertime, GameSession.Period);
                Assert.Equal(90, GameSession.GameTimeMinutes);
                GameSession.TriggerEndHalf();
                Assert.True(Play(() => KickedOffIn(EGameState.SecondOvertimePeriodStarted), 6000));
                Assert.Equal(105, GameSession.GameTimeMinutes);

                // Still level after extra time: penalties, the teams shooting in turn until one has won.
                List<Team> shooters = new List<Team>();
                // Records the team of every shooter, in order.
                Action<Player, Vector2, Vector2, float> onShot = delegate(Player p, Vector2 a, Vector2 b, float f) { shooters.Add(p.Team); };
                Ball.EventBallShot += onShot;
                UnityEngine.Random.InitState(2); // the left team is one ahead after five kicks each: it has won
                GameSession.TriggerEndHalf();
                Assert.True(Running(ESequenceType.PenaltyShootout));
                Assert.Equal(EGameState.PenaltyShootout, GameSession.State);
                Assert.Equal(120, GameSession.GameTimeMinutes);
                // Up to 30000 frames for the shootout to finish and the outro to start.
                Assert.True(Play(() => Running(ESequenceType.Outro), 30000));
                Ball.EventBallShot -= onShot;

                Assert.Equal(EGameState.GameOver, GameSession.State);
                // No team shoots twice in a row.
                for (int i = 1; i < shooters.Count; i++)
                    Assert.NotEqual(shooters[i - 1], shooters[i]);
                // The true argument reads the shootout goals; the normal score still shows 0 for
                // the left team afterwards.
                int left = GameSession.Stats.GetGoalCount(m_left, true);
                int right = GameSession.Stats.GetGoalCount(m_right, true);
                // Ten kicks in all, and no team has scored more than it shot.
                Assert.Equal(10, shooters.Count);
                Assert.True(left <= shooters.FindAll(t => t == m_left).Count && right <= shooters.FindAll(t => t == m_right).Count);
                Assert.Equal(0, GameSession.Stats.GetGoalCount(m_left));
            }
            finally
            {
                GameSession.OnOvertimeCheck -= extraTimeOnDraw;
            }
        }

        [Fact]
        public void SubstitutionAtTheNextStoppageWalksThePlayersOffAndOn()
        {
            StartMatch();
            Team team = TeamManager.Instance.PlayerControlledTeam;
            // The player controls the left team.
            Assert.Equal(m_left, team);
            // The ball goes out where the player coming off stands: the player coming on takes the throw-in.
            Player kicker = m_right.FindClosestPlayer(new Vector2(0, 50));
            Vector2 spot = new Vector2(0, kicker.Physics.Position.y);
            // The left player nearest the spot where the ball will go out is the one taken off.
            Player off = team.FindClosestPlayer(spot, false, null, true);
            Player on = team.BenchedPlayers[0];
            SubstitutionManager.RequestSubstitution();
            // The request is made in open play, so the substitution waits for the next stoppage.
            Assert.True(OpenPlay());
            Kick(kicker, spot + new Vector2(-5, 0));
            // The ball going out is that stoppage, and the substitution starts before the
            // throw-in.
            Assert.True(Play(() => Running(ESequenceType.Substitution), 300));
            Assert.True(SubstitutionManager.IsSubstitutionStarted);

            // The substitution screen (UISubstitution.Swap): one field and one benched player.
            SubstitutionManager.RegisterFieldPlayer(off);
            SubstitutionManager.RegisterBenchedPlayer(on);
            Assert.True(SubstitutionManager.CheckForSubstitutionReady());
            // The player coming off walks with StepwiseRunAI until he is on the bench, off the
            // pitch past its low-x edge.
            Assert.NotNull(off.GetComponent<StepwiseRunAI>());
            Assert.True(Play(() => team.BenchedPlayers.Contains(off), 3000));
            Assert.True(off.Physics.Position.x < GameGlobals.Pitch.Bounds.xMin);
            Assert.Contains(on, team.AllFieldPlayers);
            // The player coming on walks on the same way.
            Assert.NotNull(on.GetComponent<StepwiseRunAI>());

            // Closing the screen (UISubstitution.Close) ends the substitution; the throw-in follows.
            SubstitutionManager.SubstitutionDone(false);
            Assert.True(Play(() => Running(ESequenceType.ThrowIn), 3000));
            // Once the screen closes, the newcomer's walk is dropped and he takes the throw from
            // inside the bounds.
            Assert.Null(on.GetComponent<StepwiseRunAI>());
            Assert.NotNull(on.GetComponent<ThrowInAI>());
            Assert.True(GameGlobals.Pitch.Bounds.Contains(on.Physics.Position));
            Assert.True(Play(OpenPlay, 3000));
            // The player taken off is still off the pitch after play resumes.
            Assert.True(off.Physics.Position.x < GameGlobals.Pitch.Bounds.xMin);
        }

        [Fact]
        public void PauseStopsTheMatchAndResumeGoesOn()
        {
            StartMatch();
            // 30 frames of play so the clock is running before the pause.
            EngineLoop.RunFrames(30);
            Pause.TogglePause();
            Vector2 ball = Ball.Instance.Position;
            float clock = GameSession.GameTotalTimeSeconds;
            // While paused the time scale is 0, so 120 frames move neither the ball nor the match
            // clock.
            EngineLoop.RunFrames(120);
            Assert.True(Pause.IsGamePaused());
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(ball, Ball.Instance.Position);
            Assert.Equal(clock, GameSession.GameTotalTimeSeconds);

            Pause.TogglePause();
            // After resuming, the scale is back to 1 and the clock runs on.
            EngineLoop.RunFrames(120);
            Assert.False(Pause.IsGamePaused());
            Assert.Equal(1f, Time.timeScale);
            Assert.True(GameSession.GameTotalTimeSeconds > clock);
        }
    }
}
