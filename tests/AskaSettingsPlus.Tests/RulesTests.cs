using AskaSettingsPlus.Core;
using AskaShared.Game;
using AskaShared.UI;
using SandSailorStudio.Localization;
using SandSailorStudio.WorldGen;
using UnityEngine;
using Xunit;

namespace AskaSettingsPlus.Tests
{
    public class RulesTests
    {
        private const string AtOnce = "Takes effect at once.";
        private const string AfterReload = "Takes effect after the world reloads.";
        private const string ProficiencyLine = "Takes effect at once: each character's proficiency moves by the change of this bonus.";

        [Fact]
        public void CharacterWrite_WritesAffinityAsIs_AndMovesProficiencyByTheChange()
        {
            Assert.Equal(1.5f, CharacterWrite.ForAffinity(1.5f, 1f));
            Assert.Null(CharacterWrite.ForAffinity(1f, 1f));
            Assert.Equal(13f, CharacterWrite.ForProficiency(1f, 4f, 10f));
            Assert.Equal(-1f, CharacterWrite.ForProficiency(2f, 0f, 1f));
            Assert.Null(CharacterWrite.ForProficiency(2f, 2f, 10f));
        }

        [Fact]
        public void SectionStep_MovesToTheNeighbour_HeldAtBothEnds()
        {
            Assert.Equal(2, SectionStep.Next(3, 1, 1));
            Assert.Equal(0, SectionStep.Next(3, 1, -1));
            Assert.Equal(2, SectionStep.Next(3, 2, 1));
            Assert.Equal(0, SectionStep.Next(3, 0, -1));
        }

        [Fact]
        public void EffectTimings_OnlyPlayerStatsAndVillagerSurvivalWaitForReload()
        {
            Assert.Equal(EffectTiming.WorldReload, EffectTimings.Of("custom.player.stats"));
            Assert.Equal(EffectTiming.WorldReload, EffectTimings.Of("custom.villager.survival"));
            Assert.Equal(EffectTiming.AtOnce, EffectTimings.Of("custom.weather"));
            Assert.Equal(EffectTiming.AtOnce, EffectTimings.Of("no.such.category"));
        }

        [Fact]
        public void RowMarker_AppendsTheTimingLineOfTheCategory()
        {
            Session.Start();
            string Marked(string category, string description)
            {
                var row = new SettingRow
                {
                    Rect = new GameObject("row").AddComponent<RectTransform>(),
                    Description = description,
                };
                RowMarker.Mark(row, category, Color.white);
                Assert.Null(row.NameMarker);
                return row.Description;
            }

            Assert.Equal("About\n\n" + AtOnce, Marked("custom.weather", "About"));
            Assert.Equal("About\n\n" + AfterReload, Marked("custom.villager.survival", "About"));
            Assert.Equal("About\n\n" + ProficiencyLine, Marked("custom.player.proficiencies", "About"));
            Assert.Equal(ProficiencyLine, Marked("custom.villager.proficiencies", ""));
        }

        [Fact]
        public void SettingsPanel_ShowsAllowListedSectionsAndCategories()
        {
            Assert.True(SettingsPanel.IsSectionAllowed("custom.world"));
            Assert.True(SettingsPanel.IsSectionAllowed("custom.start.villagers.proficiencies"));
            Assert.False(SettingsPanel.IsSectionAllowed("custom.start.villagers"));
            Assert.False(SettingsPanel.IsSectionAllowed("custom.start.items"));
            Assert.False(SettingsPanel.IsSectionAllowed("custom.unknown"));

            WorldCustomizationCategory Category(string key, bool hidden = false) =>
                new WorldCustomizationCategory { titleKey = key, isHidden = hidden };
            Assert.False(SettingsPanel.ShouldShowCategory("custom.difficulty", null));
            Assert.False(SettingsPanel.ShouldShowCategory("custom.difficulty", Category("custom.raids", true)));
            Assert.False(SettingsPanel.ShouldShowCategory("custom.world", Category("custom.weather", true)));
            Assert.True(SettingsPanel.ShouldShowCategory("custom.world", Category("custom.weather")));
            Assert.False(SettingsPanel.ShouldShowCategory("custom.world", Category("custom.terrain")));
            Assert.True(SettingsPanel.ShouldShowCategory("custom.difficulty", Category("custom.raids")));

            Assert.True(SettingsPanel.IsDeniedKnob("worldcustomization.mi_difficulty_weather_startseason"));
            Assert.False(SettingsPanel.IsDeniedKnob("worldcustomization.mi_difficulty_weather_startseason.israndom"));
        }

        [Fact]
        public void SettingsPanel_BlockedReasonFollowsTheSessionRole()
        {
            var world = Session.Start();
            Assert.Null(SettingsPanel.BlockedReasonKey());
            world.SetRole("client");
            Assert.Equal("reason.not_host", SettingsPanel.BlockedReasonKey());
            world.SetRole("none");
            Assert.Equal("reason.no_world", SettingsPanel.BlockedReasonKey());
        }

        [Fact]
        public void KitText_ShowsTheLanguage_ElseEnglish()
        {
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
            Assert.Contains("'reason.no_world' has no french text", Session.Logged(() => first = ModStrings.Get("reason.no_world")));
            Assert.Equal("No world is loaded.", first);
            Assert.Empty(Session.Logged(() => ModStrings.Get("reason.no_world")));

            Assert.Contains("[Warning:Settings Plus]", Session.Logged(() => first = ModStrings.Get("rules.no.such.key")));
            Assert.Equal("rules.no.such.key", first);
            Assert.Empty(Session.Logged(() => ModStrings.Get("rules.no.such.key")));

            world.Texts.SystemLanguage = Language.english;
            Assert.Equal("rules.7", ModStrings.Get("rules.{0}", 7));
        }
    }
}
