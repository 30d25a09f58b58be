/*
 * Opens the settings screen and checks how it responds to a controller and to the pointer. This
 * covers tab and page actions, the apply and reset actions, the controller glyphs, and the
 * description box for the hovered or selected row. OnScreen turns a part's rect into world-space
 * corners, so parts under different parents can be compared. Box is the screen's last child, the
 * box holding the description.
 */
using SSSGame.UI;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace AskaSettingsPlus.Tests
{
    // Sections, the controller's actions and glyphs, and the row descriptions.
    public class ScreenTests
    {
        private static Rect OnScreen(Transform part)
        {
            // Both corners go through TransformPoint, so scale and parent offsets are included and
            // any two parts compare directly.
            var rect = (RectTransform)part;
            Vector2 min = rect.TransformPoint(rect.rect.min), max = rect.TransformPoint(rect.rect.max);
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        private static Transform Screen => Play.TopMenu.transform;
        private static Transform Box => Screen.GetChild(Screen.childCount - 1);
        /// <summary>
        /// Returns null while the box is hidden, so a hidden box can be told apart from an empty
        /// text.
        /// </summary>
        private static string Described => Box.gameObject.activeSelf ? Box.Find("Text (TMP)").GetComponent<TMP_Text>().text : null;
        private static Transform Button(string name) => Screen.Find("WorldSetupPage/ButtonGroup/" + name);

        [Fact]
        public void Tabs_and_the_page_action_step_through_the_sections()
        {
            Session.Open();
            Session.Do(() => Play.UseController(true));
            Session.Do(() => Play.Click("World"));
            // Under a controller, opening a tab selects its first row.
            Assert.Same(Play.Row("Winter").gameObject, EventSystem.current.currentSelectedGameObject);
            // page+ moves to the next section, Vegetation, and the World rows leave the screen;
            // page- brings them back.
            Session.Do(() => Play.Press("page+"));
            Assert.NotNull(Play.Row("Vegetable growth"));
            Assert.Null(Play.Row("Winter"));
            Session.Do(() => Play.Press("page-"));
            Assert.NotNull(Play.Row("Winter"));
            Session.Do(() => Play.Click("Villagers"));
            // Villagers is the last of the five tabs, so page+ holds there and its Hunger row is
            // still shown.
            Session.Do(() => Play.Press("page+"));
            Assert.NotNull(Play.Row("Hunger"));
        }

        [Fact]
        public void The_panel_actions_press_apply_and_reset_only_under_a_controller()
        {
            var world = Session.Open();
            Session.Do(() => Play.Click("World"));
            Session.Do(() => Play.Set("Winter", 2));
            // Without a controller the apply action does nothing and winter stays at 10 days.
            // Under a controller it applies, and reset then puts setting 10 back at level 1.
            Session.Do(() => Play.Press("apply"));
            Assert.Equal(10f, world.Weather.winterDays);
            Session.Do(() => Play.UseController(true));
            Session.Do(() => Play.Press("apply"));
            Assert.Equal(15f, world.Weather.winterDays);
            Session.Do(() => Play.Press("reset"));
            Assert.Equal(1, world.Setting(10).GetSelectedLevel());
        }

        [Fact]
        public void The_glyphs_show_beside_the_buttons_and_outer_tabs_under_a_controller()
        {
            Session.Open();
            var glyphs = Screen.GetComponentsInChildren<GlyphDisplayComponent>(true);
            // Four glyphs are built but stay inactive until a controller is in use.
            Assert.Equal(4, glyphs.Length);
            Assert.All(glyphs, g => Assert.False(g.gameObject.activeSelf));
            Session.Do(() => Play.UseController(true));
            Assert.All(glyphs, g => Assert.True(g.gameObject.activeSelf));
            var tabs = Screen.Find("WorldSetupPage/SectionStrip");
            // Glyph 0 sits left of Apply, glyph 1 left of Reset, and glyph 2 left of the strip's
            // child 1. Glyph 3 sits right of the strip's last child and shows the page navigation
            // action.
            Assert.True(OnScreen(glyphs[0].transform).xMax <= OnScreen(Button("ButtonApply")).xMin);
            Assert.True(OnScreen(glyphs[1].transform).xMax <= OnScreen(Button("ButtonReset")).xMin);
            Assert.True(OnScreen(glyphs[2].transform).xMax <= OnScreen(tabs.GetChild(1)).xMin);
            Assert.True(OnScreen(glyphs[3].transform).xMin >= OnScreen(tabs.GetChild(tabs.childCount - 1)).xMax);
            Assert.Equal("[PageNavigation]", glyphs[3].GetComponentInChildren<TMP_Text>().text);
            Session.Do(() => Play.UseController(false));
            Assert.All(glyphs, g => Assert.False(g.gameObject.activeSelf));
        }

        [Fact]
        public void The_row_under_the_pointer_is_described_beside_it()
        {
            Session.Open();
            Session.Do(() => Play.Hover("Raids"));
            Assert.Equal("How the raids of this world is set.\n\nTakes effect at once.", Described);
            var box = OnScreen(Box);
            // The box opens 16 units right of and 16 units below the pointer, compared to one
            // decimal place.
            Assert.Equal(Input.mousePosition.x + 16f, box.xMin, 1);
            Assert.Equal(Input.mousePosition.y - 16f, box.yMax, 1);
            Session.Do(() => Play.Hover("Costs"));
            Assert.StartsWith("How the costs of building", Described);
            // With no row under the pointer the box hides again.
            Session.Do(() => Play.Hover(null));
            Assert.Null(Described);
        }

        [Fact]
        public void The_selected_row_is_described_beside_the_controls_or_else_beside_the_buttons()
        {
            var world = Session.Open();
            Session.Do(() => Play.UseController(true));
            Session.Do(() => Play.Click("Start conditions"));
            Session.Do(() => Play.Select("Health"));
            Assert.Equal("How the health of this world is set.\n\nTakes effect after the world reloads.", Described);
            // Under a controller the box opens 8 units right of the setup page, with its top level
            // with the selected row.
            Assert.Equal(OnScreen(Screen.Find("WorldSetupPage")).xMax + 8f, OnScreen(Box).xMin, 1);
            Assert.Equal(OnScreen(Play.Row("Health").transform).yMax, OnScreen(Box).yMax, 1);
            Session.Do(() => Play.Select("Woodcutting"));
            // A row that moves proficiency gets a longer effect line than a plain at-once row.
            Assert.Equal("How the woodcutting bonus of this world is set.\n\n" +
                "Takes effect at once: each character's proficiency moves by the change of this bonus.", Described);
            // Leaving controller mode hides the box.
            Session.Do(() => Play.UseController(false));
            Assert.Null(Described);

            // Back leaves the screen so the setup page's TooltipDetails can be resized to 300 by
            // 80 before it reopens. The box then sits 8 units right of Apply, with its bottom
            // level with Back.
            Session.Do(() => Play.Click("Back"));
            ((RectTransform)world.SetupPage.transform.Find("TooltipDetails")).sizeDelta = new Vector2(300f, 80f);
            Session.Do(() => Play.Click("Settings Plus"));
            Session.Do(() => Play.UseController(true));
            Session.Do(() => Play.Select("Raids"));
            Assert.StartsWith("How the raids", Described);
            Assert.Equal(OnScreen(Button("ButtonApply")).xMax + 8f, OnScreen(Box).xMin, 1);
            Assert.Equal(OnScreen(Button("ButtonBack")).yMin, OnScreen(Box).yMin, 1);
        }
    }
}
