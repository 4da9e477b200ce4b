using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The menu scene, the first one loaded: the objects of it whose classes are in the build.
    /// Awake and OnEnable run after Build returns, once every field is wired.
    /// </summary>
    public static class MenuScene
    {
        public const string Name = "Menu";

        public static void Build()
        {
            // Persistent handlers; later copies (from reloading this scene) remove themselves.
            GameObject handlers = SceneObjects.Create("HandlerGroupPersistent", null, typeof(HandlerGroupPersistent), typeof(FormationColors));
            MenuPanels.BuildSounds(handlers);

            GameObject overlay = SceneObjects.Create("LoadingScene", null, typeof(RectTransform), typeof(Canvas));
            LoadingScene loading = overlay.AddComponent<LoadingScene>();
            loading.labelHeader = SceneObjects.CreateText("Header", overlay.transform);
            MenuPanels.BuildHint(overlay.transform);

            GameObject canvas = SceneObjects.Create("Canvas", null, typeof(RectTransform), typeof(Canvas));
            SceneObjects.Create("DevArea", canvas.transform, typeof(UIDevArea));
            BuildPopup(canvas.transform);

            // The databases start at once; the team manager reads them in its Awake, so it stays
            // inactive until Loader activates it last.
            DataLoader dataLoader = DatabaseObjects.Build();
            GameObject teamManager = TeamObjects.Build(null).gameObject;
            teamManager.SetActive(false);
            // The tutorial arena reads the team manager as it wakes, so it comes online after it.
            List<GameObject> lastActivate = new List<GameObject> { teamManager };
            lastActivate.AddRange(TutorialObjects.Build(canvas.transform));

            // The menu panels go under MenuRoot; Loader brings them online one per frame.
            GameObject menuRoot = SceneObjects.Create("MenuRoot", canvas.transform, typeof(RectTransform));
            MenuPanels.Build(menuRoot.transform, dataLoader);
            CareerObjects.Build(menuRoot.transform.GetChild(0), dataLoader);
            MultiplayerObjects.Build(menuRoot.transform);
            menuRoot.SetActive(false);
            Loader loader = SceneObjects.Create("Loader", null).AddComponent<Loader>();
            loader.m_root = menuRoot.transform;
            // The splash shows the main menu once the data is loaded: after the arena has started.
            dataLoader.gameObject.SetActive(false);
            lastActivate.Add(dataLoader.gameObject);
            loader.m_lastActivate = lastActivate.ToArray();
        }

        public static UIPopup BuildPopup(Transform parent)
        {
            GameObject go = SceneObjects.Create("Popup", parent, typeof(RectTransform), typeof(CanvasGroup));
            UIPopup popup = go.AddComponent<UIPopup>();
            popup.labelHeader = SceneObjects.CreateText("Header", go.transform);
            popup.labelBody = SceneObjects.CreateText("Body", go.transform);
            popup.buttonYes = SceneObjects.Create("ButtonYes", go.transform);
            SceneObjects.CreateText("Label", popup.buttonYes.transform, "Yes");
            popup.buttonNo = SceneObjects.Create("ButtonNo", go.transform);
            SceneObjects.CreateText("Label", popup.buttonNo.transform, "No");
            return popup;
        }
    }
}
