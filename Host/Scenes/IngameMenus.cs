/*
 * Builds the in-match menu canvas as one scene root and returns its IngameMenuMaster with every
 * menu field filled. Each menu is a child made by Menu, an active object with a RectTransform, a
 * CanvasGroup and the menu component, and a helper per menu then adds its labels, buttons, scroll
 * views and template rows. Unlike the menu scene's panels these are not deactivated here, so each
 * component wakes as it is added. The popup comes from the caller, and the master keeps only its
 * CanvasGroup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The in-match menus of the game scene under the IngameMenuMaster: intro, top menu, score
    /// board, goal popup, pause menu, substitution, outro and the multiplayer waiting screen. Built
    /// after the pitch, so the master finds BallOut in its Awake. The buttons are the menus' public
    /// methods, reached with "call" (pause and resume: IngameMenus/TopMenu UITopMenu.RequestPause).
    /// </summary>
    public static class IngameMenus
    {
        public static IngameMenuMaster Build(UIPopup popup)
        {
            GameObject go = SceneObjects.Create("IngameMenus", null, typeof(RectTransform), typeof(Canvas));
            IngameMenuMaster master = go.AddComponent<IngameMenuMaster>();
            // The popup must carry a CanvasGroup; otherwise the master gets null here.
            master.popup = popup.GetComponent<CanvasGroup>();
            // The multiplayer waiting screen has no fields to fill, so it is the base menu type
            // alone.
            master.mpWaitingMenu = Menu<UIIngameMenuBase>("MPWaiting", go.transform);
            master.introMenu = Intro(go.transform);
            master.topMenu = TopMenu(go.transform);
            master.scoreBoard = ScoreBoard(go.transform);
            master.goalScore = GoalScore(go.transform);
            master.pauseMenu = Menu<UIPauseMenu>("PauseMenu", go.transform);
            // The pause header and the quit label are set as literal text here, unlike the score
            // board's periods, which get key strings.
            MenuPanels.UIText("Header", master.pauseMenu.transform).text = "PAUSED";
            master.pauseMenu.buttonQuit = SceneObjects.Create("ButtonQuit", master.pauseMenu.transform, typeof(RectTransform));
            MenuPanels.UIText("Label", master.pauseMenu.buttonQuit.transform).text = "QUIT";
            master.substitution = Substitution(go.transform);
            master.outroMenu = Outro(go.transform);
            return master;
        }

        private static UIIntroMenu Intro(Transform parent)
        {
            UIIntroMenu menu = Menu<UIIntroMenu>("Intro", parent);
            menu.labelHeader = MenuPanels.UIText("Header", menu.transform);
            menu.labelHomeTeamName = MenuPanels.UIText("HomeTeam", menu.transform);
            menu.labelAwayTeamName = MenuPanels.UIText("AwayTeam", menu.transform);
            menu.labelAttendance = MenuPanels.UIText("Attendance", menu.transform);
            // The line-up parents and the two template rows are all direct children of the intro:
            // the templates sit beside the parents, not inside them.
            menu.homeTeamPlayerParent = Rect("HomePlayers", menu.transform);
            menu.awayTeamPlayerParent = Rect("AwayPlayers", menu.transform);
            menu.playerRowHomeTeam = PlayerRow("HomeRow", menu.transform);
            menu.playerRowAwayTeam = PlayerRow("AwayRow", menu.transform);
            return menu;
        }

        private static UITopMenu TopMenu(Transform parent)
        {
            UITopMenu menu = Menu<UITopMenu>("TopMenu", parent);
            menu.buttonPause = SceneObjects.Create("ButtonPause", menu.transform, typeof(RectTransform));
            menu.buttonSubs = SceneObjects.Create("ButtonSubs", menu.transform, typeof(RectTransform));
            // Of the two buttons, only the substitution one gets an Image, kept in
            // imageSubsButton.
            menu.imageSubsButton = menu.buttonSubs.AddComponent<Image>();
            menu.labelGameTime = MenuPanels.UIText("GameTime", menu.transform);
            menu.labelPlayerInControl = MenuPanels.UIText("PlayerInControl", menu.transform);
            menu.labelHomeTeamName = MenuPanels.UIText("HomeTeam", menu.transform);
            menu.labelHomeTeamScore = MenuPanels.UIText("HomeScore", menu.transform);
            menu.labelAwayTeamName = MenuPanels.UIText("AwayTeam", menu.transform);
            menu.labelAwayTeamScore = MenuPanels.UIText("AwayScore", menu.transform);
            return menu;
        }

        private static UIScoreBoard ScoreBoard(Transform parent)
        {
            UIScoreBoard menu = Menu<UIScoreBoard>("ScoreBoard", parent);
            menu.periodKeyMapping = new List<UIScoreBoard.PeriodKeyMapping>();
            // One mapping per EGamePeriod value, in enum order; the data is a key built from the
            // value's name, so a period named X maps to Ingame.Period.X.
            foreach (EGamePeriod period in System.Enum.GetValues(typeof(EGamePeriod)))
            {
                UIScoreBoard.PeriodKeyMapping mapping = new UIScoreBoard.PeriodKeyMapping();
                mapping.key = period;
                mapping.data = "Ingame.Period." + period;
                menu.periodKeyMapping.Add(mapping);
            }
            menu.labelHeader = MenuPanels.UIText("Header", menu.transform);
            menu.labelHomeTeamName = MenuPanels.UIText("HomeTeam", menu.transform);
            menu.labelAwayTeamName = MenuPanels.UIText("AwayTeam", menu.transform);
            menu.labelScore = MenuPanels.UIText("Score", menu.transform);
            // Each call returns the scroll view and writes its content into parentHome or
            // parentAway through the out parameter.
            menu.scrollRectHome = Scorers("HomeScorers", menu.transform, out menu.parentHome);
            menu.scrollRectAway = Scorers("AwayScorers", menu.transform, out menu.parentAway);
            menu.playerRowHome = PlayerRow("HomeRow", menu.transform);
            menu.playerRowAway = PlayerRow("AwayRow", menu.transform);
            return menu;
        }

        /// <summary>A scroll view whose first child is the viewport holding the content.</summary>
        private static ScrollRect Scorers(string name, Transform parent, out RectTransform content)
        {
            ScrollRect scroll = SceneObjects.Create(name, parent, typeof(RectTransform)).AddComponent<ScrollRect>();
            RectTransform viewport = Rect("Viewport", scroll.transform);
            // The content is a grandchild under Viewport, yet it is what the ScrollRect moves.
            content = Rect("Content", viewport);
            scroll.content = content;
            return scroll;
        }

        private static UIGoalScore GoalScore(Transform parent)
        {
            UIGoalScore menu = Menu<UIGoalScore>("GoalScore", parent);
            menu.labelHeader = MenuPanels.UIText("Header", menu.transform);
            // The header gets fixed text; the name and info labels start empty.
            menu.labelHeader.text = "GOAL!";
            menu.labelPlayerName = MenuPanels.UIText("PlayerName", menu.transform);
            menu.labelInfo = MenuPanels.UIText("Info", menu.transform);
            return menu;
        }

        private static UISubstitution Substitution(Transform parent)
        {
            UISubstitution menu = Menu<UISubstitution>("Substitution", parent);
            // Everything but the template row goes under Content, whose CanvasGroup the menu keeps
            // apart from the one on the menu itself.
            GameObject content = SceneObjects.Create("Content", menu.transform, typeof(RectTransform), typeof(CanvasGroup));
            menu.contentCanvasGroup = content.GetComponent<CanvasGroup>();
            menu.scrollRect = SceneObjects.Create("FieldPlayers", content.transform, typeof(RectTransform)).AddComponent<ScrollRect>();
            // Field players scroll, with Rows as the ScrollRect's content; benched players get a
            // plain parent with no scroll view.
            menu.fieldPlayersParent = Rect("Rows", menu.scrollRect.transform);
            menu.scrollRect.content = menu.fieldPlayersParent;
            menu.benchedPlayersParent = Rect("BenchedPlayers", content.transform);
            menu.fieldPlayerInfo = MenuPanels.PlayerInfo("FieldPlayerInfo", content.transform);
            menu.benchedPlayerInfo = MenuPanels.PlayerInfo("BenchedPlayerInfo", content.transform);
            menu.arrowUp = SceneObjects.Create("ArrowUp", content.transform, typeof(RectTransform));
            menu.arrowDown = SceneObjects.Create("ArrowDown", content.transform, typeof(RectTransform));
            menu.swapButton = SceneObjects.Create("ButtonSwap", content.transform, typeof(RectTransform));
            menu.swapIconNormal = SceneObjects.Create("IconNormal", menu.swapButton.transform, typeof(RectTransform));
            menu.swapIconActive = SceneObjects.Create("IconActive", menu.swapButton.transform, typeof(RectTransform));
            // The active swap icon starts hidden, leaving the normal one showing.
            menu.swapIconActive.SetActive(false);
            menu.backButton = SceneObjects.Create("ButtonBack", content.transform, typeof(RectTransform));
            // The row template is the menu scene's player row, created directly under the menu and
            // outside Content.
            menu.playerRow = MenuPanels.PlayerRow("Row", menu.transform);
            return menu;
        }

        private static UIOutroMenu Outro(Transform parent)
        {
            UIOutroMenu menu = Menu<UIOutroMenu>("Outro", parent);
            menu.labelHomeTeamName = MenuPanels.UIText("HomeTeam", menu.transform);
            menu.labelAwayTeamName = MenuPanels.UIText("AwayTeam", menu.transform);
            // Statistics is the parent for info rows; the template row sits beside it, with a
            // header and a home and an away label.
            menu.parent = Rect("Statistics", menu.transform);
            GameObject row = SceneObjects.Create("Row", menu.transform, typeof(RectTransform));
            menu.firstInfoRow = row.AddComponent<UIOutroInfoRow>();
            menu.firstInfoRow.labelHeader = MenuPanels.UIText("Header", row.transform);
            menu.firstInfoRow.labelHomeTeamInfo = MenuPanels.UIText("Home", row.transform);
            menu.firstInfoRow.labelAwayTeamInfo = MenuPanels.UIText("Away", row.transform);
            return menu;
        }

        /// <summary>A row of the intro line-ups and the score board's scorers: name, number and player view.</summary>
        private static UIIngamePlayerRow PlayerRow(string name, Transform parent)
        {
            GameObject go = SceneObjects.Create(name, parent, typeof(RectTransform));
            UIIngamePlayerRow row = go.AddComponent<UIIngamePlayerRow>();
            row.labelPlayerName = MenuPanels.UIText("Name", go.transform);
            row.labelPlayerNumber = MenuPanels.UIText("Number", go.transform);
            row.playerView = MenuPanels.PlayerView(go.transform);
            return row;
        }

        private static T Menu<T>(string name, Transform parent) where T : UIIngameMenuBase
        {
            // Menus stay active and get a CanvasGroup, so each menu's Awake runs during
            // AddComponent, before the caller sets its fields.
            return SceneObjects.Create(name, parent, typeof(RectTransform), typeof(CanvasGroup)).AddComponent<T>();
        }

        private static RectTransform Rect(string name, Transform parent)
        {
            // A named child with a RectTransform, returned as that RectTransform.
            return SceneObjects.Create(name, parent, typeof(RectTransform)).GetComponent<RectTransform>();
        }
    }
}
