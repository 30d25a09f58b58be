/*
 * Checks the shared kit pieces the mod builds on. These are ForgeLink, which opens the settings
 * screen only for a host, the screen's German and English texts, and
 * LocalPlayerTool.AttachOnSpawn. They also include the KitScrollPage and KitFieldFrame builders
 * and KitNote's growing label. Most tests start a world with Session.Start and then call the kit
 * directly, so each piece is exercised apart from the pause-menu entry. Layout checks read
 * RectTransform sizes and offsets right after each call.
 */
using AskaShared.Game;
using AskaShared.UI;
using BepInEx.Logging;
using SandSailorStudio.Localization;
using SandSailorStudio.UI;
using SSSGame.UI;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AskaSettingsPlus.Tests
{
    public class KitTests
    {
        /// <summary>
        /// One log source is shared by every AttachOnSpawn call in this class.
        /// </summary>
        private static readonly ManualLogSource Log = new ManualLogSource("test");

        [Fact]
        public void ForgeLink_AsHost_OpensTheScreen()
        {
            Session.Start();
            // As host no blocked reason is given, and Open puts the screen named
            // SettingsPlus_Screen on top of the pause menu.
            Assert.Null(ForgeLink.GetBlockedReason());
            Session.Do(Play.Pause);
            Session.Do(ForgeLink.Open);
            Assert.Equal("SettingsPlus_Screen", Play.TopMenu.gameObject.name);
        }

        [Fact]
        public void ForgeLink_NotHost_GivesTheLocalizedReason_AndOpensNothing()
        {
            var world = Session.Start();
            // The reason is looked up in the game's language at the time of the call, so switching
            // to German changes the next result.
            world.SetRole("client");
            Assert.Equal("Only the host can change the world's settings.", ForgeLink.GetBlockedReason());
            world.Texts.SystemLanguage = Language.german;
            Assert.Equal("Nur der Host kann die Einstellungen der Welt ändern.", ForgeLink.GetBlockedReason());

            Session.Do(Play.Pause);
            var pause = Play.TopMenu;
            // When blocked, Open only logs a warning under the mod's name, and the pause menu
            // stays on top.
            Assert.Contains("[Warning:Settings Plus]", Session.Logged(() => Session.Do(ForgeLink.Open)));
            Assert.Same(pause, Play.TopMenu);

            world.Texts.SystemLanguage = Language.english;
            // With role none the reason becomes the no-world text, in English again.
            world.SetRole("none");
            Assert.Equal("No world is loaded.", ForgeLink.GetBlockedReason());
        }

        [Fact]
        public void The_screens_own_texts_follow_the_game_language()
        {
            var world = Session.Start();
            world.Texts.SystemLanguage = Language.german;
            Session.Do(Play.Pause);
            Session.Do(() => Play.Click("Settings Plus"));
            // German tab and button names are clicked, so the test fails if those labels are not
            // translated. The setting name Health stays English, and only the reload suffix is
            // German.
            Session.Do(() => Play.Click("Startbedingungen"));
            Assert.Equal("Health  (nach Neuladen)", Play.Plain(Play.Row("Health").nameLabel));
            Session.Do(() => Play.Set("Health", 2));
            Session.Do(() => Play.Click("Übernehmen"));
            Assert.Equal("Die Änderungen wurden übernommen.\nWartet auf ein Neuladen der Welt: Health",
                Play.Plain(Play.TopMenu.transform.Find("Note").GetComponent<TMP_Text>()));
            // Health was applied at 2, so setting it to 0 leaves a pending change. Back then opens
            // the confirm dialog, whose message is German too.
            Session.Do(() => Play.Set("Health", 0));
            Session.Do(Play.Back);
            Assert.Equal("Die geänderten Einstellungen vor dem Verlassen übernehmen?",
                Play.TopMenu.GetComponent<ConfirmActionMenu>().messageText.text);
        }

        [Fact]
        public void AttachOnSpawn_AttachesToTheLocalPlayerOnce()
        {
            var world = Session.Start();
            var body = world.PlayerCharacter.transform;
            int children = body.childCount;

            // Adds a child named Kit_Probe 2 units above the player's transform, carrying both
            // given component types.
            var attached = LocalPlayerTool.AttachOnSpawn(world.PlayerCharacter, Log, "Kit_Probe", new Vector3(0f, 2f, 0f),
                typeof(UIMouseSoundEvent), typeof(GamepadScrollBehaviour));

            Assert.Same(body, attached.transform.parent);
            Assert.Equal(new Vector3(0f, 2f, 0f), attached.transform.localPosition);
            Assert.NotNull(attached.GetComponent<UIMouseSoundEvent>());
            Assert.NotNull(attached.GetComponent<GamepadScrollBehaviour>());
            // A second call with the same name returns null and adds nothing, so the child count
            // grows by exactly one.
            Assert.Null(LocalPlayerTool.AttachOnSpawn(world.PlayerCharacter, Log, "Kit_Probe", Vector3.zero, typeof(UIMouseSoundEvent)));
            Assert.Equal(children + 1, body.childCount);
        }

        [Fact]
        public void AttachOnSpawn_OtherSpawnsOrNoName_AttachNothing()
        {
            var world = Session.Start();
            var villager = world.Villagers[0];
            // A villager is not the local player, so nothing is attached and no child of that name
            // appears.
            Assert.Null(LocalPlayerTool.AttachOnSpawn(villager, Log, "Kit_Probe", Vector3.zero));
            Assert.Null(villager.transform.Find("Kit_Probe"));

            var player = world.PlayerCharacter;
            int children = player.transform.childCount;
            // An empty name gives null, and so does the same player once its localAuthorityMask is
            // 2. In both cases the child count stays unchanged.
            Assert.Null(LocalPlayerTool.AttachOnSpawn(player, Log, "", Vector3.zero));
            player.localAuthorityMask = 2;
            Assert.Null(LocalPlayerTool.AttachOnSpawn(player, Log, "Kit_Probe", Vector3.zero));
            Assert.Equal(children, player.transform.childCount);
        }

        [Fact]
        public void ScrollPage_IsAnEmptyFittedStack_AndFieldFrameTintsByState()
        {
            var world = Session.Start();
            // The copy of the setup page's scroll layout has its content fitter set to
            // Unconstrained and two rows added. This shows that Build carries over neither of
            // them.
            var source = Object.Instantiate(world.SetupPage.transform.Find("PageArea/ScrollLayout").gameObject);
            var sourceContent = source.GetComponent<ScrollRect>().content;
            sourceContent.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            new GameObject("Row A").AddComponent<RectTransform>().SetParent(sourceContent, false);
            new GameObject("Row B").AddComponent<RectTransform>().SetParent(sourceContent, false);
            var parent = new GameObject("Parent").AddComponent<RectTransform>();

            // Build puts the page under parent with empty content, while the source keeps its two
            // rows. The content stacks children, controlling their height without expanding them,
            // at 0 spacing. Its fitter is back at PreferredSize, and the page has no
            // GamepadScrollBehaviour.
            var page = KitScrollPage.Build(source.transform, parent);

            Assert.Same(parent, page.transform.parent);
            Assert.Equal(0, page.content.childCount);
            Assert.Equal(2, sourceContent.childCount);
            var stack = page.content.GetComponent<VerticalLayoutGroup>();
            Assert.True(stack.childControlHeight && !stack.childForceExpandHeight);
            Assert.Equal(0f, stack.spacing);
            Assert.Equal(ContentSizeFitter.FitMode.PreferredSize, page.content.GetComponent<ContentSizeFitter>().verticalFit);
            Assert.Null(page.GetComponent<GamepadScrollBehaviour>());

            // The field starts with no transition and one text child. Frame adds an Image as child
            // 0 and makes it the target graphic. It switches the field to ColorTint, using
            // RestColor at rest and the focus colour when selected or pressed.
            var field = new GameObject("Field").AddComponent<TMP_InputField>();
            field.transition = Selectable.Transition.None;
            new GameObject("Text").AddComponent<TextMeshProUGUI>().transform.SetParent(field.transform, false);
            var focus = new Color(1f, 0.5f, 0f);
            KitFieldFrame.Frame(field, focus);

            var frame = field.transform.GetChild(0).GetComponent<Image>();
            Assert.NotNull(frame);
            Assert.Same(frame, field.targetGraphic);
            Assert.Equal(Selectable.Transition.ColorTint, field.transition);
            Assert.Equal(KitFieldFrame.RestColor, field.colors.normalColor);
            Assert.Equal(focus, field.colors.selectedColor);
            Assert.Equal(focus, field.colors.pressedColor);
        }

        [Fact]
        public void Note_SitsUnderItsCaption_GrowsDownAndPushesItsSibling()
        {
            Session.Start();
            var parent = new GameObject("Parent").AddComponent<RectTransform>();
            var caption = new GameObject("Caption").AddComponent<TextMeshProUGUI>();
            caption.transform.SetParent(parent, false);
            // The caption is 200 by 20 at y -10. The note goes under the same parent, 300 wide and
            // one 20-unit line tall at y -32, and Push gives it the sibling to move.
            caption.rectTransform.sizeDelta = new Vector2(200f, 20f);
            caption.rectTransform.anchoredPosition = new Vector2(0f, -10f);
            var below = new GameObject("Below").AddComponent<RectTransform>();
            below.SetParent(parent, false);
            var belowTop = below.offsetMax;

            var note = KitNote.Under(caption, 300f);
            note.Push(below);
            var rect = note.Label.rectTransform;
            Assert.Same(parent, rect.parent);
            Assert.Equal(new Vector2(0f, -32f), rect.anchoredPosition);
            Assert.Equal(new Vector2(300f, 20f), rect.sizeDelta);
            float top = rect.offsetMax.y;

            // Three lines make the note 60 tall while its top edge stays put, and the sibling
            // moves down by the 40 added. Back at one line, the height returns to 20 and the
            // sibling to its start.
            note.Show(new[] { ("One", Color.white), ("Two", Color.white), ("Three", Color.white) });
            Assert.Equal(60f, rect.sizeDelta.y);
            Assert.Equal(top, rect.offsetMax.y);
            Assert.Equal(belowTop - new Vector2(0f, 40f), below.offsetMax);

            note.Show(new[] { ("One", Color.white) });
            Assert.Equal(20f, rect.sizeDelta.y);
            Assert.Equal(top, rect.offsetMax.y);
            Assert.Equal(belowTop, below.offsetMax);
        }
    }
}
