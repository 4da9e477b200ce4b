/*
 * Builds every root object of the match scene in code, in an order that later components depend
 * on. Build makes the canvas with the shared popup and the penalty tap helper, then BuildMatch
 * creates the pitch, ball, input, camera, the session with its sequences and the sounds, then the
 * replay manager, and last the in-match menus, which receive the popup. Nearly every object is a
 * scene root created with a null parent, and the swipe trail prefab is kept under an inactive
 * holder.
 */
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The match scene: the pitch with its rule checks, the ball, the session with one component per
    /// sequence, input and collisions, the camera and the sounds. The teams come with the
    /// TeamManager of the menu scene.
    /// </summary>
    public static class GameScene
    {
        public const string Name = "Game";

        public static void Build()
        {
            GameObject canvas = SceneObjects.Create("Canvas", null, typeof(RectTransform), typeof(Canvas));
            // The popup is built by MenuScene.BuildPopup onto this canvas and later handed to
            // IngameMenus.Build, which takes its CanvasGroup.
            UIPopup popup = MenuScene.BuildPopup(canvas.transform);

            GameObject tapHelper = SceneObjects.Create("PenaltyTapHelper", canvas.transform, typeof(RectTransform));
            UIPenaltyTapHelper helper = tapHelper.AddComponent<UIPenaltyTapHelper>();
            helper.leftSideContent = SceneObjects.Create("Left", tapHelper.transform);
            helper.rightSideContent = SceneObjects.Create("Right", tapHelper.transform);
            // Both sides of the tap helper start inactive, so neither shows until one is turned
            // on.
            helper.leftSideContent.SetActive(false);
            helper.rightSideContent.SetActive(false);

            BuildMatch();
            SceneObjects.Create("ReplayManager", null, typeof(ReplayManager));
            // Last, so the IngameMenuMaster's Awake runs with the pitch, ball and session already
            // in the scene.
            IngameMenus.Build(popup);
        }

        /// <summary>
        /// The pitch comes first: Pitch, BallOut, FoulCheck and OffsideCheck fill GameGlobals in
        /// their Awake, which the session's statistics read in theirs.
        /// </summary>
        private static void BuildMatch()
        {
            SceneObjects.Create("Pitch", null, typeof(Pitch), typeof(UIPitch), typeof(BallOut), typeof(FoulCheck), typeof(OffsideCheck));

            GameObject ball = SceneObjects.Create("Ball", null);
            // Ball's Awake runs during AddComponent, before its Visuals child is assigned to
            // m_visuals.
            ball.AddComponent<Ball>().m_visuals = SceneObjects.Create("Visuals", ball.transform);

            // A long tap starts after half a second; the game takes holds past GameSettings.longTapTime.
            SceneObjects.Create("EasyTouch", null, typeof(EasyTouch)).GetComponent<EasyTouch>().longTapTime = 0.5f;
            SceneObjects.Create("InputWrapper", null, typeof(InputWrapper));
            // The swipe trail prefab sits under an inactive holder, so only its copies run.
            GameObject inputUI = SceneObjects.Create("InputUI", null);
            GameObject trailHolder = SceneObjects.Create("Prefabs", inputUI.transform);
            trailHolder.SetActive(false);
            // The trail prefab carries a TrailRenderer and is reached only through InputUI's
            // reference.
            inputUI.AddComponent<InputUI>().m_swipeTrailPrefab = SceneObjects.Create("SwipeTrail", trailHolder.transform, typeof(TrailRenderer));
            GameObject controller = SceneObjects.Create("PlayerController", null, typeof(InputTimer));
            // The dribble indicator is a child built before PlayerController, so the controller's
            // field can be set as soon as it is added; PlayerController shares its object with
            // InputTimer.
            GameObject dribbleIndicator = SceneObjects.Create("DribbleIndicator", controller.transform, typeof(DribbleIndicator));
            controller.AddComponent<PlayerController>().m_dribbleIndicator = dribbleIndicator.GetComponent<DribbleIndicator>();
            SceneObjects.Create("CollisionChecker", null, typeof(CollisionChecker));

            // Turned a quarter so the pitch, long along world y, lies across the landscape screen
            // (CameraFollowTarget swaps the screen extents for its bounds).
            GameObject camera = SceneObjects.Create("Main Camera", null, typeof(Camera), typeof(tk2dCamera), typeof(CameraFollowTarget));
            camera.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);

            BuildSession();
            BuildSounds();
        }

        private static void BuildSession()
        {
            // SequenceOverseer sits on the session object, and every sequence is a child of it.
            GameObject go = SceneObjects.Create("GameSession", null, typeof(SequenceOverseer));

            // GameSequence is a plain child named Game and, unlike the others, gets no
            // ESequenceType.
            SceneObjects.Create("Game", go.transform, typeof(GameSequence));
            // KickOff is made first so that Intro, HalfTime and GoalCelebration can all name this
            // one KickOff as their next sequence.
            Sequence kickOff = AddSequence<KickOffSequence>(go.transform, ESequenceType.KickOff);
            AddSequence<IntroSequence>(go.transform, ESequenceType.Intro).m_nextSequence = kickOff;
            AddSequence<HalfTimeSequence>(go.transform, ESequenceType.HalfTime).m_nextSequence = kickOff;
            AddSequence<OutroSequence>(go.transform, ESequenceType.Outro);
            AddSequence<GoalCelebrationSequence>(go.transform, ESequenceType.GoalCelebration).m_nextSequence = kickOff;
            // The half-end, game-end and drawn game-end celebrations reuse the same class, told
            // apart only by their type, and get no next sequence.
            AddSequence<GoalCelebrationSequence>(go.transform, ESequenceType.HalfEndGoalCelebration);
            AddSequence<GoalCelebrationSequence>(go.transform, ESequenceType.GameEndGoalCelebration);
            AddSequence<GoalCelebrationSequence>(go.transform, ESequenceType.DrawGameEndGoalCelebration);
            AddSequence<ThrowInSequence>(go.transform, ESequenceType.ThrowIn);
            AddSequence<GoalKickSequence>(go.transform, ESequenceType.GoalKick);
            AddSequence<CornerKickSequence>(go.transform, ESequenceType.CornerKick);
            AddSequence<FreeKickSequence>(go.transform, ESequenceType.FreeKick);
            AddSequence<PenaltyShotSequence>(go.transform, ESequenceType.PenaltyShot);
            AddSequence<PenaltyShootoutSequence>(go.transform, ESequenceType.PenaltyShootout);
            AddSequence<OffsideSequence>(go.transform, ESequenceType.Offside);
            AddSequence<CardSequence>(go.transform, ESequenceType.Card);
            AddSequence<SubstitutionSequence>(go.transform, ESequenceType.Substitution);
            AddSequence<GKPossessionSequence>(go.transform, ESequenceType.GKPossessionSequence);

            // GameSession is added last, so its Awake runs with every sequence child already
            // present.
            go.AddComponent<GameSession>();
        }

        private static T AddSequence<T>(Transform parent, ESequenceType type) where T : Sequence
        {
            // Each sequence object is named after its type, e.g. ESequenceType.ThrowIn gives
            // ThrowIn; the type is set after AddComponent, so it is not yet set during the
            // sequence's Awake.
            T sequence = SceneObjects.Create(type.ToString(), parent).AddComponent<T>();
            sequence.m_sequenceType = type;
            return sequence;
        }

        /// <summary>The referee, ball and crowd sounds; their clips are blank placeholders.</summary>
        private static void BuildSounds()
        {
            // SoundManager is its own root; the referee, ball and crowd sounds are further roots,
            // each sound a child of its owner.
            SceneObjects.Create("SoundManager", null, typeof(SoundManager));

            GameObject referee = SceneObjects.Create("RefereeSounds", null);
            RefereeSounds refereeSounds = referee.AddComponent<RefereeSounds>();
            refereeSounds.m_whistleShort = Sound("WhistleShort", referee.transform);
            refereeSounds.m_whistleEndGame = Sound("WhistleEndGame", referee.transform);

            GameObject ball = SceneObjects.Create("BallSound", null);
            BallSound ballSound = ball.AddComponent<BallSound>();
            ballSound.m_kickballSound1 = Sound("Kick1", ball.transform);
            ballSound.m_kickballSound2 = Sound("Kick2", ball.transform);
            ballSound.m_kickballSound3 = Sound("Kick3", ball.transform);
            ballSound.m_ballBounceSound = Sound("Bounce", ball.transform);
            ballSound.m_ballHitPostSound = Sound("HitPost", ball.transform);
            ballSound.m_ballGoalSound = Sound("Goal", ball.transform);

            GameObject crowd = SceneObjects.Create("CrowdSounds", null);
            CrowdSounds crowdSounds = crowd.AddComponent<CrowdSounds>();
            // Ambience gets two sounds, goal cheering and goal miss one each.
            crowdSounds.m_ambienceSoundGroup = Group("Ambience", crowd.transform, 2);
            crowdSounds.m_goalCheeringSoundGroup = Group("GoalCheering", crowd.transform, 1);
            crowdSounds.m_goalMissSoundGroup = Group("GoalMiss", crowd.transform, 1);
            crowdSounds.chantSoundObject = Sound("Chant", crowd.transform);
            // The chant has one sound object, and its clip list starts empty.
            crowdSounds.chantClips = new System.Collections.Generic.List<AudioClip>();
        }

        private static PlayableSoundObject Sound(string name, Transform parent)
        {
            // Each sound is a named child with an AudioSource and a PlayableSoundObject holding a
            // new AudioClip.
            PlayableSoundObject sound = SceneObjects.Create(name, parent, typeof(AudioSource)).AddComponent<PlayableSoundObject>();
            sound.m_audioClip = new AudioClip();
            return sound;
        }

        /// <summary>The crowd's ambience picks one of two sounds by stadium tier.</summary>
        private static SoundGroup Group(string name, Transform parent, int count)
        {
            SoundGroup group = SceneObjects.Create(name, parent).AddComponent<SoundGroup>();
            group.sounds = new System.Collections.Generic.List<PlayableSoundObject>();
            // Sounds are numbered from 1: Group("Ambience", parent, 2) makes Ambience1 and
            // Ambience2 under an object Ambience; a count of 0 leaves the list empty.
            for (int i = 1; i <= count; i++)
                group.sounds.Add(Sound(name + i, group.transform));
            return group;
        }
    }
}
