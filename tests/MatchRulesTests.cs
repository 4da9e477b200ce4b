using System;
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
        private Team m_left;
        private Team m_right;

        /// <summary>Host start, "match France Germany 1", frames until the first kick-off is over.</summary>
        private void StartMatch()
        {
            Host.Program.Start();
            Host.Commands.Run(new StringReader("match France Germany 1\n"), new StringWriter());
            Assert.True(Play(() => GameSession.Exists() && GameSession.State == EGameState.FirstPeriodStarted && !GameSession.IsRunningAnySequence, 3000));
            m_left = TeamManager.Instance.GetTeam(true);
            m_right = TeamManager.Instance.GetTeam(false);
        }

        /// <summary>Runs frames on the engine clock until the condition holds (bounded).</summary>
        private static bool Play(Func<bool> condition, int maxFrames)
        {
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
        private static void Kick(Player player, Vector2 target)
        {
            Ball.Instance.SetPosition(player.Physics.CollisionPoint, true);
            Ball.Instance.AssignPlayerInPossession(player);
            Ball.Instance.PassBallToPoint((target - player.Physics.CollisionPoint).normalized, null, target, Ball.Instance.ForceToCoverDistance(target, -5f) * 1.5f);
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
            Kick(kicker, new Vector2(-5, kicker.Physics.Position.y));

            Assert.True(Play(() => Running(ESequenceType.ThrowIn), 300));
            Assert.Equal(m_right, GameSession.SequenceOverseer.ActiveSequence.GetTeamInControl());
            Assert.True(Ball.Instance.Position.x < 0);
            Assert.True(GameSession.IsGamePaused);

            Assert.True(Play(OpenPlay, 3000));
            Assert.True(OnPitch());
            Assert.Equal(m_right, Ball.Instance.LastPlayerToTouch.Team);
            Assert.False(GameSession.IsGamePaused);
        }

        [Fact]
        public void DefenderPlayingTheBallOverHisGoalLineGivesACorner()
        {
            StartMatch();
            Kick(m_left.FindClosestPlayer(new Vector2(10, 10)), new Vector2(10, -5));

            Assert.True(Play(() => Running(ESequenceType.CornerKick), 300));
            Assert.Equal(m_right, GameSession.SequenceOverseer.ActiveSequence.GetTeamInControl());
            Assert.Equal(GameGlobals.Pitch.GetCornerPosition(true, true), Ball.Instance.Position);
            Assert.Equal(1, GameSession.Stats.GetTeamStats(m_right).Corners);
            Assert.Equal(0, GameSession.Stats.GetTeamStats(m_left).Corners);

            Assert.True(Play(OpenPlay, 3000));
            Assert.Equal(m_right, Ball.Instance.LastPassingPlayer.Team);
            Assert.False(GameSession.IsGamePaused);
        }

        [Fact]
        public void GoalKickAndTheKeeperHoldingTheBallReturnToPlay()
        {
            StartMatch();
            // A pass straight at the keeper: he holds the ball, then plays it out.
            Kick(m_right.FindClosestPlayer(new Vector2(32.5f, 25)), m_left.GoalKeeper.Physics.Position);
            Assert.True(Play(() => Running(ESequenceType.GKPossessionSequence), 300));
            Assert.Equal(m_left.GoalKeeper, Ball.Instance.PlayerInPossession);
            Assert.True(Play(OpenPlay, 3000));
            Assert.Equal(m_left.GoalKeeper, Ball.Instance.LastPlayerToTouch);
            Assert.Null(Ball.Instance.PlayerInPossession);
            Assert.False(GameSession.IsGamePaused);

            Kick(m_right.FindClosestPlayer(new Vector2(10, 10)), new Vector2(10, -5));

            Assert.True(Play(() => Running(ESequenceType.GoalKick), 300));
            Assert.Equal(m_left, GameSession.SequenceOverseer.ActiveSequence.GetTeamInControl());
            Assert.True(GameGlobals.Pitch.LeftGoal.PenaltyArea.Contains(Ball.Instance.Position));
            Assert.True(Play(OpenPlay, 3000));
            Assert.Equal(m_left.GoalKeeper, Ball.Instance.LastPlayerToTouch);
        }
    }
}
