using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The menu panels of the menu scene under one "Menus" object with the MenuMaster: the splash
    /// (UILoadingMenu, shown first), the quick match menu and the squad screen, wired as their
    /// fields expect. The buttons are the panels' public methods, reached with "call".
    /// </summary>
    public static class MenuPanels
    {
        public static MenuMaster Build(Transform parent, DataLoader dataLoader)
        {
            GameObject menus = SceneObjects.Create("Menus", parent, typeof(RectTransform));
            MenuMaster master = menus.AddComponent<MenuMaster>();

            UILoadingMenu loading = Panel<UILoadingMenu>("Loading", menus.transform, true);
            loading.loader = dataLoader;
            loading.logo = SceneObjects.Create("Logo", loading.transform, typeof(RectTransform)).AddComponent<Image>();
            loading.labelLegal = UIText("Legal", loading.transform);
            // It fades itself out after showing the next menu, so leaving it does not hide it.
            loading.isPersistent = true;
            master.loadingMenu = loading;

            UIMainMenu mainMenu = BuildMainMenu(menus.transform);
            loading.nextMenu = mainMenu;
            master.mainMenu = mainMenu;

            UIQuickMatchMenu quickMatch = BuildQuickMatch(menus.transform);
            UISquadMenu squad = BuildSquad(menus.transform);
            mainMenu.menuQuickMatch = quickMatch;
            quickMatch.prevMenu = mainMenu;
            quickMatch.nextMenu = squad;
            return master;
        }

        /// <summary>The menu click sounds; their clips are blank placeholders.</summary>
        public static void BuildSounds(GameObject handlers)
        {
            MenuSounds sounds = handlers.AddComponent<MenuSounds>();
            foreach (MenuSounds.ESound type in new MenuSounds.ESound[] { MenuSounds.ESound.Click, MenuSounds.ESound.ClickBack })
            {
                PlayableSoundObject sound = SceneObjects.Create(type.ToString(), handlers.transform, typeof(AudioSource)).AddComponent<PlayableSoundObject>();
                sound.m_audioClip = new AudioClip();
                MenuSounds.SoundMapping mapping = new MenuSounds.SoundMapping();
                mapping.type = type;
                mapping.sound = sound;
                sounds.mappings.Add(mapping);
            }
        }

        /// <summary>Hints on the loading overlay, rotating while a scene loads.</summary>
        public static void BuildHint(Transform overlay)
        {
            GameObject go = SceneObjects.Create("Hint", overlay, typeof(RectTransform));
            LoadingHint hint = go.AddComponent<LoadingHint>();
            hint.m_label = UIText("Label", go.transform);
            hint.m_hintFormat = "Loading.Hint.{0}";
            hint.m_numHints = 8;
        }

        /// <summary>
        /// The main menu: the play menu (quick match, the cups, multiplayer) and the bottom menu
        /// with the camera zoom setting. The career and multiplayer screens are not in this scene yet.
        /// </summary>
        private static UIMainMenu BuildMainMenu(Transform parent)
        {
            UIMainMenu menu = Panel<UIMainMenu>("MainMenu", parent, false);
            menu.firstMenu = SceneObjects.Create("PlayMenu", menu.transform, typeof(RectTransform));
            menu.bottomMenu = SceneObjects.Create("BottomMenu", menu.transform, typeof(RectTransform));
            Spinner<UICameraZoomSelect>("CameraZoom", menu.bottomMenu.transform);
            return menu;
        }

        private static UIQuickMatchMenu BuildQuickMatch(Transform parent)
        {
            UIQuickMatchMenu menu = Panel<UIQuickMatchMenu>("QuickMatch", parent, false);
            menu.header = UIText("Header", menu.transform);
            menu.team1Select = TeamSelect("Team1", menu.transform);
            menu.team2Select = TeamSelect("Team2", menu.transform);
            menu.availableGameTimes = new List<int> { 2, 4, 6, 8, 10 };
            menu.gameTimeLabel = UIText("GameTime", menu.transform);
            return menu;
        }

        public static UITeamSelect TeamSelect(string name, Transform parent)
        {
            ScrollRect scroll = SceneObjects.Create(name, parent, typeof(RectTransform)).AddComponent<ScrollRect>();
            GameObject content = SceneObjects.Create("Teams", scroll.transform, typeof(RectTransform));
            scroll.content = content.GetComponent<RectTransform>();
            UITeamSelect select = content.AddComponent<UITeamSelect>();
            select.scrollRect = scroll;
            select.arrowUp = SceneObjects.Create("ArrowUp", scroll.transform, typeof(RectTransform));
            select.arrowDown = SceneObjects.Create("ArrowDown", scroll.transform, typeof(RectTransform));
            select.availableFlags = new List<Sprite>();

            GameObject rowObject = SceneObjects.Create("Row", content.transform, typeof(RectTransform));
            UITeamSelectRow row = rowObject.AddComponent<UITeamSelectRow>();
            row.imageBackground = rowObject.AddComponent<Image>();
            row.imageFlag = SceneObjects.Create("Flag", rowObject.transform, typeof(RectTransform)).AddComponent<Image>();
            row.textName = UIText("Name", rowObject.transform);
            select.firstRow = row;
            return select;
        }

        private static UISquadMenu BuildSquad(Transform parent)
        {
            UISquadMenu menu = Panel<UISquadMenu>("Squad", parent, false);
            menu.header = UIText("Header", menu.transform);
            menu.labelOpposition = UIText("Opposition", menu.transform);
            menu.playerSelect = PlayerSelect(menu.transform);
            menu.playerInfo = PlayerInfo("PlayerInfo", menu.transform);
            menu.formationField = FormationField(menu.transform);

            GameObject formationSelect = SceneObjects.Create("FormationSelect", menu.transform, typeof(RectTransform));
            UISpinner spinner = Spinner<UISpinner>("Spinner", formationSelect.transform);
            formationSelect.AddComponent<UIFormationSelect>().spinner = spinner;
            menu.formationSelect = formationSelect.GetComponent<UIFormationSelect>();

            menu.buttonSwap = SceneObjects.Create("ButtonSwap", menu.transform, typeof(RectTransform));
            menu.swapIconNormal = SceneObjects.Create("IconNormal", menu.buttonSwap.transform, typeof(RectTransform));
            menu.swapIconActive = SceneObjects.Create("IconActive", menu.buttonSwap.transform, typeof(RectTransform));
            menu.swapIconActive.SetActive(false);
            return menu;
        }

        private static UIPlayerSelect PlayerSelect(Transform parent)
        {
            ScrollRect scroll = SceneObjects.Create("PlayerSelect", parent, typeof(RectTransform)).AddComponent<ScrollRect>();
            GameObject content = SceneObjects.Create("Players", scroll.transform, typeof(RectTransform));
            scroll.content = content.GetComponent<RectTransform>();
            UIPlayerSelect select = content.AddComponent<UIPlayerSelect>();
            select.scrollRect = scroll;
            select.firstRow = PlayerRow("Row", content.transform);
            return select;
        }

        /// <summary>A player row: position, name and skill, with the star, injury, red card and unhappy icons.</summary>
        public static UIPlayerSelectRow PlayerRow(string name, Transform parent)
        {
            GameObject go = SceneObjects.Create(name, parent, typeof(RectTransform));
            UIPlayerSelectRow row = go.AddComponent<UIPlayerSelectRow>();
            row.imageBackground = go.AddComponent<Image>();
            row.imagePositionBg = SceneObjects.Create("PositionBg", go.transform, typeof(RectTransform)).AddComponent<Image>();
            row.labelPosition = UIText("Position", go.transform);
            row.labelName = UIText("Name", go.transform);
            row.labelSkill = UIText("Skill", go.transform);
            row.iconStarPlayer = SceneObjects.Create("Star", go.transform, typeof(RectTransform));
            row.iconInjured = SceneObjects.Create("Injured", go.transform, typeof(RectTransform));
            row.iconRedCard = SceneObjects.Create("RedCard", go.transform, typeof(RectTransform));
            row.iconUnhappy = SceneObjects.Create("Unhappy", go.transform, typeof(RectTransform));
            return row;
        }

        public static UIPlayerInfo PlayerInfo(string name, Transform parent)
        {
            GameObject go = SceneObjects.Create(name, parent, typeof(RectTransform));
            UIPlayerInfo info = go.AddComponent<UIPlayerInfo>();
            info.labelName = UIText("Name", go.transform);
            info.labelTeam = UIText("Team", go.transform);
            info.labelPosition = UIText("Position", go.transform);
            info.labelSpeed = UIText("Speed", go.transform);
            info.labelPassing = UIText("Passing", go.transform);
            info.labelShooting = UIText("Shooting", go.transform);
            info.labelTackling = UIText("Tackling", go.transform);
            return info;
        }

        public static UIPlayerView PlayerView(Transform parent)
        {
            GameObject go = SceneObjects.Create("PlayerView", parent, typeof(RectTransform));
            UIPlayerView view = go.AddComponent<UIPlayerView>();
            view.labelShirtNumber = UIText("ShirtNumber", go.transform);
            view.labelPosition = UIText("Position", go.transform);
            return view;
        }

        /// <summary>
        /// The pitch: one line object per part of the team, holding one slot per position named
        /// after it, and the eleven cards.
        /// </summary>
        private static UIFormationField FormationField(Transform parent)
        {
            GameObject go = SceneObjects.Create("FormationField", parent, typeof(RectTransform));
            UIFormationField field = go.AddComponent<UIFormationField>();
            field.positionParent = SceneObjects.Create("Positions", go.transform, typeof(RectTransform)).GetComponent<RectTransform>();
            Transform line = null;
            foreach (EFormationPosition position in System.Enum.GetValues(typeof(EFormationPosition)))
            {
                if (position == EFormationPosition.Unknown || position == EFormationPosition.Benched)
                    continue;
                if (position == EFormationPosition.GK || position == EFormationPosition.SW || position == EFormationPosition.LDM || position == EFormationPosition.LW)
                    line = SceneObjects.Create("Line" + position, field.positionParent, typeof(RectTransform)).transform;
                SceneObjects.Create(position.ToString(), line, typeof(RectTransform));
            }

            field.cards = new List<UIFormationFieldCard>();
            GameObject cards = SceneObjects.Create("Cards", go.transform, typeof(RectTransform));
            for (int i = 0; i < 11; i++)
            {
                GameObject cardObject = SceneObjects.Create("Card" + i, cards.transform, typeof(RectTransform));
                UIFormationFieldCard card = cardObject.AddComponent<UIFormationFieldCard>();
                card.imageBackground = cardObject.AddComponent<Image>();
                card.imagePositionBg = SceneObjects.Create("PositionBg", cardObject.transform, typeof(RectTransform)).AddComponent<Image>();
                card.labelPosition = UIText("Position", cardObject.transform);
                card.labelName = UIText("Name", cardObject.transform);
                card.labelSkill = UIText("Skill", cardObject.transform);
                card.playerView = PlayerView(cardObject.transform);
                field.cards.Add(card);
            }
            return field;
        }

        /// <summary>A spinner with its label and two arrows; prefilled objects none.</summary>
        public static T Spinner<T>(string name, Transform parent) where T : UISpinner
        {
            GameObject go = SceneObjects.Create(name, parent, typeof(RectTransform));
            T spinner = go.AddComponent<T>();
            spinner.labelText = UIText("Label", go.transform);
            spinner.preFilledObjects = new List<GameObject>();
            spinner.arrowLeft = SceneObjects.Create("ArrowLeft", go.transform, typeof(RectTransform));
            spinner.arrowRight = SceneObjects.Create("ArrowRight", go.transform, typeof(RectTransform));
            return spinner;
        }

        /// <summary>A menu panel: a RectTransform with the menu component and a CanvasGroup to fade.</summary>
        internal static T Panel<T>(string name, Transform parent, bool active) where T : Component
        {
            GameObject go = SceneObjects.Create(name, parent, typeof(RectTransform), typeof(CanvasGroup));
            go.SetActive(active);
            go.AddComponent<PlayMenuSound>().soundToPlay = MenuSounds.ESound.Click;
            return go.AddComponent<T>();
        }

        public static Text UIText(string name, Transform parent)
        {
            GameObject go = SceneObjects.Create(name, parent, typeof(RectTransform));
            return go.AddComponent<Text>();
        }
    }
}
