// The stand-in game's content, built in code: the loaded save's world settings, its texts, the pause
// menu, the menus' prefabs (the Settings menu's glyphs, the confirm dialog, the world setup page with its
// tooltip-details panel, a setting's row control, the Vegetation section's side-by-side layout), the
// player and two villagers, the weather and the cost manager. Not the game's data: see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using SandSailorStudio.Attributes;
using SandSailorStudio.Localization;
using SandSailorStudio.UI;
using SandSailorStudio.WorldGen;
using SSSGame;
using SSSGame.Localization;
using SSSGame.UI;
using SSSGame.Weather;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StandIn
{
    public sealed class World
    {
        public NetworkRunner Runner { get; private set; }
        public PauseMenu Pause { get; private set; }
        public MenuManager Menus { get; private set; }
        public WeatherSystem Weather { get; private set; }
        public GameCustomizationManager Costs { get; private set; }
        public Character PlayerCharacter { get; private set; }
        public List<Villager> Villagers { get; } = new();
        public WorldCustomizationConfig Config { get; } = new();
        public LocalizationManager Texts { get; } = new();
        // The world setup page and the row control, as prefabs.
        public GameObject SetupPage { get; private set; }
        public GameObject RowControl { get; private set; }

        public WorldCustomizationSelector Setting(int id) => (WorldCustomizationSelector)Config.GetData(id);
        public int Saves => Pause.Saves;

        private static readonly Color Gold = new(0.96f, 0.78f, 0.35f);
        private static readonly Color Grey = new(0.55f, 0.55f, 0.55f);

        // A new game process with the save loaded: the host's world, english texts, the mouse in use.
        public static World Load()
        {
            Engine.Reset();
            var world = new World();
            world.Build();
            return world;
        }

        public void SetRole(string role)
        {
            Runner.gameObject.SetActive(role != "none");
            // Photon Fusion's NetworkRunner.IsServer is read-only and follows the game mode the
            // runner was started in; this stub lets the role be set directly, so "host" makes this
            // process the server without starting a session.
            Runner.IsServer = role == "host";
        }

        private void Build()
        {
            LocalizationManager.Instance = Texts;
            WorldCustomizationConfig.Active = Config;
            AddTexts();
            Runner = Node("Network", null, typeof(NetworkRunner)).GetComponent<NetworkRunner>();
            Runner.IsServer = true;
            EventSystem.current = Node("EventSystem", null, typeof(EventSystem)).GetComponent<EventSystem>();
            var managers = Node("Managers", null, typeof(MenuManager), typeof(InputManager), typeof(GameCustomizationManager),
                typeof(PlayerManager), typeof(PopulationManager), typeof(WeatherSystem));
            Menus = MenuManager.Instance = managers.GetComponent<MenuManager>();
            RowControl = Prefab(BuildRowControl());
            BuildSettings(Prefab(BuildVegetationLayout()));
            BuildCharacters(managers);
            Weather = WeatherSystem.Instance = managers.GetComponent<WeatherSystem>();
            Weather.winterSetting = Setting(10);
            Weather.stormSetting = Setting(11);
            bool newGame = true;
            Weather.LoadCustomization(ref newGame);
            Costs = managers.GetComponent<GameCustomizationManager>();
            Costs.requiredPreparationData.Add(Setting(1));
            Costs.items.Add(new CustomizableItem { name = "Wooden wall", baseCost = 10f });
            Costs.items.Add(new CustomizableItem { name = "Storage hut", baseCost = 40f });
            Costs.PrepareItemsForCustomization();
            BuildPauseMenu();
            Menus.Prefabs.Add(Prefab(BuildSettingsMenu()).GetComponent<SettingsMenu>());
            Menus.Prefabs.Add(Prefab(BuildConfirmMenu()).GetComponent<ConfirmActionMenu>());
            SetupPage = Prefab(BuildSetupPage());
            Canvas.ForceUpdateCanvases();
        }

        // ---- texts -------------------------------------------------------------------------------

        private void AddTexts()
        {
            void Add(string key, string english, string german = null)
            {
                var row = Texts.Texts[key] = new Dictionary<Language, string> { [Language.english] = english };
                if (german != null) row[Language.german] = german;
            }
            Add("custom.difficulty", "Difficulty settings", "Schwierigkeit");
            Add("custom.world", "World", "Welt");
            Add("Vegetation", "Vegetation", "Pflanzenwelt");
            Add("custom.start.conditions", "Start conditions", "Startbedingungen");
            Add("custom.start.villagers.proficiencies", "Villagers", "Dorfbewohner");
            Add("common.apply", "Apply", "Übernehmen");
            Add("common.discard", "Discard", "Verwerfen");
            Add("common.reset", "Reset", "Zurücksetzen");
            Add("common.back", "Back");
            Add("common.start", "Start");
            foreach (var name in new[] { "Resume", "Settings", "Save", "Quit" }) Add("menu." + name.ToLowerInvariant(), name);
            foreach (var (key, text) in new[]
            {
                ("custom.costs", "Costs"), ("custom.raids", "Raids"), ("custom.weather", "Weather"), ("custom.wildlife", "Wildlife"),
                ("misc.fishing", "Fishing"), ("custom.vegetables", "Vegetables"), ("misc.farming", "Farming"),
                ("custom.player.stats", "Player"), ("custom.player.proficiencies", "Player proficiencies"),
                ("custom.player.affinities", "Player affinities"), ("custom.villager.survival", "Survival"),
                ("custom.villager.proficiencies", "Villager proficiencies"), ("custom.villager.affinities", "Villager affinities"),
            })
                Add(key, text);
            foreach (var (id, key, text, _, _) in Settings)
                if (key.Length > 0 && !key.Contains('+'))
                {
                    Add(key, text);
                    Add(key + ".description", $"How the {text.ToLowerInvariant()} of this world is set.");
                }
            Add("custom.weather.storms", "Storms");
            Add("custom.weather.frequency", "Frequency");
            Add("custom.weather.storms+custom.weather.frequency.description", "How often storms come.");
        }

        // ---- world settings ----------------------------------------------------------------------

        // id, name key, english name, values, where (section/category).
        private static readonly (int id, string key, string name, float[] values, string where)[] Settings =
        {
            (1, "custom.costs.building", "Costs of building", new[] { 0.5f, 1f, 1.5f }, "custom.difficulty/custom.costs"),
            (2, "custom.raids.frequency", "Raids", new[] { 0f, 1f, 2f }, "custom.difficulty/custom.raids"),
            (3, "custom.raids.strength", "Raid strength", new[] { 1f, 2f, 3f }, null),
            (4, "worldcustomization.mi_difficulty_weather_startseason", "Starting season", new[] { 0f, 1f, 2f }, "custom.difficulty/custom.raids"),
            (5, "custom.raids.hidden", "Hidden raids", new[] { 0f, 1f, 2f }, "custom.difficulty/custom.raids"),
            (6, "custom.raids.info", "Raid info", null, "custom.difficulty/custom.raids"),
            (7, "", "", new[] { 0f, 1f, 2f }, "custom.difficulty/custom.raids"),
            (10, "custom.weather.winter", "Winter length in days", new[] { 5f, 10f, 15f }, "custom.world/custom.weather"),
            (11, "custom.weather.storms+custom.weather.frequency", "Storms", new[] { 0f, 1f, 2f }, "custom.world/custom.weather"),
            (12, "custom.wildlife.animals", "Animals", new[] { 0.5f, 1f, 1.5f }, "custom.world/custom.wildlife"),
            (13, "misc.fishing.fish", "Fish", new[] { 0.5f, 1f, 1.5f }, "custom.world/misc.fishing"),
            (14, "custom.terrain.hills", "Hills", new[] { 0f, 1f, 2f }, "custom.world/custom.terrain"),
            (15, "custom.world.secret", "Secret", new[] { 0f, 1f, 2f }, "custom.world/hidden"),
            (20, "custom.vegetables.growth", "Vegetable growth", new[] { 0.5f, 1f, 1.5f }, "Vegetation/custom.vegetables"),
            (21, "misc.farming.yield", "Farming yield", new[] { 0.5f, 1f, 1.5f }, "Vegetation/misc.farming"),
            (30, "custom.player.health", "Health", new[] { 80f, 100f, 120f }, "custom.start.conditions/custom.player.stats"),
            (31, "custom.player.woodcutting", "Woodcutting bonus", new[] { 0f, 5f, 10f }, "custom.start.conditions/custom.player.proficiencies"),
            (32, "custom.player.hunting", "Hunting affinity", new[] { 0f, 1f, 2f }, "custom.start.conditions/custom.player.affinities"),
            (40, "custom.villager.hunger", "Hunger", new[] { 1f, 2f, 3f }, "custom.start.villagers.proficiencies/custom.villager.survival"),
            (41, "custom.villager.farming", "Farming bonus", new[] { 0f, 5f, 10f }, "custom.start.villagers.proficiencies/custom.villager.proficiencies"),
            (42, "custom.villager.farmingaffinity", "Farming affinity", new[] { 0f, 1f, 2f }, "custom.start.villagers.proficiencies/custom.villager.affinities"),
            (50, "custom.start.villagers.count", "Villagers at start", new[] { 2f, 4f, 6f }, "custom.start.villagers/custom.start.villagers"),
            (60, "custom.secret.setting", "Secret setting", new[] { 0f, 1f, 2f }, "hidden/custom.secret"),
        };

        private void BuildSettings(GameObject vegetationLayout)
        {
            foreach (var (id, key, name, values, where) in Settings)
            {
                WorldCustomizationData data = values == null
                    ? new WorldCustomizationData()
                    : new WorldCustomizationSelector { values = values, defaultLevel = 1, uiPanelPrefab = RowControl };
                (data as WorldCustomizationSelector)?.SetDefault();
                data.id = id;
                data.name = name.Split(' ')[0];
                data.nameKey = key;
                data.descriptionKey = key + ".description";
                data.isHidden = id == 5;
                Config.Data[id] = data;
                if (where == null) continue;
                var parts = where.Split('/');
                var section = Config.sections.FirstOrDefault(s => s.titleKey == parts[0]);
                if (section == null)
                {
                    section = new WorldCustomizationSection { titleKey = parts[0], isHidden = parts[0] == "hidden" };
                    if (parts[0] == "Vegetation") section.customLayout = vegetationLayout;
                    Config.sections.Add(section);
                }
                var category = section.categories.FirstOrDefault(c => c.titleKey == parts[1]);
                if (category == null)
                    section.categories.Add(category = new WorldCustomizationCategory { titleKey = parts[1], isHidden = parts[1] == "hidden" });
                category.items.Add(id);
            }
            var raids = Setting(2);
            var strength = Setting(3);
            strength.parent = raids;
            raids.Children.Add(strength);
        }

        // ---- characters --------------------------------------------------------------------------

        // Health 1, hunger 2, proficiencies 300..316 (woodcutting 301, farming 302, hunting 303),
        // affinities 400 (hunting) and 401 (farming).
        private void BuildCharacters(GameObject managers)
        {
            BaseStats Row(int setting, int attribute) =>
                new() { customizationSelector = Setting(setting), baseStat = new BaseStat { attributeId = attribute } };
            var playerSheet = new CharacterDataSheet
            {
                name = "PlayerSheet",
                baseStats = new(new[] { Row(30, 1), Row(31, 301), Row(32, 400) }),
            };
            var villagerSheet = new CharacterDataSheet
            {
                name = "VillagerSheet",
                baseStats = new(new[] { Row(40, 2), Row(41, 302), Row(42, 401) }),
            };

            var player = Node("Player", null, typeof(Player)).GetComponent<Player>();
            PlayerCharacter = Body<Character>("Player character", player.transform, playerSheet, (1, 100f), (301, 12f), (400, 1f));
            PlayerCharacter.isPlayer = true;
            PlayerCharacter.localAuthorityMask = 1;
            player.playerCharacter = PlayerCharacter;
            managers.GetComponent<PlayerManager>().LocalPlayer = player;

            var population = managers.GetComponent<PopulationManager>();
            foreach (var (name, farming, other, otherValue) in new[] { ("Villager Ada", 20f, 301, 18f), ("Villager Bo", 15f, 303, 4f) })
            {
                var villager = Body<Villager>(name, null, villagerSheet, (2, 2f), (302, farming), (other, otherValue), (401, 1f));
                villager.HighestProficiency = villager.GetAttributeManager().GetAttribute(302);
                population.Villagers.Add(villager);
                Villagers.Add(villager);
            }
        }

        private static T Body<T>(string name, Transform parent, CharacterDataSheet sheet, params (int id, float value)[] attributes)
            where T : Character
        {
            var body = Node(name, parent, typeof(T), typeof(AttributeManager));
            var character = body.GetComponent<T>();
            character.dataSheet = sheet;
            body.GetComponent<AttributeManager>().attributes.AddRange(
                attributes.Select(a => new SandSailorStudio.Attributes.Attribute { id = a.id, baseValue = a.value }));
            return character;
        }

        // ---- menus -------------------------------------------------------------------------------

        private void BuildPauseMenu()
        {
            var menu = Node("PauseMenu", null, typeof(Canvas), typeof(PauseMenu));
            menu.SetActive(false);
            Pause = menu.GetComponent<PauseMenu>();
            Pause.autoSelect = true;
            var panel = Place(Node("ButtonsPanel", menu.transform, typeof(VerticalLayoutGroup)), new(0.5f, 0.5f), new(0.5f, 0.5f), new(0.5f, 0.5f), default, new(240f, 240f));
            Pause.buttonsPanel = panel.gameObject;
            foreach (var name in new[] { "Resume", "Settings", "Save", "Quit" })
                Button("Button" + name, panel, "menu." + name.ToLowerInvariant(), Pause, "Btn" + name, new(240f, 40f));
            Menus.SceneMenus.Add(Pause);
        }

        private static GameObject BuildSettingsMenu()
        {
            var menu = Node("SettingsMenu", null, typeof(Canvas), typeof(SettingsMenu));
            var controls = InputManager.controls.MenuControls;
            Glyph(menu.transform, "Panel/ButtonApply/Glyph", controls.PanelAction1);
            Glyph(menu.transform, "Panel/ButtonReset/Glyph", controls.PanelAction2);
            Glyph(menu.transform, "Panel/ControlsPage/Keyboard & Gamepad/TabsButtons/LayoutGroup/Tutorial", null);
            Glyph(menu.transform, "Panel/ControlsPage/Keyboard & Gamepad/TabsButtons/LayoutGroup/Tutorial (1)", null);
            return menu;
        }

        private static void Glyph(Transform menu, string path, UnityEngine.InputSystem.InputAction action)
        {
            var at = menu;
            foreach (var name in path.Split('/'))
                at = at.Find(name) ?? Node(name, at, typeof(RectTransform)).transform;
            var glyph = at.gameObject.AddComponent<GlyphDisplayComponent>();
            glyph._controllerInputActionCache = action;
            ((RectTransform)at).sizeDelta = new Vector2(32f, 32f);
            Label(at, "Text", null);
        }

        private static GameObject BuildConfirmMenu()
        {
            var root = Node("ConfirmMenu", null, typeof(Canvas), typeof(ConfirmActionMenu));
            var menu = root.GetComponent<ConfirmActionMenu>();
            menu.titleText = Label(root.transform, "Title", null);
            menu.messageText = Label(root.transform, "Message", null);
            menu.confirmLabel = Label(Button("ButtonConfirm", root.transform, null, menu, nameof(ConfirmActionMenu.BtnConfirm), new(160f, 40f)).transform, "Label", null);
            menu.cancelLabel = Label(Button("ButtonCancel", root.transform, null, menu, nameof(ConfirmActionMenu.BtnCancel), new(160f, 40f)).transform, "Label", null);
            return root;
        }

        // The world setup page: tab strip, page area with its scroll layout and category header, the
        // button column and the tooltip-details panel.
        private GameObject BuildSetupPage()
        {
            var page = Node("WorldSetupPage", null, typeof(WorldCustomizationTabPage), typeof(TabGroup), typeof(TabGroupControls));
            Place(page.AddComponent<RectTransform>(), new(0.5f, 0.5f), new(0.5f, 0.5f), new(0.5f, 0.5f), default, new(800f, 560f));
            var tabs = page.GetComponent<TabGroup>();
            (tabs.normalColor, tabs.highlightColor, tabs.selectColor) = (Grey, Color.white, Gold);

            var strip = Place(Node("SectionStrip", page.transform, typeof(HorizontalLayoutGroup)), new(0f, 1f), new(1f, 1f), new(0.5f, 0f), new(0f, 4f), new(0f, 36f));
            var tab = Place(Node("TabTemplate", strip, typeof(Image), typeof(TabButton), typeof(IconTextPairComponent), typeof(TransformEventsHelper)),
                new(0f, 1f), new(0f, 1f), new(0.5f, 0.5f), default, new(150f, 36f));
            tab.gameObject.SetActive(false);
            tab.GetComponent<TabButton>().image = tab.GetComponent<Image>();
            tab.GetComponent<IconTextPairComponent>().text = Label(tab, "Label", "custom.world");
            page.GetComponent<WorldCustomizationTabPage>().sectionTabButtonPrefab = tab.gameObject;
            Button("GameSettingsButton", strip, "menu.settings", null, null, new(150f, 36f));
            Place(Node("NewGamePage_Custom", page.transform, typeof(RectTransform)), Vector2.zero, Vector2.one, new(0.5f, 0.5f), default, default);

            var area = Place(Node("PageArea", page.transform, typeof(WorldCustomizationSectionTabPage)), Vector2.zero, Vector2.one, new(0.5f, 0.5f), default, default);
            area.gameObject.SetActive(false);
            var scroll = ScrollLayout("ScrollLayout", area, typeof(VerticalLayoutGroup), out _);
            scroll.gameObject.AddComponent<GamepadScrollBehaviour>();
            var header = Place(Node("CategoryHeader", area, typeof(IconTextPairComponent)), new(0f, 1f), new(1f, 1f), new(0.5f, 1f), default, new(0f, 30f));
            var title = Label(Place(Node("TitleDiv", header, typeof(RectTransform)), Vector2.zero, Vector2.one, new(0.5f, 0.5f), default, default), "TitleText", "custom.weather");
            title.color = Gold;
            header.GetComponent<IconTextPairComponent>().text = title;
            var section = area.GetComponent<WorldCustomizationSectionTabPage>();
            section.fallbackLayout = scroll.gameObject;
            section.categHeaderPrefab = header;

            var buttons = Place(Node("ButtonGroup", page.transform, typeof(VerticalLayoutGroup)), Vector2.zero, Vector2.zero, Vector2.zero, new(20f, 20f), new(180f, 116f));
            buttons.GetComponent<VerticalLayoutGroup>().spacing = 4f;
            Button("ButtonBack", buttons, "common.back", null, null, new(180f, 36f));
            Button("ButtonReset", buttons, "common.reset", null, null, new(180f, 36f));
            Button("ButtonStart", buttons, "common.start", null, null, new(180f, 36f));

            var tooltip = Place(Node("TooltipDetails", page.transform, typeof(Image), typeof(TooltipDetailsTabPage)), new(1f, 1f), new(1f, 1f), new(0f, 1f), new(10f, 0f), new(220f, 80f));
            var text = Label(tooltip, "Text (TMP)", null);
            text.fontSize = 16f;
            Place(text.rectTransform, Vector2.zero, Vector2.one, new(0.5f, 0.5f), default, new(-20f, -20f));
            return page;
        }

        // A scroll view: a viewport left of a vertical scrollbar, and a content column that grows with
        // what it holds.
        private static RectTransform ScrollLayout(string name, Transform parent, Type contentLayout, out RectTransform content)
        {
            var scroll = Place(Node(name, parent, typeof(ScrollRect), typeof(TransformEventsHelper)), Vector2.zero, Vector2.one, new(0.5f, 0.5f), default, default);
            var viewport = Place(Node("Viewport", scroll, typeof(RectTransform)), Vector2.zero, Vector2.one, new(0.5f, 0.5f), new(-8f, 0f), new(-16f, 0f));
            content = Place(Node("Content", viewport, contentLayout, typeof(ContentSizeFitter)), new(0f, 1f), new(1f, 1f), new(0.5f, 1f), default, default);
            content.GetComponent<HorizontalOrVerticalLayoutGroup>().spacing = 4f;
            content.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            var bar = Place(Node("Scrollbar", scroll, typeof(Scrollbar)), new(1f, 0f), new(1f, 1f), new(1f, 0.5f), default, new(12f, 0f));
            var rect = scroll.GetComponent<ScrollRect>();
            (rect.viewport, rect.content, rect.verticalScrollbar) = (viewport, content, bar.GetComponent<Scrollbar>());
            return scroll;
        }

        // Vegetation's own layout: a column per category, each with a caption and a slot per setting.
        private static GameObject BuildVegetationLayout()
        {
            var scroll = ScrollLayout("VegetationLayout", null, typeof(HorizontalLayoutGroup), out var content);
            var layout = scroll.gameObject.AddComponent<WorldCustomizationLayout>();
            content.sizeDelta = new Vector2(0f, 120f);
            foreach (var (category, setting) in new[] { ("custom.vegetables", "Vegetable"), ("misc.farming", "Farming") })
            {
                var column = Place(Node("Column " + category, content, typeof(WorldCustomizationLayout), typeof(VerticalLayoutGroup)),
                    new(0f, 1f), new(0f, 1f), new(0.5f, 1f), default, new(380f, 120f));
                var columnLayout = column.GetComponent<WorldCustomizationLayout>();
                columnLayout.sectionName = Label(column, "Caption", null);
                Place(columnLayout.sectionName.rectTransform, new(0f, 1f), new(1f, 1f), new(0.5f, 1f), default, new(0f, 30f));
                var slot = Place(Node("Slot " + setting, column, typeof(RectTransform)), new(0f, 1f), new(1f, 1f), new(0.5f, 1f), default, new(0f, 44f));
                columnLayout.keys.Add(setting);
                columnLayout.places.Add(slot.gameObject);
                layout.keys.Add(category);
                layout.places.Add(column.gameObject);
            }
            return scroll.gameObject;
        }

        // A setting's row: its name on the left, a value stepper with its two buttons on the right.
        private static GameObject BuildRowControl()
        {
            var row = Node("SelectorPanel", null, typeof(Selectable), typeof(WorldCustomizationSelectorPanel), typeof(SubSelectableGroup), typeof(UIEventWidgetUser));
            Place((RectTransform)row.transform, new(0f, 1f), new(1f, 1f), new(0.5f, 1f), default, new(0f, 40f));
            var panel = row.GetComponent<WorldCustomizationSelectorPanel>();
            panel.nameLabel = Label(row.transform, "Name", null);
            Place(panel.nameLabel.rectTransform, Vector2.zero, new(0.6f, 1f), new(0.5f, 0.5f), default, default);
            var stepper = Place(Node("Stepper", row.transform, typeof(IncreaseDecreasePanel)), new(0.6f, 0f), Vector2.one, new(0.5f, 0.5f), default, default);
            panel.stepper = stepper.GetComponent<IncreaseDecreasePanel>();
            Button("Decrease", stepper, null, panel.stepper, nameof(IncreaseDecreasePanel.Decrease), new(30f, 30f)).AddComponent<SubSelectable>();
            panel.stepper.ValueText = Label(stepper, "Value", null);
            Button("Increase", stepper, null, panel.stepper, nameof(IncreaseDecreasePanel.Increase), new(30f, 30f)).AddComponent<SubSelectable>();
            return row;
        }

        // ---- parts -------------------------------------------------------------------------------

        private static GameObject Node(string name, Transform parent, params Type[] components)
        {
            var node = new GameObject(name);
            foreach (var type in components) node.AddComponent(type);
            if (parent != null) node.transform.SetParent(parent, false);
            return node;
        }

        private static RectTransform Place(GameObject node, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 position, Vector2 size) =>
            Place(node.AddComponent<RectTransform>(), anchorMin, anchorMax, pivot, position, size);

        private static RectTransform Place(RectTransform rect, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 position, Vector2 size)
        {
            (rect.anchorMin, rect.anchorMax, rect.pivot, rect.anchoredPosition, rect.sizeDelta) = (anchorMin, anchorMax, pivot, position, size);
            return rect;
        }

        // A text child; with a key, a LocalizedText keeps it in the current language.
        private static TMP_Text Label(Transform parent, string name, string key)
        {
            var label = Node(name, parent, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
            Place(label.rectTransform, Vector2.zero, Vector2.one, new(0.5f, 0.5f), default, default);
            if (key == null) return label;
            label.gameObject.AddComponent<LocalizedText>().key = key;
            label.text = LocalizationManager.Text(key);
            return label;
        }

        // A button whose click calls 'method' on 'target' (saved with it, as in a scene).
        private static GameObject Button(string name, Transform parent, string labelKey, UnityEngine.Object target, string method, Vector2 size)
        {
            var button = Node(name, parent, typeof(Image), typeof(Button));
            Place((RectTransform)button.transform, new(0f, 1f), new(0f, 1f), new(0f, 0.5f), default, size);
            if (target != null) button.GetComponent<Button>().onClick.AddPersistentListener(target, method);
            if (labelKey != null) Label(button.transform, "Label", labelKey);
            return button;
        }

        private static GameObject Prefab(GameObject root)
        {
            Scene.Roots.Remove(root);
            Scene.Prefabs.Add(root);
            return root;
        }
    }
}
