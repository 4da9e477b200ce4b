using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The tutorial arena of the menu scene, which UIMainMenu starts behind the menu and UILoadingMenu
    /// waits for (Ball, GameSession): the pitch with its rule checks and arena bounds, the ball, touch
    /// input, the player controller, collisions, the camera, and the TutorialGameManager sharing its
    /// SequenceOverseer with the GameSession, the tutorial steps and free play below it. The teams
    /// come from the scene's TeamManager, so these objects are built inactive and come online after it.
    /// </summary>
    public static class TutorialObjects
    {
        /// <summary>The arena around the pitch (65 x 100 world units, 16 screen units each), in screen units.</summary>
        private static readonly Vector3 s_arenaSize = new Vector3(1200f, 1800f, 1f);

        /// <summary>Builds the arena; returns its root objects, inactive, for the Loader to activate after the team manager.</summary>
        public static GameObject[] Build(Transform canvas)
        {
            GameObject visuals = SceneObjects.Create("TutorialArena", null);
            GameObject pitch = SceneObjects.Create("Pitch", visuals.transform, typeof(Pitch), typeof(UIPitch), typeof(BallOut), typeof(FoulCheck), typeof(OffsideCheck));
            TutorialArena arena = pitch.AddComponent<TutorialArena>();
            arena.m_pitch = pitch.GetComponent<UIPitch>();
            arena.m_completeBounds = SceneObjects.Create("CompleteBounds", pitch.transform, typeof(BoxCollider)).GetComponent<BoxCollider>();
            arena.m_completeBounds.size = s_arenaSize;
            // Only its bounds are read; on the Ignore Raycast layer a touch goes through it.
            arena.m_completeBounds.gameObject.layer = 2;

            GameObject ball = SceneObjects.Create("Ball", null);
            ball.AddComponent<Ball>().m_visuals = SceneObjects.Create("Visuals", ball.transform);

            // As in the match: a long tap starts after half a second.
            GameObject easyTouch = SceneObjects.Create("EasyTouch", null, typeof(EasyTouch));
            easyTouch.GetComponent<EasyTouch>().longTapTime = 0.5f;
            GameObject inputWrapper = SceneObjects.Create("InputWrapper", null, typeof(InputWrapper));
            GameObject inputUI = SceneObjects.Create("InputUI", null);
            GameObject trailHolder = SceneObjects.Create("Prefabs", inputUI.transform);
            trailHolder.SetActive(false);
            inputUI.AddComponent<InputUI>().m_swipeTrailPrefab = SceneObjects.Create("SwipeTrail", trailHolder.transform, typeof(TrailRenderer));
            GameObject controller = SceneObjects.Create("PlayerController", null, typeof(InputTimer));
            GameObject dribbleIndicator = SceneObjects.Create("DribbleIndicator", controller.transform, typeof(DribbleIndicator));
            controller.AddComponent<PlayerController>().m_dribbleIndicator = dribbleIndicator.GetComponent<DribbleIndicator>();
            GameObject collisionChecker = SceneObjects.Create("CollisionChecker", null, typeof(CollisionChecker));

            // As in the match: turned a quarter so the pitch lies across the landscape screen.
            GameObject camera = SceneObjects.Create("Main Camera", null, typeof(Camera), typeof(tk2dCamera), typeof(CameraFollowTarget));
            camera.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);

            GameObject manager = BuildManager(canvas, visuals, camera.GetComponent<CameraFollowTarget>()).gameObject;

            GameObject[] roots = { visuals, ball, easyTouch, inputWrapper, inputUI, controller, collisionChecker, camera, manager };
            foreach (GameObject root in roots)
                root.SetActive(false);
            return roots;
        }

        /// <summary>
        /// The manager and the session on one object with one SequenceOverseer; the steps run in the
        /// order of their m_nextSequence, the tutorial ones under the tutorial's sequence type.
        /// </summary>
        private static TutorialGameManager BuildManager(Transform canvas, GameObject visuals, CameraFollowTarget camera)
        {
            GameObject ui = SceneObjects.Create("Tutorial", canvas, typeof(RectTransform));
            GameObject checklist = SceneObjects.Create("Instructions", ui.transform, typeof(RectTransform));
            GameObject bigWidget = SceneObjects.Create("BigInstruction", ui.transform, typeof(RectTransform), typeof(CanvasGroup));
            Text bigLabel = SceneObjects.CreateText("Label", bigWidget.transform);

            GameObject go = SceneObjects.Create("TutorialGameManager", null, typeof(SequenceOverseer));
            TutorialGameManager manager = go.AddComponent<TutorialGameManager>();
            manager.m_visualsParent = visuals;
            manager.m_cameraFollowTarget = camera;
            manager.m_instructionBigWidget = bigWidget.GetComponent<CanvasGroup>();
            manager.m_instructionBigLabel = bigLabel;
            manager.m_buttonsGroup = SceneObjects.Create("Buttons", canvas, typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            manager.m_tutorialButton = SceneObjects.Create("TutorialButton", canvas, typeof(RectTransform));
            SceneObjects.CreateText("Label", manager.m_tutorialButton.transform, "Tutorial");
            manager.playerIndicatorsUI = SceneObjects.Create("PlayerIndicators", canvas, typeof(RectTransform));
            manager.m_allInstructions = new List<UICheckbox>();

            LearnTakeControl takeControl = Step<LearnTakeControl>(go.transform, checklist.transform, manager, bigLabel);
            LearnPass pass = Step<LearnPass>(go.transform, checklist.transform, manager, bigLabel);
            pass.m_startOffset = new Vector2(-10f, -10f);
            LearnDribble dribble = Step<LearnDribble>(go.transform, checklist.transform, manager, bigLabel);
            dribble.m_targetPoint = SceneObjects.Create("DribbleTarget", visuals.transform);
            dribble.m_targetPoint.transform.localPosition = new Vector3(160f, 320f);
            LearnShoot shoot = Step<LearnShoot>(go.transform, checklist.transform, manager, bigLabel);
            shoot.m_ballOffset = new Vector2(0f, 25f);
            LearnTackle tackle = Step<LearnTackle>(go.transform, checklist.transform, manager, bigLabel);
            tackle.m_goalTarget = SceneObjects.Create("TackleGoalTarget", visuals.transform).transform;
            tackle.m_goalTarget.localPosition = new Vector3(0f, 800f);
            TutorialCompleted completed = Step<TutorialCompleted>(go.transform, null, manager, bigLabel);
            FreePlay freePlay = Step<FreePlay>(go.transform, null, manager, bigLabel);
            freePlay.m_sequenceType = ESequenceType.TutorialFreePlay;
            manager.m_freePlaySequence = freePlay;

            takeControl.m_nextSequence = pass;
            pass.m_nextSequence = dribble;
            dribble.m_nextSequence = shoot;
            shoot.m_nextSequence = tackle;
            tackle.m_nextSequence = completed;
            completed.m_nextSequence = freePlay;

            go.AddComponent<GameSession>();
            return manager;
        }

        /// <summary>A step with its header and big instruction keys, and its checklist entry when it has one.</summary>
        private static T Step<T>(Transform parent, Transform checklist, TutorialGameManager manager, Text bigLabel) where T : TutorialSequenceBase
        {
            string name = typeof(T).Name;
            T step = SceneObjects.Create(name, parent).AddComponent<T>();
            step.m_sequenceType = ESequenceType.TutorialTakeControl;
            step.m_headerKey = "Tutorial." + name + ".Header";
            step.m_bigInstructionKey = "Tutorial." + name + ".Instruction";
            step.m_bigInstructionLabel = bigLabel;
            step.m_visualInstruction = SceneObjects.Create("Marker", step.transform).transform;
            // Hidden as in the scene: only the step's own StartStep shows it (LearnTackle's Setup hides none).
            step.m_visualInstruction.gameObject.SetActive(false);
            if (checklist != null)
            {
                GameObject entry = SceneObjects.Create(name, checklist, typeof(RectTransform), typeof(CanvasGroup));
                SceneObjects.CreateText("Label", entry.transform, LanguageManager.Instance.GetTextValue(step.m_headerKey));
                UICheckbox checkbox = entry.AddComponent<UICheckbox>();
                checkbox.checkMark = SceneObjects.Create("CheckMark", entry.transform);
                SceneObjects.CreateText("Label", checkbox.checkMark.transform, "done");
                checkbox.checkMark.SetActive(false);
                step.m_sequenceInstruction = checkbox;
                manager.m_allInstructions.Add(checkbox);
            }
            return step;
        }
    }
}
