using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MatchTests : EngineTest
    {
        /// <summary>
        /// From the Host start: two teams of the static database, both under AI, play a quick match
        /// on the game's own clock from the intro and kick-off to full time and the outro.
        /// </summary>
        [Fact]
        public void AiMatchPlaysFromTheIntroToTheOutro()
        {
            List<ESequenceType> sequences = new List<ESequenceType>();
            int goalEvents = 0;
            bool homeLeftAfterHalfTime = true;
            System.Action<ESequenceType> onActivated = delegate(ESequenceType type)
            {
                sequences.Add(type);
                if (type == ESequenceType.KickOff && GameSession.State == EGameState.SecondPeriodNotStarted)
                    homeLeftAfterHalfTime = TeamManager.Instance.HomeTeam.IsLeftSide;
            };
            SequenceOverseer.OnSequenceActivated += onActivated;
            try
            {
                Host.Program.Start();
                StringWriter output = new StringWriter();
                Host.Commands.Run(new StringReader("match France Germany 1\n"), output);
                Assert.Contains("loading Game", output.ToString());
                // The tutorial behind the main menu ran its own sequences before.
                sequences.Clear();
                Assert.True(RunUntil(() => GameSession.Exists() && GameGlobals.BallOut != null, 100));
                GameGlobals.BallOut.EventGoalMade += delegate { goalEvents++; };

                for (int i = 0; i < 40000 && !sequences.Contains(ESequenceType.Outro); i++)
                    EngineLoop.RunFrame();

                Assert.Equal(ESequenceType.Intro, sequences[0]);
                Assert.Equal(ESequenceType.KickOff, sequences[1]);
                Assert.Contains(ESequenceType.HalfTime, sequences);
                Assert.False(homeLeftAfterHalfTime);
                Assert.Contains(ESequenceType.Outro, sequences);
                Assert.Equal(EGameState.GameOver, GameSession.State);
                Assert.Equal(90, GameSession.GameTimeMinutes);

                GameStatistics home = GameSession.Stats.GetTeamStats(TeamManager.Instance.HomeTeam);
                GameStatistics away = GameSession.Stats.GetTeamStats(TeamManager.Instance.AwayTeam);
                Assert.Equal(goalEvents, home.Goals + away.Goals);
                Assert.True(home.Attempts + away.Attempts > 0);
                Assert.True(home.Attempts >= home.Goals && away.Attempts >= away.Goals);
                Assert.Equal(100, home.Possession + away.Possession);
                Assert.True(home.Possession > 0 && away.Possession > 0);
            }
            finally
            {
                SequenceOverseer.OnSequenceActivated -= onActivated;
            }
        }

        private static bool RunFramesUntil(Func<bool> condition)
        {
            for (int i = 0; i < 10000 && !condition(); i++)
                EngineLoop.RunFrame();
            return condition();
        }

        /// <summary>
        /// Quitting a match (GameSession.EndGame) unloads the game scene, cleans up and rebuilds the
        /// menu; the next match then starts as the first did, and no object of the old match fails
        /// while it is destroyed.
        /// </summary>
        [Fact]
        public void AfterEndGameTheNextMatchStartsCleanly()
        {
            TextWriter error = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            try
            {
                Host.Program.Start();
                Host.Commands.Run(new StringReader("match France Germany 1\n"), new StringWriter());
                Assert.True(RunFramesUntil(() => GameSession.Exists() && GameSession.State == EGameState.FirstPeriodStarted));

                GameSession.EndGame(false);
                // The menu (with its tutorial arena) is back once the loading overlay has gone.
                Assert.True(RunFramesUntil(() => TutorialGameManager.HasInstance && TeamManager.HasInstance && !Host.Commands.Find("LoadingScene").activeSelf));

                Host.Commands.Run(new StringReader("match Spain Italy 1\n"), new StringWriter());
                Assert.True(RunFramesUntil(() => GameSession.Exists() && GameSession.State == EGameState.FirstPeriodStarted));
                Assert.Equal("Spain", TeamManager.Instance.HomeTeam.Info.name);
            }
            finally
            {
                Console.SetError(error);
            }
            Assert.DoesNotContain(".OnDestroy()", log.ToString());
        }
    }
}
