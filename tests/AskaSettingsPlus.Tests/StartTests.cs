/*
 * Starts the plug-in and checks its load line in the log. It also checks the single Settings Plus
 * entry added to the host's pause menu and the first view of the screen that entry opens.
 * PauseButtons reads the label of every button in the pause menu's panel, in order.
 */
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine.UI;
using Xunit;

namespace AskaSettingsPlus.Tests
{
    // Loading the plug-in, its pause-menu entry, and the screen it opens.
    public class StartTests
    {
        private static string[] PauseButtons(World world) =>
            world.Pause.buttonsPanel.GetComponentsInChildren<Button>().Select(b => Play.Plain(b.GetComponentInChildren<TMP_Text>())).ToArray();

        [Fact]
        public void Loading_announces_the_plugin_without_errors()
        {
            // The start's log must hold the load line and no occurrence of Error.
            var log = Session.Logged(() => Session.Start());
            Assert.Contains("[Info   :Settings Plus] Settings Plus v1.2.0 loaded.", log);
            Assert.DoesNotContain("Error", log);
        }

        [Fact]
        public void The_pause_menu_gets_one_entry_before_save_and_save_still_saves()
        {
            var world = Session.Start();
            // The pause menu is opened twice, so a second opening must not add the entry again.
            Session.Do(Play.Pause);
            Session.Do(Play.Back);
            Session.Do(Play.Pause);
            Assert.Equal(new[] { "Resume", "Settings", "Settings Plus", "Save", "Quit" }, PauseButtons(world));
            // Save still counts one save, and opening Settings Plus adds none.
            Session.Do(() => Play.Click("Save"));
            Assert.Equal(1, world.Saves);
            Session.Do(() => Play.Click("Settings Plus"));
            Assert.Equal(1, world.Saves);
        }

        [Fact]
        public void Only_the_host_gets_the_entry()
        {
            var world = Session.Start();
            // As client the pause menu gets no Settings Plus entry.
            world.SetRole("client");
            Session.Do(Play.Pause);
            Assert.DoesNotContain("Settings Plus", PauseButtons(world));
        }

        [Fact]
        public void The_screen_shows_a_tab_a_section_and_the_first_sections_rows()
        {
            Session.Open();
            var screen = Play.TopMenu.gameObject;
            Assert.Equal("SettingsPlus_Screen", screen.name);
            var texts = screen.GetComponentsInChildren<TMP_Text>().Select(Play.Plain).ToList();
            // The first five texts are the tab names, and only the first section's two rows are
            // built.
            Assert.Equal(new[] { "Difficulty settings", "World", "Vegetation", "Start conditions", "Villagers" },
                texts.Take(5));
            var rows = screen.GetComponentsInChildren<SandSailorStudio.WorldGen.WorldCustomizationSelectorPanel>()
                .Select(r => Play.Plain(r.nameLabel));
            Assert.Equal(new[] { "Costs of building", "Raids" }, rows);
            Assert.Equal(new[] { "Apply", "Reset", "Back" },
                screen.GetComponentsInChildren<Button>().Select(b => Play.Plain(b.GetComponentInChildren<TMP_Text>())).TakeLast(3));

            Session.Do(() => Play.Click("World"));
            Assert.NotNull(Play.Row("Storms - Frequency"));
            Session.Do(() => Play.Click("Vegetation"));
            // Vegetation rows are grouped in columns named after their category key.
            Assert.Equal("Column custom.vegetables", Play.Row("Vegetable growth").transform.parent.parent.name);
            Assert.Equal("Column misc.farming", Play.Row("Farming yield").transform.parent.parent.name);
            Session.Do(() => Play.Click("Start conditions"));
            // Reload settings carry a suffix after two spaces, and the Hunting row is labelled as
            // an affinity.
            Assert.Equal("Health  (after reload)", Play.Plain(Play.Row("Health").nameLabel));
            Assert.Equal("Hunting affinity", Play.Plain(Play.Row("Hunting").nameLabel));
        }
    }
}
