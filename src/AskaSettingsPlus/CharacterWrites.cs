using System.Collections.Generic;
using System.Diagnostics;
using SandSailorStudio.Attributes;
using SandSailorStudio.WorldGen;
using SSSGame;
using UnityEngine;

namespace AskaSettingsPlus
{
    // The character path: one walk over the characters that could be around to share the
    // effect, writing the affinity / proficiency values of every catalog setting this save
    // changed.
    //
    // The values enter the LIVE `Attributes` components through `Attribute.SetValue`, so they
    // persist wherever the game's own code saves attributes.
    internal static class CharacterWrites
    {
        private const string Tag = "[SettingsPlus]";

        // The proficiency attributes run [300, 316].
        const int FirstProficiency = 300;
        const int LastProficiency = 316;

        static PlayerManager _players;
        static PopulationManager _population;

        static readonly HashSet<string> AffinityCategories = new() { "custom.player.affinities", "custom.villager.affinities" };
        static readonly HashSet<string> ProficiencyCategories = new() { "custom.player.proficiencies", "custom.villager.proficiencies" };

        // The value each data sheet PRESENTED before this effect wrote one, keyed by
        // (data sheet, customization). A proficiency write works from this presented value
        // (see `BaseStats.Value`), so it is recorded while the choices are still live.
        static readonly Dictionary<(int sheet, int id), float> RecordedValues = new();

        internal static bool IsProficiency(string categoryKey) => ProficiencyCategories.Contains(categoryKey);

        /// Reads each data sheet's PRESENTED value (`BaseStats.Value`) while the live choices still
        /// exist. One read per data sheet instance, shared across the characters using it.
        internal static void RecordValues()
        {
            var watch = Stopwatch.StartNew();
            // Cleared first so a sheet dropped since the last call cannot leave a stale presented
            // value behind.
            RecordedValues.Clear();
            var recordedSheets = new HashSet<int>();
            foreach (var character in ReachableCharacters()) {
                try {
                    var sheet = character.dataSheet;
                    var baseStats = sheet != null ? sheet.baseStats : null;
                    // HashSet.Add returns false for a sheet already seen, so characters sharing
                    // one data sheet cost a single read.
                    if (baseStats == null || !recordedSheets.Add(sheet.GetInstanceID())) continue;
                    for (int i = 0; i < baseStats.Length; i++) {
                        var row = baseStats[i];
                        if (row == null || row.customizationSelector == null) continue;
                        // Keyed by instance id plus customization id, so the same customization on
                        // two sheets is kept apart.
                        RecordedValues[(sheet.GetInstanceID(), row.customizationSelector.id)] = row.Value;
                    }
                } catch (System.Exception exception) {
                    Plugin.Log.LogError($"{Tag} characters: recording a data sheet threw: {exception}");
                }
            }

            if (Plugin.DebugLogging) Plugin.Log.LogInfo($"{Tag} characters: {RecordedValues.Count} value(s) recorded from {recordedSheets.Count} data sheet(s) in {watch.Elapsed.TotalMilliseconds:0.0} ms.");
        }

        /// Applies the just-saved changes to the live characters' attributes.
        internal static void Apply(List<(WorldCustomizationSelector selector, string categoryKey)> changes)
        {
            var affinities = new HashSet<int>();
            var proficiencies = new HashSet<int>();
            foreach (var change in changes) {
                if (AffinityCategories.Contains(change.categoryKey)) affinities.Add(change.selector.id);
                else if (ProficiencyCategories.Contains(change.categoryKey)) proficiencies.Add(change.selector.id);
            }
            // Changes in any other category, such as the reload-timed ones, never reach the
            // character walk.
            if (affinities.Count == 0 && proficiencies.Count == 0) return;

            var watch = Stopwatch.StartNew();
            int written = 0;
            foreach (var character in ReachableCharacters()) {
                // A throwing character is logged and the walk carries on, so one bad villager does
                // not block the others.
                try { written += Write(character, affinities, proficiencies); }
                catch (System.Exception exception) { Plugin.Log.LogError($"{Tag} characters: write threw for one character: {exception}"); }
            }

            if (Plugin.DebugLogging) Plugin.Log.LogInfo($"{Tag} characters: {written} value(s) written for {affinities.Count + proficiencies.Count} changed setting(s) in {watch.Elapsed.TotalMilliseconds:0.0} ms.");
        }

