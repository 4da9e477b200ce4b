using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The tutorial arena behind the main menu, from the Host start: the main menu's OnEnable starts it
    /// (Initialize, StartCorrectSequence); it is played with touches fed through EasyTouch.
    /// </summary>
    public class TutorialTests : EngineTest, System.IDisposable
    {
        /// <summary>Leaves the menu as a mode button does (UIMainMenu.PreShowNextMenu), so no step keeps its static event handlers.</summary>
        void System.IDisposable.Dispose()
        {
            if (TutorialGameManager.HasInstance && TeamManager.HasInstance)
                TutorialGameManager.Instance.CloseTutorial();
            Dispose();
        }

        private static TutorialGameManager Manager { get { return TutorialGameManager.Instance; } }
        private static Sequence Active { get { return Manager.SequenceOverseer.ActiveSequence; } }

        private static void StartMenu()
        {
            Host.Program.Start();
            // The splash shows the main menu, whose OnEnable starts the tutorial.
            Assert.True(RunUntil(() => Host.Commands.Find("MainMenu") != null && Host.Commands.Find("MainMenu").activeSelf && Active != null, 300));
        }

        private static void Touch(Vector2 from, Vector2 to)
        {
            Host.TouchCommands.Touch(Host.TouchCommands.Pixel(from), Host.TouchCommands.Pixel(to), Host.TouchCommands.TapSeconds);
        }

        /// <summary>Waits until the step shows its instruction.</summary>
        private static void AwaitInstruction(string text)
        {
            Assert.True(Until(() => Manager.m_instructionBigLabel.gameObject.activeInHierarchy && Manager.m_instructionBigLabel.text == text, 1500), "waiting for " + text);
        }

        /// <summary>Runs frames until the condition holds (no network here, so without waits).</summary>
        private static bool Until(System.Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                EngineLoop.RunFrame();
            return condition();
        }

        private static Player Holder { get { return Ball.Instance.PlayerInPossession; } }

        /// <summary>
        /// First start: the steps follow one another as the player does what each asks, and the
        /// completed tutorial is recorded, then free play takes over.
        /// </summary>
        [Fact]
        public void FirstStartTeachesStepByStepAndRecordsTheCompletion()
        {
            List<string> steps = new List<string>();
            System.Action<ESequenceType> onActivated = delegate { steps.Add(Active.GetType().Name); };
            SequenceOverseer.OnSequenceActivated += onActivated;
            try
            {
                StartMenu();
                Assert.Equal(new[] { "LearnTakeControl" }, steps);

                AwaitInstruction("TAP A PLAYER");
                Touch(Manager.PlayerTeam.FieldPlayers[0].Physics.Position, Manager.PlayerTeam.FieldPlayers[0].Physics.Position);

                AwaitInstruction("TAP A TEAMMATE TO PASS");
                Assert.True(Until(() => Holder != null, 600));
                Player mate = Manager.PlayerTeam.FieldPlayers.Find(p => p != Holder);
                Touch(mate.Physics.Position, mate.Physics.Position);

                AwaitInstruction("TAP THE MARKER AND HOLD");
                Vector2 marker = MathHelper.ConvertScreenPosToWorld(((LearnDribble)Active).m_targetPoint.transform.position);
                Touch(marker, marker);

                AwaitInstruction("SWIPE TO SHOOT");
                Assert.True(Until(() => Holder != null && !Holder.IsDribbling, 600));
                // A straight swipe along the pitch shoots along it (wide of the goal from here, and the
                // step starts again).
                Touch(Holder.Physics.Position, Holder.Physics.Position + new Vector2(0f, 30f));
                Assert.True(Until(() => Ball.Instance.Position.y > 100f, 120), "shot to " + Ball.Instance.Position);
                Assert.True(Until(() => Holder != null && !Holder.IsDribbling, 3000));
                Vector2 goal = GameGlobals.Pitch.RightGoal.GoalLineCenterPoint;
                Touch(Holder.Physics.Position, Holder.Physics.Position + (goal - Holder.Physics.Position).normalized * 30f);

                AwaitInstruction("TACKLE THE OPPONENT");
                Touch(Holder.Physics.Position, Holder.Physics.Position);

                Assert.True(Until(() => Active is FreePlay, 3000));
                Assert.Equal(new[] { "LearnTakeControl", "LearnPass", "LearnDribble", "LearnShoot", "LearnTackle", "TutorialCompleted", "FreePlay" }, steps);
                Assert.Equal(1, PlayerPrefs.GetInt(TutorialCompleted.TutorialCompleteKey, 0));
                Assert.True(Manager.m_tutorialButton.activeSelf);
            }
            finally
            {
                SequenceOverseer.OnSequenceActivated -= onActivated;
            }
        }
        /// <summary>Free play with the three team-mates the later starts run.</summary>
        private static void StartFreePlay()
        {
            PlayerPrefs.SetInt(TutorialCompleted.TutorialCompleteKey, 1);
            StartMenu();
            Assert.True(Until(() => Active is FreePlay && Manager.PlayerTeam.FieldPlayers.Count == 3
                && Manager.PlayerTeam.FieldPlayers.TrueForAll(p => p.GetComponent<TutorialTeammateAI>().enabled), 1500));
        }

        /// <summary>
        /// A later start: free play behind the menu; a shot ends in a ball out, the ball is put back
        /// by a player and play goes on.
        /// </summary>
        [Fact]
        public void LaterStartRunsFreePlayAndPlayGoesOnAfterABallOut()
        {
            StartFreePlay();
            Assert.True(Until(() => Holder != null && Holder.IsPCPlayer && !Holder.IsDribbling, 1500));

            int outs = 0;
            System.Action<BallOut.EBallOutType> onOut = delegate { outs++; };
            GameGlobals.BallOut.EventBallOut += onOut;
            Vector2 goal = GameGlobals.Pitch.RightGoal.GoalLineCenterPoint;
            Touch(Holder.Physics.Position, Holder.Physics.Position + (goal - Holder.Physics.Position).normalized * 30f);
            Assert.True(Until(() => outs > 0, 600));
            Assert.True(Until(() => GameGlobals.Pitch.Bounds.Contains(Ball.Instance.Position) && Holder != null, 2000));
            Assert.True(Active is FreePlay);
            Assert.Equal(1, outs);
        }

        /// <summary>StartTutorial (the tutorial button) walks the free-play team off and starts the tutorial anew.</summary>
        [Fact]
        public void StartTutorialStartsTheTutorialAgainFromFreePlay()
        {
            StartFreePlay();
            Assert.True(Manager.m_tutorialButton.activeSelf);
            Host.Commands.Run(new StringReader("call TutorialGameManager TutorialGameManager.StartTutorial\n"), new StringWriter());

            Assert.True(Until(() => Active is LearnTakeControl, 1500));
            AwaitInstruction("TAP A PLAYER");
            Assert.Single(Manager.PlayerTeam.FieldPlayers);
            Assert.False(Manager.m_tutorialButton.activeSelf);
            Assert.True(Manager.m_allInstructions.TrueForAll(c => c.gameObject.activeSelf && !c.checkMark.activeSelf));
        }
    }
}
