/*
 * Drives the settings screen through Session and Play, then checks what Apply, Reset and Back
 * leave behind on the rows and in the loaded world. Each test opens a fresh world with
 * Session.Open and changes rows through Change. It then reads the world's weather, costs, setting
 * levels and character attributes directly rather than through the screen. A changed row is
 * recognised by the colour of the setup page's category title, and a row that matches the applied
 * value by white.
 */
using System.Linq;
using SSSGame;
using StandIn;
using TMPro;
using UnityEngine;
using Xunit;

namespace AskaSettingsPlus.Tests
{
    // Changing, applying, resetting and backing out, and what the running world does with it.
    public class ApplyTests
    {
        /// <summary>
        /// Reference colour for a changed row: the text colour of the setup page's category title.
        /// It is read from the world on each call, so no colour is fixed in the tests.
        /// </summary>
        private static Color Marker(World world) =>
            world.SetupPage.transform.Find("PageArea/CategoryHeader/TitleDiv/TitleText").GetComponent<TMP_Text>().color;

        private static Color ValueColor(string setting) => Play.Row(setting).stepper.ValueText.color;

        /// <summary>
        /// The status note on whichever menu is on top, which after Apply is the settings screen
        /// itself.
        /// </summary>
        private static string Note() => Play.Plain(Play.TopMenu.transform.Find("Note").GetComponent<TMP_Text>());

        private static float Attribute(Character character, int id) => character.GetAttributeManager().GetAttribute(id).GetValue();

        /// <summary>
        /// The tab is clicked first because Play.Set only reaches rows of the section now shown.
        /// The assertion fails the test whenever Set returns false.
        /// </summary>
        private static void Change(string tab, string setting, int level)
        {
            Session.Do(() => Play.Click(tab));
            Session.Do(() => Assert.True(Play.Set(setting, level)));
        }

        [Fact]
        public void A_changed_value_wears_the_marker_until_it_is_back()
        {
            var world = Session.Open();
            // Level 2 differs from the applied level, so the value wears the marker. Going back to
            // level 1 clears it, so the marker follows the applied value and not whether the row
            // was touched.
            Change("World", "Winter", 2);
            Assert.Equal(Marker(world), ValueColor("Winter"));
            Change("World", "Winter", 1);
            Assert.Equal(Color.white, ValueColor("Winter"));
        }

        [Fact]
        public void Apply_puts_weather_and_costs_into_the_running_world()
        {
            var world = Session.Open();
            Change("World", "Winter", 2);
            Change("Difficulty settings", "Costs", 2);
            Session.Do(() => Play.Click("Apply"));
            // Winter at level 2 gives 15 winter days, and Costs at level 2 turns the two items
            // into 15 and 60. After Apply the Costs row is white again because its value now
            // matches the applied one.
            Assert.Equal(15f, world.Weather.winterDays);
            Assert.Equal(new[] { 15f, 60f }, world.Costs.items.Select(i => i.cost));
            Assert.Equal("The changes were applied.", Note());
            Assert.Equal(Color.white, ValueColor("Costs"));
        }

        [Fact]
        public void A_reload_setting_waits_and_the_note_names_it()
        {
            var world = Session.Open();
            Change("Start conditions", "Health", 2);
            Session.Do(() => Play.Click("Apply"));
            // Health waits for a reload: Apply names it on a second line of the note and leaves
            // attribute 1 of the player at 100.
            Assert.Equal("The changes were applied.\nWaiting for a world reload: Health", Note());
            Assert.Equal(100f, Attribute(world.PlayerCharacter, 1));
        }

        [Fact]
        public void Apply_moves_proficiencies_by_the_bonus_change_and_sets_affinities()
        {
            var world = Session.Open();
            Change("Start conditions", "Woodcutting", 2);
            Change("Start conditions", "Hunting", 2);
            Change("Villagers", "Farming bonus", 0);
            Session.Do(() => Play.Click("Apply"));
            // Woodcutting moves attribute 301 by the change of its bonus instead of setting it.
            // Hunting writes its new value 2 to attribute 400 as it is.
            Assert.Equal(17f, Attribute(world.PlayerCharacter, 301));
            Assert.Equal(2f, Attribute(world.PlayerCharacter, 400));
            var (ada, bo) = (world.Villagers[0], world.Villagers[1]);
            // Lowering Farming bonus moves attribute 302 from each villager's own value, so Ada
            // and Bo end at 15 and 10. Their highest proficiencies, 301 and 302, are checked
            // afterwards.
            Assert.Equal(new[] { 15f, 10f }, new[] { Attribute(ada, 302), Attribute(bo, 302) });
            Assert.Equal(301, ada.HighestProficiency.id);
            Assert.Equal(302, bo.HighestProficiency.id);
        }

