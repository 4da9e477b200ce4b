/*
 * Builds the LAN multiplayer menu inside an existing menu hierarchy and links it to its
 * neighbouring menus. Build looks up the MenuMaster, the main menu and the squad menu anywhere
 * beneath menuRoot, inactive objects included. It then creates the panel's objects through
 * MenuPanels and SceneObjects and stores each one in a field of the UIMultiplayerMenu component.
 * Each small helper creates one object with its component and label texts, and hands the component
 * back for Build to assign. The menu is registered with the master only after all its fields are
 * set, and the two match objects are created last.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The LAN multiplayer part of the menu scene: the multiplayer menu (team pick, game time,
    /// opponent list, searching info, the join-request dialog) between the main menu and the squad
    /// screen, the address popup of a manual challenge, and the local match finder and client.
    /// </summary>
    public static class MultiplayerObjects
    {
        /// <summary>
        /// menuRoot must hold a MenuMaster; otherwise Under returns null and the first use of
        /// master.transform throws a NullReferenceException.
        /// </summary>
        public static void Build(Transform menuRoot)
        {
            MenuMaster master = Under<MenuMaster>(menuRoot);
            UIMultiplayerMenu menu = MenuPanels.Panel<UIMultiplayerMenu>("Multiplayer", master.transform, false);
            menu.header = MenuPanels.UIText("Header", menu.transform);
            menu.noConnectionInfo = SceneObjects.Create("NoConnection", menu.transform, typeof(RectTransform));
            // The team selector and team info below are parented to this group's object, so its
            // alpha, interactable and blocksRaycasts settings apply to both together.
            menu.noConnectionTeamSelect = SceneObjects.Create("TeamPick", menu.transform, typeof(RectTransform)).AddComponent<CanvasGroup>();
            menu.teamSelect = MenuPanels.TeamSelect("TeamSelect", menu.noConnectionTeamSelect.transform);
            menu.teamInfo = TeamInfo(menu.noConnectionTeamSelect.transform);
            menu.gameTimeLabel = MenuPanels.UIText("GameTime", menu.transform);
            // Five choices, 2 to 10 in steps of 2, kept in this order.
            menu.availableGameTimes = new List<int> { 2, 4, 6, 8, 10 };

            menu.listedGames = SceneObjects.Create("ListedGames", menu.transform, typeof(RectTransform));
            menu.searchingInfo = SceneObjects.Create("Searching", menu.listedGames.transform, typeof(RectTransform));
            SceneObjects.CreateText("Label", menu.searchingInfo.transform, "Searching for opponents...");
            menu.opponentSelect = SceneObjects.Create("Opponents", menu.listedGames.transform, typeof(RectTransform)).AddComponent<UIMultiplayerOpponents>();
            // Only one row is built; OpponentRow gives it the CanvasGroup and the Name and Team
            // texts it reads.
            menu.opponentSelect.firstRow = OpponentRow("Row", menu.opponentSelect.transform);

            menu.joinRequestPopup = SceneObjects.Create("JoinRequest", menu.transform, typeof(RectTransform)).AddComponent<UIMultiplayerJoinRequest>();
            MenuPanels.UIText("Header", menu.joinRequestPopup.transform).text = "Match request";
            menu.joinRequestPopup.opponentInfo = OpponentRow("Opponent", menu.joinRequestPopup.transform);

            // The popup is parented to the master's grandparent rather than to the panel, so
            // deactivating the multiplayer panel does not hide it.
            menu.urlInput = BuildURLInput(master.transform.parent.parent);

            master.multiplayerMenu = menu;
            UIMainMenu mainMenu = Under<UIMainMenu>(menuRoot);
            if (mainMenu != null)
            {
                mainMenu.menuMultiplayer = menu;
                menu.prevMenu = mainMenu;
            }
            // This is null when no UISquadMenu lies beneath menuRoot.
            menu.nextMenu = Under<UISquadMenu>(menuRoot);

            // These two get a null parent, unlike every other object here, and Build keeps no
            // reference to them.
            SceneObjects.Create("MatchFinder", null, typeof(UNetLocalMatchFinder));
            SceneObjects.Create("MatchClient", null, typeof(UNetLocalMatchClient));
        }

        private static T Under<T>(Transform root) where T : Component
        {
            // Passing true includes inactive objects; the search also covers root itself, and the
            // first match in Unity's order is taken.
            T[] found = root.GetComponentsInChildren<T>(true);
            return found.Length > 0 ? found[0] : null;
        }

        private static UITeamInfo TeamInfo(Transform parent)
        {
            UITeamInfo info = SceneObjects.Create("TeamInfo", parent, typeof(RectTransform)).AddComponent<UITeamInfo>();
            info.textTeamName = MenuPanels.UIText("Name", info.transform);
            info.textFormation = MenuPanels.UIText("Formation", info.transform);
            info.textStarPlayer = MenuPanels.UIText("StarPlayer", info.transform);
            return info;
        }

        private static UIMultiplayerOpponentRow OpponentRow(string name, Transform parent)
        {
            GameObject go = SceneObjects.Create(name, parent, typeof(RectTransform), typeof(CanvasGroup));
            UIMultiplayerOpponentRow row = go.AddComponent<UIMultiplayerOpponentRow>();
            // The CanvasGroup was created along with the object, so the row keeps a reference to
            // the group on its own object.
            row.canvasGroup = go.GetComponent<CanvasGroup>();
            row.textName = MenuPanels.UIText("Name", go.transform);
            row.textTeam = MenuPanels.UIText("Team", go.transform);
            return row;
        }

        /// <summary>The address popup: a popup whose URL text is what the player types.</summary>
        private static UIURLInput BuildURLInput(Transform canvas)
        {
            GameObject go = SceneObjects.Create("URLInput", canvas, typeof(RectTransform), typeof(CanvasGroup));
            UIURLInput popup = go.AddComponent<UIURLInput>();
            // The header, body and URL labels start without text; only the two button labels get
            // theirs here.
            popup.labelHeader = SceneObjects.CreateText("Header", go.transform);
            popup.labelBody = SceneObjects.CreateText("Body", go.transform);
            popup.labelURL = SceneObjects.CreateText("URL", go.transform);
            popup.buttonYes = SceneObjects.Create("ButtonYes", go.transform);
            SceneObjects.CreateText("Label", popup.buttonYes.transform, "Yes");
            popup.buttonNo = SceneObjects.Create("ButtonNo", go.transform);
            SceneObjects.CreateText("Label", popup.buttonNo.transform, "No");
            return popup;
        }
    }
}
