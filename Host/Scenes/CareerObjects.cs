/*
 * Adds the career screens and a weather handler to a menu scene whose menu panels already exist,
 * then links them into the existing navigation. Build creates the hub, the new career screen and
 * the load popup as hidden children of menus, wiring each field through the private helpers and
 * the shared MenuPanels builders. It then looks up the main menu and squad screen already under
 * menus and points their fields and the new screens' next and previous menus at each other. The
 * weather handler is built apart, as its own scene root. Build needs menus to carry a MenuMaster
 * and to hold the other panels already, so it must run after they are built.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The career screens of the menu scene, beside the other menu panels under "Menus": the new
    /// career screen, the career hub (team, next match, standings, results, end of cup, the week's
    /// results and news), the load career popup, and the weather of the career match. The main
    /// menu's cup buttons and the MenuMaster's return after a career match lead here; the hub's
    /// next button leads to the squad screen. Buttons are the screens' public methods ("call").
    /// </summary>
    public static class CareerObjects
    {
        /// <summary>
        /// How many row slots the load popup gets; each row is built the same way with its index in
        /// its name, so 3 gives Row0, Row1 and Row2.
        /// </summary>
        public const int LoadCareerRows = 3;

        public static void Build(Transform menus, DataLoader dataLoader)
        {
            UICareerMenu career = BuildCareerMenu(menus);
            // The hub keeps the reference the loader holds at this moment; a later change to
            // dataLoader.gameSettings does not reach it.
            career.gameSettings = dataLoader.gameSettings;
            UINewCareer newCareer = BuildNewCareer(menus);
            // Finishing the new career screen leads to the hub.
            newCareer.nextMenu = career;
            UILoadCareerPopup loadCareer = BuildLoadCareerPopup(menus);

            // GetComponent looks only at menus itself, so the MenuMaster must sit on that object;
            // without it this assignment throws.
            menus.GetComponent<MenuMaster>().careerMenu = career;
            // The squad screen must already be somewhere under menus; if none is found First
            // returns null and the hub is left with no next menu.
            career.nextMenu = First<UISquadMenu>(menus);
            UIMainMenu mainMenu = First<UIMainMenu>(menus);
            // Without a main menu the new screens cannot be reached from it and the new career
            // screen gets no previous menu; everything else is still built.
            if (mainMenu != null)
            {
                mainMenu.menuNewCareer = newCareer;
                mainMenu.menuMainCareer = career;
                mainMenu.popupLoadCareer = loadCareer;
                newCareer.prevMenu = mainMenu;
            }

            // Built last and outside menus, as a root object of the scene.
            BuildWeather();
        }

        private static UINewCareer BuildNewCareer(Transform parent)
        {
            // Panel hides the object before the component is added, so the screen's Awake waits
            // until it is first shown, when every field below is already set.
            UINewCareer menu = Panel<UINewCareer>("NewCareer", parent);
            menu.header = MenuPanels.UIText("Header", menu.transform);
            CupLogo(menu.transform);
            menu.teamSelect = MenuPanels.TeamSelect("TeamSelect", menu.transform);
            menu.teamInfo = TeamInfo<UITeamInfo>("TeamInfo", menu.transform);
            return menu;
        }

        private static UICareerMenu BuildCareerMenu(Transform parent)
        {
            // Each section of the hub (results, standings, end of cup, week results, week news) is
            // its own component on a child of the panel, held in a field of the hub; the sections
            // themselves stay active and show whenever the panel does.
            UICareerMenu menu = Panel<UICareerMenu>("Career", parent);
            menu.header = MenuPanels.UIText("Header", menu.transform);
            CupLogo(menu.transform);
            menu.playerTeamInfo = TeamInfo<UITeamInfo>("PlayerTeam", menu.transform);
            menu.nextMatchInfo = TeamInfo<UINextMatchInfo>("NextMatch", menu.transform);
            // The next button is only an object with a RectTransform; nothing here attaches a
            // click handler to it.
            menu.nextButton = SceneObjects.Create("ButtonNext", menu.transform, typeof(RectTransform));

            menu.results = Component<UICareerResults>("Results", menu.transform);
            menu.results.spinner = MenuPanels.Spinner<UISpinner>("Spinner", menu.results.transform);
            // Rows is a separate child, so the spinner never sits among the result rows; firstRow
            // is the only row built and the first child of Rows.
            menu.results.rowParent = SceneObjects.Create("Rows", menu.results.transform, typeof(RectTransform)).GetComponent<RectTransform>();
            menu.results.firstRow = ResultRow<UICareerResultRow>(menu.results.rowParent);

            menu.standings = BuildStandings(menu.transform);

            menu.endInfo = Component<UICareerEnd>("End", menu.transform);
            menu.endInfo.labelInfo = MenuPanels.UIText("Info", menu.endInfo.transform);

            menu.weekResults = Component<UIWeekResults>("WeekResults", menu.transform);
            menu.weekResults.labelHeader = MenuPanels.UIText("Header", menu.weekResults.transform);
            // The week's results repeat the results layout, with a header label in place of the
            // spinner.
            menu.weekResults.rowParent = SceneObjects.Create("Rows", menu.weekResults.transform, typeof(RectTransform)).GetComponent<RectTransform>();
            menu.weekResults.firstRow = ResultRow<UICareerResultRow>(menu.weekResults.rowParent);

            menu.weekNews = Component<UIWeekUpdate>("WeekNews", menu.transform);
            menu.weekNews.labelNews = MenuPanels.UIText("News", menu.weekNews.transform);
            return menu;
        }

        /// <summary>The standings: a spinner over the groups and cup rounds, a league table and a cup draw.</summary>
        private static UICareerStandings BuildStandings(Transform parent)
        {
            UICareerStandings standings = Component<UICareerStandings>("Standings", parent);
            standings.spinner = MenuPanels.Spinner<UISpinner>("Spinner", standings.transform);

            UICareerStandingsLeague league = Component<UICareerStandingsLeague>("League", standings.transform);
            // League rows live directly under the league object, so the row built next is its
            // first and only child.
            league.rowParent = league.transform;
            GameObject rowObject = SceneObjects.Create("Row", league.transform, typeof(RectTransform));
            UICareerStandingsLeagueRow row = rowObject.AddComponent<UICareerStandingsLeagueRow>();
            row.labelPosition = MenuPanels.UIText("Position", rowObject.transform);
            row.labelName = MenuPanels.UIText("Name", rowObject.transform);
            row.labelPlayed = MenuPanels.UIText("Played", rowObject.transform);
            row.labelWon = MenuPanels.UIText("Won", rowObject.transform);
            row.labelDraw = MenuPanels.UIText("Drawn", rowObject.transform);
            row.labelLost = MenuPanels.UIText("Lost", rowObject.transform);
            row.labelGoalDiff = MenuPanels.UIText("GoalDifference", rowObject.transform);
            row.labelPoints = MenuPanels.UIText("Points", rowObject.transform);
            league.firstRow = row;
            standings.standingsLeague = league;

            // The cup part is a plain object holding a ScrollRect; standings keeps it as a
            // GameObject, apart from the cup component below it.
            standings.standingsCupRoot = SceneObjects.Create("Cup", standings.transform, typeof(RectTransform));
            ScrollRect scroll = standings.standingsCupRoot.AddComponent<ScrollRect>();
            UICareerStandingsCup cup = Component<UICareerStandingsCup>("Matches", standings.standingsCupRoot.transform);
            // The scroll view moves Matches itself; the arrows are created beside it under Cup,
            // not inside it, so scrolling leaves them in place.
            scroll.content = cup.rectTransform;
            cup.scrollRect = scroll;
            cup.arrowUp = SceneObjects.Create("ArrowUp", standings.standingsCupRoot.transform, typeof(RectTransform));
            cup.arrowDown = SceneObjects.Create("ArrowDown", standings.standingsCupRoot.transform, typeof(RectTransform));
            // The draw's row sits inside Matches, so it scrolls with the draw.
            cup.firstRow = ResultRow<UICareerStandingsCupRow>(cup.transform);
            standings.standingsCup = cup;
            return standings;
        }

        /// <summary>The saved careers, one row each (load or remove), or an empty slot to start a new one.</summary>
        private static UILoadCareerPopup BuildLoadCareerPopup(Transform parent)
        {
            // Not made through Panel: the popup gets no CanvasGroup of its own, though each of its
            // rows does.
            GameObject go = SceneObjects.Create("LoadCareerPopup", parent, typeof(RectTransform));
            // Deactivated before the popup component is added, so its Awake waits until it is
            // first opened, by which time rows is filled.
            go.SetActive(false);
            UILoadCareerPopup popup = go.AddComponent<UILoadCareerPopup>();
            popup.rows = new List<UILoadCareerRow>();
            for (int i = 0; i < LoadCareerRows; i++)
            {
                // Each row has a CanvasGroup and two contents: Load, holding the title label, and
                // New, which gets no children.
                GameObject rowObject = SceneObjects.Create("Row" + i, go.transform, typeof(RectTransform), typeof(CanvasGroup));
                UILoadCareerRow row = rowObject.AddComponent<UILoadCareerRow>();
                row.loadContent = SceneObjects.Create("Load", rowObject.transform, typeof(RectTransform));
                row.labelTitle = MenuPanels.UIText("Title", row.loadContent.transform);
                row.newContent = SceneObjects.Create("New", rowObject.transform, typeof(RectTransform));
                // Rows are added in build order, so popup.rows[i] is the object named Row followed
                // by i.
                popup.rows.Add(row);
            }
            return popup;
        }

        /// <summary>
        /// The weather of a career week: rain and snow, each a prefab with its sound that the match
        /// instantiates. It stays for the whole run, as the other persistent handlers.
        /// </summary>
        private static void BuildWeather()
        {
            // A null parent makes the weather handler a root object, outside every canvas.
            GameObject go = SceneObjects.Create("WeatherManager", null);
            GameObject holder = SceneObjects.Create("Prefabs", go.transform);
            // The holder is inactive, so the rain and snow objects under it never run or show on
            // their own; they serve only as the prefabs named in the mappings.
            holder.SetActive(false);
            // The object is active, so WeatherManager's Awake runs here, before the mappings below
            // are added.
            WeatherManager weather = go.AddComponent<WeatherManager>();
            // Only rain and snow get a mapping, in that order, whatever other values
            // WeatherManager.EType has.
            foreach (WeatherManager.EType type in new WeatherManager.EType[] { WeatherManager.EType.Rain, WeatherManager.EType.Snow })
            {
                WeatherManager.Mapping mapping = new WeatherManager.Mapping();
                mapping.type = type;
                // Each prefab is named after its type, e.g. Rain, and holds a child Sound with an
                // AudioSource.
                mapping.prefab = SceneObjects.Create(type.ToString(), holder.transform);
                SceneObjects.Create("Sound", mapping.prefab.transform, typeof(AudioSource));
                weather.mappings.Add(mapping);
            }
        }

        /// <summary>
        /// Adds a cup logo whose mappings hold one entry per ECupType value, each a new sprite
        /// named after that value, so every cup type has an entry.
        /// </summary>
        private static void CupLogo(Transform parent)
        {
            GameObject go = SceneObjects.Create("CupLogo", parent, typeof(RectTransform));
            UICupLogo logo = go.AddComponent<UICupLogo>();
            logo.image = go.AddComponent<Image>();
            logo.mappings = new List<UICupLogo.LogoTypeMapping>();
            foreach (CareerGlobals.ECupType type in System.Enum.GetValues(typeof(CareerGlobals.ECupType)))
            {
                UICupLogo.LogoTypeMapping mapping = new UICupLogo.LogoTypeMapping();
                mapping.key = type;
                mapping.data = new Sprite();
                mapping.data.name = type.ToString();
                logo.mappings.Add(mapping);
            }
        }

        /// <summary>
        /// Builds any UITeamInfo type with the same four labels and player view; the hub uses it
        /// for the player's team and, as UINextMatchInfo, for the next match.
        /// </summary>
        private static T TeamInfo<T>(string name, Transform parent) where T : UITeamInfo
        {
            T info = Component<T>(name, parent);
            info.textTeamName = MenuPanels.UIText("Name", info.transform);
            info.textTeamNickName = MenuPanels.UIText("NickName", info.transform);
            info.textFormation = MenuPanels.UIText("Formation", info.transform);
            info.textStarPlayer = MenuPanels.UIText("StarPlayer", info.transform);
            info.playerView = MenuPanels.PlayerView(info.transform);
            return info;
        }

        /// <summary>A home team, away team and score row (results and cup draws).</summary>
        private static T ResultRow<T>(Transform parent) where T : MonoBehaviourCached
        {
            GameObject go = SceneObjects.Create("Row", parent, typeof(RectTransform));
            T row = go.AddComponent<T>();
            Text home = MenuPanels.UIText("Home", go.transform);
            Text away = MenuPanels.UIText("Away", go.transform);
            Text result = MenuPanels.UIText("Result", go.transform);
            // The same three labels go to whichever of the two row types T is; for any other T
            // they are created but left unassigned.
            UICareerResultRow resultRow = row as UICareerResultRow;
            if (resultRow != null)
            {
                resultRow.labelHomeTeam = home;
                resultRow.labelAwayTeam = away;
                resultRow.labelResult = result;
            }
            UICareerStandingsCupRow cupRow = row as UICareerStandingsCupRow;
            if (cupRow != null)
            {
                cupRow.labelHomeTeam = home;
                cupRow.labelAwayTeam = away;
                cupRow.labelResult = result;
            }
            return row;
        }

        private static T First<T>(Transform parent) where T : Component
        {
            // includeInactive is needed because the panels are built inactive; the search includes
            // parent itself and runs depth first, so with several matches the first found wins,
            // and none found gives null.
            T[] found = parent.GetComponentsInChildren<T>(true);
            return found.Length > 0 ? found[0] : null;
        }

        private static T Component<T>(string name, Transform parent) where T : Component
        {
            // A named child with a RectTransform and T; unlike Panel it stays active and gets no
            // CanvasGroup.
            return SceneObjects.Create(name, parent, typeof(RectTransform)).AddComponent<T>();
        }

        /// <summary>A menu panel, hidden until the menus go to it: the menu component and a CanvasGroup to fade.</summary>
        private static T Panel<T>(string name, Transform parent) where T : Component
        {
            // Unlike MenuPanels.Panel, this adds no PlayMenuSound.
            GameObject go = SceneObjects.Create(name, parent, typeof(RectTransform), typeof(CanvasGroup));
            // Deactivating before AddComponent defers T's Awake to the first time the panel is
            // shown, after its caller has filled the fields.
            go.SetActive(false);
            return go.AddComponent<T>();
        }
    }
}
