/*
 * Checks the rules behind the screen with plain values. These cover how character attributes are
 * written, how section paging stops at the ends, and which sections, categories and knobs the
 * panel lets through. They also cover how KitText and ModStrings pick a language. Only the
 * ModStrings test starts a world, which it needs for the game's language and the log.
 */
using AskaSettingsPlus.Core;
using AskaShared.Game;
using AskaShared.UI;
using SandSailorStudio.Localization;
using SandSailorStudio.WorldGen;
using Xunit;

namespace AskaSettingsPlus.Tests
{
    public class RulesTests
    {
        [Fact]
        public void CharacterWrite_WritesAffinityAsIs_AndMovesProficiencyByTheChange()
        {
            // ForAffinity returns the new value when it differs from the old one and null when
            // not. ForProficiency adds the change to the current value, so 10 + (4 - 1) = 13, and
            // gives null when old and new are equal.
            Assert.Equal(1.5f, CharacterWrite.ForAffinity(1.5f, 1f));
            Assert.Null(CharacterWrite.ForAffinity(1f, 1f));
            Assert.Equal(13f, CharacterWrite.ForProficiency(1f, 4f, 10f));
            Assert.Null(CharacterWrite.ForProficiency(2f, 2f, 10f));
        }

        [Fact]
        public void SectionStep_MovesToTheNeighbour_HeldAtBothEnds()
        {
            // With 3 sections, 0 forward goes to 1, but 2 forward and 0 backward stay where they
            // are.
            Assert.Equal(1, SectionStep.Next(3, 0, 1));
            Assert.Equal(2, SectionStep.Next(3, 2, 1));
            Assert.Equal(0, SectionStep.Next(3, 0, -1));
        }

        [Fact]
        public void SettingsPanel_ShowsAllowListedSectionsAndCategories()
        {
            Assert.True(SettingsPanel.IsSectionAllowed("custom.world"));
            Assert.False(SettingsPanel.IsSectionAllowed("custom.start.villagers"));

            WorldCustomizationCategory Category(string key, bool hidden = false) =>
                new WorldCustomizationCategory { titleKey = key, isHidden = hidden };
            // A missing or hidden category is never shown, and weather shows under the world
            // section while terrain does not.
            Assert.False(SettingsPanel.ShouldShowCategory("custom.difficulty", null));
            Assert.False(SettingsPanel.ShouldShowCategory("custom.difficulty", Category("custom.raids", true)));
            Assert.True(SettingsPanel.ShouldShowCategory("custom.world", Category("custom.weather")));
            Assert.False(SettingsPanel.ShouldShowCategory("custom.world", Category("custom.terrain")));
            Assert.True(SettingsPanel.ShouldShowCategory("custom.difficulty", Category("custom.raids")));

            // Only the exact knob key is denied; the same key with .israndom appended passes.
            Assert.True(SettingsPanel.IsDeniedKnob("worldcustomization.mi_difficulty_weather_startseason"));
            Assert.False(SettingsPanel.IsDeniedKnob("worldcustomization.mi_difficulty_weather_startseason.israndom"));
        }

        [Fact]
        public void KitText_ShowsTheLanguage_ElseEnglish()
        {
            // German has an empty reload note, which falls back to English just like the missing
            // french text. Its {0} takes the names joined by a comma and a space.
            var text = KitText.Parse(
                "{\"applied\":{\"english\":\"Done\",\"german\":\"Fertig\"}," +
                "\"world_reload_note\":{\"english\":\"Waiting: {0}\",\"german\":\"\"}}");

            Assert.Equal("Fertig", text.Applied("german"));
            Assert.Equal("Done", text.Applied("french"));
            Assert.Equal("Waiting: Winter, Storms", text.WorldReloadNote("german", new[] { "Winter", "Storms" }));
        }

        [Fact]
        public void ModStrings_ShowsTheLanguage_ElseEnglishWarnedOnce_ElseTheKey()
        {
            var world = Session.Start();
            world.Texts.SystemLanguage = Language.german;
            Assert.Equal("Es ist keine Welt geladen.", ModStrings.Get("reason.no_world"));

            world.Texts.SystemLanguage = Language.french;
            string first = null;
            // French has no text, so the English one comes back with a warning, and a second
            // lookup logs nothing.
            Assert.Contains("'reason.no_world' has no french text", Session.Logged(() => first = ModStrings.Get("reason.no_world")));
            Assert.Equal("No world is loaded.", first);
            Assert.Empty(Session.Logged(() => ModStrings.Get("reason.no_world")));

            // An unknown key warns once and is itself returned.
            Assert.Contains("[Warning:Settings Plus]", Session.Logged(() => first = ModStrings.Get("rules.no.such.key")));
            Assert.Equal("rules.no.such.key", first);
            Assert.Empty(Session.Logged(() => ModStrings.Get("rules.no.such.key")));

            world.Texts.SystemLanguage = Language.english;
            // Arguments are formatted into the result: rules.{0} with 7 gives rules.7.
            Assert.Equal("rules.7", ModStrings.Get("rules.{0}", 7));
        }
    }
}