        [Fact]
        public void Reset_returns_the_rows_and_children_to_defaults_and_applies_nothing()
        {
            // The world loads with setting 3 at level 2, so Reset can be seen going to the
            // defaults and not to the loaded levels.
            var world = Session.Open(loaded => loaded.Setting(3).SelectLevel(2));
            Change("World", "Winter", 2);
            Session.Do(() => Play.Click("Apply"));
            Session.Do(() => Play.Click("Reset"));
            // Reset brings settings 3 and 10 to level 1 and the Winter row back to 10. The applied
            // level was 2, so the row now differs from it and wears the marker. The 15 winter days
            // from Apply stay, since Reset applies nothing.
            Assert.Equal(new[] { 1, 1 }, new[] { 3, 10 }.Select(id => world.Setting(id).GetSelectedLevel()));
            Assert.Equal("10", Play.Row("Winter").stepper.ValueText.text);
            Assert.Equal(Marker(world), ValueColor("Winter"));
            Assert.Equal(15f, world.Weather.winterDays);
        }

        [Fact]
        public void Back_closes_at_once_when_nothing_changed()
        {
            var world = Session.Open();
            Session.Do(() => Play.Click("Back"));
            // With nothing changed, Back returns straight to the pause menu and no dialog opens.
            Assert.Same(world.Pause, Play.TopMenu);
        }

        [Fact]
        public void Back_asks_once_then_discards_or_applies()
        {
            var world = Session.Open();
            Change("World", "Winter", 2);
            // The second Back lands while the dialog is already open. Assert.Single checks that it
            // did not open another ConfirmActionMenu.
            Session.Do(() => Play.Click("Back"));
            Session.Do(() => Play.Click("Back"));
            var dialog = Play.TopMenu;
            Assert.Equal("ConfirmMenu(Clone)", dialog.name);
            Assert.Single(world.Menus.Opened.OfType<SSSGame.UI.ConfirmActionMenu>());
            Assert.Equal(new[] { "Apply the changed settings before leaving?", "Apply", "Discard" },
                dialog.GetComponentsInChildren<TMP_Text>().Select(Play.Plain).Where(t => t.Length > 0));
            // Discard returns to the pause menu and leaves setting 10 at its applied level 1.
            Session.Do(() => Play.Click("Discard"));
            Assert.Same(world.Pause, Play.TopMenu);
            Assert.Equal(1, world.Setting(10).GetSelectedLevel());

            Session.Do(() => Play.Click("Settings Plus"));
            // In the second round Winter goes to level 0 and the screen is left through Play.Back
            // instead of the button. Choosing Apply in the dialog then writes 5 winter days before
            // the screen closes.
            Change("World", "Winter", 0);
            Session.Do(Play.Back);
            Session.Do(() => Play.Click("Apply"));
            Assert.Same(world.Pause, Play.TopMenu);
            Assert.Equal(5f, world.Weather.winterDays);
        }

        [Fact]
        public void Discard_restores_a_parent_before_its_children()
        {
            // Setting 3 is loaded at level 2 and only Raids changes. After Discard, setting 2 is
            // back at 1 and setting 3 keeps its level 2, the outcome the test name ties to the
            // parent being restored first.
            var world = Session.Open(loaded => loaded.Setting(3).SelectLevel(2));
            Change("Difficulty settings", "Raids", 0);
            Session.Do(() => Play.Click("Back"));
            Session.Do(() => Play.Click("Discard"));
            Assert.Equal(new[] { 1, 2 }, new[] { 2, 3 }.Select(id => world.Setting(id).GetSelectedLevel()));
        }

        [Fact]
        public void Costs_stay_untouched_when_their_level_did_not_move()
        {
            var world = Session.Open();
            // Item 0 is set to 99 by hand, and only Winter changes. The 99 surviving Apply shows
            // that costs are written only when the Costs level moved.
            world.Costs.items[0].cost = 99f;
            Change("World", "Winter", 2);
            Session.Do(() => Play.Click("Apply"));
            Assert.Equal(99f, world.Costs.items[0].cost);
        }

        [Fact]
        public void A_proficiency_without_a_recorded_value_is_skipped()
        {
            var world = Session.Open();
            // The newcomer shares villager 0's baseStats but joins after the screen opened, so no
            // earlier value of attribute 302 is recorded for it. Apply leaves its 30 alone while
            // villager 0 moves to 25.
            var sheet = new CharacterDataSheet { baseStats = world.Villagers[0].dataSheet.baseStats };
            var newcomer = new GameObject("Villager Cy").AddComponent<Villager>();
            newcomer.dataSheet = sheet;
            newcomer.gameObject.AddComponent<SandSailorStudio.Attributes.AttributeManager>().attributes.Add(
                new SandSailorStudio.Attributes.Attribute { id = 302, baseValue = 30f });
            Object.FindObjectOfType<PopulationManager>().Villagers.Add(newcomer);
            Change("Villagers", "Farming bonus", 2);
            Session.Do(() => Play.Click("Apply"));
            Assert.Equal(30f, Attribute(newcomer, 302));
            Assert.Equal(25f, Attribute(world.Villagers[0], 302));
        }
    }
}