        // THE CHARACTERS THAT COULD BE AROUND: the local player plus every villager the
        // population manager is tracking right now.
        static List<Character> ReachableCharacters()
        {
            var characters = new List<Character>();
            try {
                // The managers are found once and cached; a null result is looked up again on the
                // next call.
                if (_players == null) _players = Object.FindObjectOfType<PlayerManager>();
                var player = _players != null ? _players.LocalPlayer : null;
                if (player != null && player.playerCharacter != null) characters.Add(player.playerCharacter);

                if (_population == null) _population = Object.FindObjectOfType<PopulationManager>();
                var villagers = _population != null ? _population.GetAllVillagers() : null;
                for (int i = 0; villagers != null && i < villagers.Count; i++) {
                    if (villagers[i] != null) characters.Add(villagers[i]);
                }
            } catch (System.Exception exception) {
                Plugin.Log.LogError($"{Tag} characters: listing threw: {exception}");
            }
            return characters;
        }

        /// <summary>
        /// Returns how many attributes it wrote for this character; zero when the sheet, its stats
        /// or the attribute manager are missing.
        /// </summary>
        static int Write(Character character, HashSet<int> affinities, HashSet<int> proficiencies)
        {
            var sheet = character.dataSheet;
            var attributes = character.GetAttributeManager();
            var stats = sheet != null ? sheet.baseStats : null;
            if (stats == null || attributes == null) return 0;

            int written = 0;
            bool proficiencyDecreased = false;
            for (int i = 0; i < stats.Length; i++) {
                var row = stats[i];
                var selector = row != null ? row.customizationSelector : null;
                if (selector == null || row.baseStat == null) continue;
                bool isAffinity = affinities.Contains(selector.id);
                if (!isAffinity && !proficiencies.Contains(selector.id)) continue;

                var attribute = attributes.GetAttribute(row.baseStat.attributeId);
                if (attribute == null) continue;

                // The base value is read before the write so the debug log and the decrease check
                // compare against it.
                float before = attribute.baseValue;
                float? value;
                if (isAffinity) {
                    // An affinity's presented value equals its attribute, so the raw value is
                    // also the bonus.
                    value = AskaSettingsPlus.Core.CharacterWrite.ForAffinity(row.Value, before);
                } else {
                    // A proficiency WITHOUT a recorded presentation value is skipped rather than
                    // applying the raw value as a bonus.
                    if (!RecordedValues.TryGetValue((sheet.GetInstanceID(), selector.id), out float presentedBefore)) continue;
                    value = AskaSettingsPlus.Core.CharacterWrite.ForProficiency(presentedBefore, row.Value, before);
                }
                // A null from the Core helper means no write for this row, and it does not count
                // toward written.
                if (value == null) continue;

                attribute.SetValue(value.Value);
                written++;
                // Only proficiency rows whose new value falls below the old base value set the
                // flag; affinities never do.
                proficiencyDecreased |= !isAffinity && value.Value < before;
                if (Plugin.DebugLogging) Plugin.Log.LogInfo($"{Tag} characters: '{character.GetName()}' attribute {attribute.id}: {before} -> {value.Value}.");
            }

            // Only a proficiency decrease re-checks the villager's stored highest proficiency.
            if (proficiencyDecreased) RepickHighestProficiency(character, attributes);
            return written;
        }

        // Highest current proficiency attribute (strict > keeps the FIRST id on a tie), then the
        // correction only when it exceeds the stored value.
        static void RepickHighestProficiency(Character character, AttributeManager attributes)
        {
            // Non-villagers and villagers without a stored highest proficiency are left alone.
            var villager = character.TryCast<Villager>();
            var stored = villager != null ? villager.HighestProficiency : null;
            if (stored == null) return;

            SandSailorStudio.Attributes.Attribute best = null;
            for (int id = FirstProficiency; id <= LastProficiency; id++) {
                var attribute = attributes.GetAttribute(id);
                if (attribute != null && (best == null || attribute.GetValue() > best.GetValue())) best = attribute;
            }

            // Only a strictly higher value is reported, so an equal or lower best never replaces
            // the stored proficiency.
            if (best != null && best.GetValue() > stored.GetValue()) villager._OnProficiencyLevelChanged(best.id, best.GetValue());
        }
    }
}
