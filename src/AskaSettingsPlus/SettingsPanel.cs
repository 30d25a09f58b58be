using Il2CppInterop.Runtime.Attributes;
using System;
using System.Collections.Generic;
using System.Text;
using Fusion;
using SandSailorStudio.Localization;
using SandSailorStudio.WorldGen;
using SSSGame;
using SSSGame.Weather;
using UnityEngine;

namespace AskaSettingsPlus
{
    public class SettingsPanel : MonoBehaviour
    {
        private const string Tag = "[SettingsPlus]";
        public static SettingsPanel Instance;

        private SettingsScreen _screen;

        internal static readonly string[] AllowedSectionKeys =
        {
            "custom.difficulty", "custom.world", "custom.start.blueprints",
            "custom.win.conditions", "Vegetation", "custom.start.conditions",
            "custom.start.villagers.proficiencies",
        };

        // Sections that exist only in a new game (the pregame Start screen). Shown
        // only while ShowStartOnlySections is true, for trying settings out.
        private static readonly string[] StartOnlySectionKeys =
        {
            "custom.start.villagers", "custom.start.items",
        };

        internal static readonly bool ShowStartOnlySections = false;

        // Within an allowed section only these categories are shown. A category
        // absent from its section's entry is hidden wholesale (children included).
        private static readonly Dictionary<string, string[]> SectionCategoryAllowlist =
            new Dictionary<string, string[]>
            {
                ["custom.world"] = new[]
                {
                    "custom.weather", "custom.wildlife", "misc.fishing",
                },
                ["Vegetation"] = new[]
                {
                    "custom.vegetables", "misc.farming",
                },
                ["custom.start.conditions"] = new[]
                {
                    "custom.player.stats", "custom.player.proficiencies",
                    "custom.player.affinities",
                },
                ["custom.start.villagers.proficiencies"] = new[]
                {
                    "custom.villager.survival", "custom.villager.proficiencies",
                    "custom.villager.affinities",
                },
            };

        // Denylisted by knob nameKey, not a category: exact keys prevent
        // drift to siblings ("...startseason.israndom" etc.).
        private static readonly string[] DeniedKnobNameKeys =
        {
            "worldcustomization.mi_difficulty_weather_startseason",
        };

        internal static bool IsDeniedKnob(string nameKey)
        {
            for (int i = 0; i < DeniedKnobNameKeys.Length; i++)
                if (DeniedKnobNameKeys[i] == nameKey) return true;
            return false;
        }

        private static void Log(string msg)
        {
            if (Plugin.DebugLogging) Plugin.Log.LogInfo($"{Tag} {msg}");
        }

        private static void Warn(string msg) => Plugin.Log.LogWarning($"{Tag} {msg}");

        // The SandSailorStudio.Localization.LocalizationManager. Composite keys
        // (a+b) are localized part by part and joined.
        internal static string Localize(string key)
        {
            if (string.IsNullOrEmpty(key)) return string.Empty;
            if (key.IndexOf('+') >= 0) return LocalizeComposite(key);
            try
            {
                var lm = LocalizationManager.Instance;
                if (lm != null)
                {
                    var text = lm.Loc(key, false);
                    if (!string.IsNullOrEmpty(text)) return text;
                }
            }
            catch (Exception ex)
            {
                Warn($"Loc('{key}') threw: {ex.Message}");
            }
            // Falling back to the raw key keeps an untranslated label readable instead of empty.
            return key;
        }

        [HideFromIl2Cpp]
        private static string LocalizeComposite(string key)
        {
            var parts = key.Split('+');
            var localized = new List<string>(parts.Length);
            foreach (var raw in parts)
            {
                var part = raw.Trim();
                // Empty parts from "a++b" or a trailing '+' are skipped rather than localized.
                if (part.Length == 0) continue;
                var l = Localize(part);
                if (!string.IsNullOrEmpty(l)) localized.Add(l);
            }
            // When every part localizes to empty, the raw key is returned so the label is never
            // blank. Example: "a + b" gives "A - B".
            return localized.Count > 0 ? string.Join(CompositeJoin, localized) : key;
        }

        private const string CompositeJoin = " - ";

        public static void Open()
        {
            try
            {
                if (Instance == null)
                {
                    Warn("Open() called but SettingsPanel.Instance is null.");
                    return;
                }
                Instance.OpenInternal();
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"{Tag} Open threw: {ex}");
            }
        }

        // The cost-affecting manager whose values are re-applied to a running
        // session when its selector levels change.
        private GameCustomizationManager _costManager;

        public static bool IsHostOrSingleplayer() => BlockedReasonKey() == null;

        // The raw reason key behind the host gate; null when the host gate passes.
        internal static string BlockedReasonKey()
        {
            try
            {
                var runner = UnityEngine.Object.FindObjectOfType<NetworkRunner>();
                if (runner == null) return "reason.no_world";
                // Shared-mode master client counts as host; any other client is refused.
                return (runner.IsServer || runner.IsSharedModeMasterClient)
                    ? null : "reason.not_host";
            }
            catch (Exception ex)
            {
                Warn($"host check threw: {ex.Message}");
                // A failed check blocks the panel, as if no world were loaded.
                return "reason.no_world";
            }
        }

        // The level each open setting held when the screen was built (keyed by
        // WorldCustomizationData id). The vanilla config is the only write target.
        private readonly Dictionary<int, int> _recordedLevels = new Dictionary<int, int>();
        // Each recorded knob's category title key, for the effect-timing lookup.
        private readonly Dictionary<int, string> _knobCategory = new Dictionary<int, string>();
        private readonly List<int> _recordedCostLevels = new List<int>();

        private void OpenInternal()
        {
            // An open live screen is reused; a second open does nothing.
            if (_screen != null && _screen.IsAlive) return;
            if (!IsHostOrSingleplayer())
            {
                Warn("host-only; not opening for a non-host client.");
                return;
            }
            var cfg = WorldCustomizationConfig.GetActive();
            if (cfg == null || cfg.sections == null)
            {
                Warn("no active WorldCustomizationConfig (not in a loaded save?).");
                return;
            }
            if (Plugin.DebugLogging) LogConfigKeys(cfg.sections);
            var shown = ShownSections(cfg);
            if (shown.Count == 0)
            {
                Warn("no allowlisted sections present in the active config.");
                return;
            }
            // Both snapshots are taken before the screen is built so the first change detection
            // has a baseline.
            SnapshotCostLevels();
            SnapshotKnobLevels();
            _screen = SettingsScreen.Build(shown, IsUnapplied, Apply, ResetToDefaults, Back);
            Log($"screen opened with {shown.Count} sections.");
        }

        // Debug aid: every section and category key, tagged with its hidden flag.
        [HideFromIl2Cpp]
        private static void LogConfigKeys(Il2CppSystem.Collections.Generic.List<WorldCustomizationSection> sections)
        {
            var sb = new StringBuilder("config keys:");
            for (int i = 0; i < sections.Count; i++)
            {
                var s = sections[i];
                if (s == null) continue;
                sb.Append($"\n  section '{s.titleKey}' hidden={s.isHidden}:");
                var cats = s.categories;
                for (int c = 0; cats != null && c < cats.Count; c++)
                {
                    var cat = cats[c];
                    if (cat == null) continue;
                    sb.Append($"\n    category '{cat.titleKey}' hidden={cat.isHidden} items={(cat.items != null ? cat.items.Count : 0)}");
                }
            }
            Log(sb.ToString());
        }

        [HideFromIl2Cpp]
        internal static bool IsSectionAllowed(string key)
        {
            for (int i = 0; i < AllowedSectionKeys.Length; i++)
                if (AllowedSectionKeys[i] == key) return true;
            if (ShowStartOnlySections)
                for (int i = 0; i < StartOnlySectionKeys.Length; i++)
                    if (StartOnlySectionKeys[i] == key) return true;
            return false;
        }

        internal static bool ShouldShowCategory(string sectionKey, WorldCustomizationCategory cat)
        {
            if (cat == null) return false;
            if (cat.isHidden) return false;
            // A section with no allowlist entry shows every visible category.
            if (!SectionCategoryAllowlist.TryGetValue(sectionKey, out var keys)) return true;
            var title = cat.titleKey ?? string.Empty;
            for (int i = 0; i < keys.Length; i++)
                if (keys[i] == title) return true;
            return false;
        }

        // Allowlisted, visible settings only. Settings are the live config data
        // cast to selectors, root-level only: children are reached through their
        // dependency edges.
        [HideFromIl2Cpp]
        private static List<ShownSection> ShownSections(WorldCustomizationConfig cfg)
        {
            var result = new List<ShownSection>();
            var sections = cfg.sections;
            for (int i = 0; i < sections.Count; i++)
            {
                var sec = sections[i];
                if (sec == null || sec.isHidden) continue;
                var sectionKey = sec.titleKey ?? string.Empty;
                if (!IsSectionAllowed(sectionKey)) continue;
                var ss = new ShownSection
                {
                    TitleKey = sectionKey,
                    Layout = sec.customLayout,
                };
                var cats = sec.categories;
                for (int c = 0; cats != null && c < cats.Count; c++)
                {
                    if (!ShouldShowCategory(sectionKey, cats[c])) continue;
                    var sc = new ShownCategory { TitleKey = cats[c].titleKey ?? string.Empty };
                    AddShownSettings(cfg, cats[c], sc.Settings);
                    if (sc.Settings.Count > 0) ss.Categories.Add(sc);
                }
                if (ss.Categories.Count > 0) result.Add(ss);
            }
            return result;
        }

        [HideFromIl2Cpp]
        private static void AddShownSettings(WorldCustomizationConfig cfg, WorldCustomizationCategory cat,
                                             List<WorldCustomizationSelector> into)
        {
            var items = cat.items;
            for (int i = 0; items != null && i < items.Count; i++)
            {
                // Items are ids into the config; GetData resolves them to the live data objects,
                // so selector writes land in the active config.
                var data = cfg.GetData(items[i]);
                if (data == null || data.isHidden) continue;
                // Hide nameless and denylisted knobs (by nameKey).
                if (string.IsNullOrEmpty(data.nameKey) || IsDeniedKnob(data.nameKey)) continue;
                var sel = data.TryCast<WorldCustomizationSelector>();
                // Non-selectors carry no choosable level (buttons) and child
                // selectors are reached through their dependency edges; both
                // stay out of the screen.
                if (sel == null || sel.parent != null) continue;
                into.Add(sel);
            }
        }

        // Remember each knob's level the moment the screen opens. Dependent
        // children aren't in the category item lists, so read them through
        // GetChildren.
        [HideFromIl2Cpp]
        private void SnapshotKnobLevels()
        {
            _recordedLevels.Clear();
            _knobCategory.Clear();
            var cfg = WorldCustomizationConfig.GetActive();
            foreach (var sec in ShownSections(cfg))
                foreach (var cat in sec.Categories)
                    foreach (var setting in cat.Settings)
                        RecordSelectorLevel(setting, cat.TitleKey);
            CharacterWrites.RecordValues();
        }

        [HideFromIl2Cpp]
        private void RecordSelectorLevel(WorldCustomizationSelector selector, string categoryKey)
        {
            int id;
            try
            {
                id = selector.id;
                _recordedLevels[id] = selector.GetSelectedLevel();
                _knobCategory[id] = categoryKey;
            }
            catch (Exception ex)
            {
                // On a failed level read the knob and its children stay unrecorded and are ignored
                // by change detection and restore.
                Warn($"level read threw for id {selector.id}: {ex.Message}");
                return;
            }
            var children = new Il2CppSystem.Collections.Generic.List<WorldCustomizationData>();
            bool got;
            try { got = selector.GetChildren(children); }
            catch (Exception ex)
            {
                Warn($"GetChildren threw for id {selector.id}: {ex.Message}");
                return;
            }
            // Children are recorded recursively under the root's category, so a child change maps
            // to the same effect timing as its root.
            for (int i = 0; got && i < children.Count; i++)
            {
                var child = children[i] != null ? children[i].TryCast<WorldCustomizationSelector>() : null;
                if (child != null) RecordSelectorLevel(child, categoryKey);
            }
        }

        [HideFromIl2Cpp]
        private bool IsUnapplied(WorldCustomizationSelector setting)
        {
            // A setting that was never recorded never counts as unapplied, whatever its level.
            return _recordedLevels.TryGetValue(setting.id, out var recorded)
                && setting.GetSelectedLevel() != recorded;
        }

        // The settings whose config level differs from the recorded opening
        // value (empty when nothing changed), paired with each knob's category
        // title key for effect-timing decisions. This compare is the single
        // authoritative change detector.
        [HideFromIl2Cpp]
        private List<(WorldCustomizationSelector setting, string categoryKey)> UnappliedChanges()
        {
            var changed = new List<(WorldCustomizationSelector, string)>();
            // With no recorded levels (screen never opened, or snapshot failed) nothing can count
            // as changed, so Back closes without asking.
            if (_recordedLevels.Count == 0) return changed;
            try
            {
                var cfg = WorldCustomizationConfig.GetActive();
                if (cfg == null) return changed;
                foreach (var kvp in _recordedLevels)
                {
                    var d = cfg.GetData(kvp.Key);
                    var setting = d != null ? d.TryCast<WorldCustomizationSelector>() : null;
                    if (setting != null && IsUnapplied(setting))
                    {
                        // "?" marks a knob with no recorded category; it matches no effect timing
                        // and never triggers the weather pass.
                        var cat = _knobCategory.TryGetValue(kvp.Key, out var c) ? c : "?";
                        changed.Add((setting, cat));
                        Log($"changed: '{setting.nameKey}' ({cat}) level {kvp.Value} -> {setting.GetSelectedLevel()}.");
                    }
                }
            }
            catch (Exception ex)
            {
                Warn("change detection threw: " + ex.Message);
            }
            return changed;
        }

        // Snapshot the cost manager's selector levels (requiredPreparationData)
        // at screen open, for one compare at Apply.
        private void SnapshotCostLevels()
        {
            _recordedCostLevels.Clear();
            _costManager = null;
            try
            {
                _costManager = UnityEngine.Object.FindObjectOfType<GameCustomizationManager>();
                if (_costManager == null)
                {
                    Warn("costs: no GameCustomizationManager in the scene; Costs changes apply on reload only.");
                    return;
                }
                var sels = _costManager.requiredPreparationData;
                if (sels == null) return;
                for (int i = 0; i < sels.Count; i++)
                    _recordedCostLevels.Add(sels[i] != null ? sels[i].GetSelectedLevel() : -1);
            }
            catch (Exception ex)
            {
                Warn("costs: snapshot threw: " + ex.Message);
                _costManager = null;
            }
        }

        // If the cost manager's selector levels moved since the screen opened,
        // reset and prepare the items again inside the running session.
        // Mutates nothing when levels are unchanged.
        private void ReapplyCostsIfChanged()
        {
            if (_costManager == null || _recordedCostLevels.Count == 0) return;
            try
            {
                var sels = _costManager.requiredPreparationData;
                // A list whose length differs from the snapshot cannot be compared index by index,
                // so no re-apply happens in that case.
                if (sels == null || sels.Count != _recordedCostLevels.Count) return;
                bool changed = false;
                for (int i = 0; i < sels.Count; i++)
                {
                    var s = sels[i];
                    int v = s != null ? s.GetSelectedLevel() : -1;
                    if (v != _recordedCostLevels[i])
                    {
                        changed = true;
                        Log($"costs: '{(s != null ? s.nameKey : "?")}' level {_recordedCostLevels[i]} -> {v}.");
                    }
                }
                if (!changed) return;
                // Reset runs before prepare so the items are rebuilt from the new levels rather
                // than layered on the previous customization.
                _costManager.ResetItemsCustomization();
                _costManager.PrepareItemsForCustomization();
                Log("costs: re-applied to the running session.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"{Tag} costs: re-apply threw: {ex}");
            }
        }

        // Live-session effect pass: when a weather setting changed, the weather
        // customization is loaded again. Everything else is read at start and
        // shows the reload note.
        [HideFromIl2Cpp]
        private void ApplyChangedCategories(List<(WorldCustomizationSelector setting, string categoryKey)> changes)
        {
            if (changes.Count == 0) return;
            var cats = new HashSet<string>();
            foreach (var c in changes) cats.Add(c.categoryKey);
            Log("applied categories: " + string.Join(", ", cats) + ".");
            // Only weather has a live re-apply here; other categories change the config and take
            // effect later.
            if (cats.Contains("custom.weather"))
                ReapplyWeather();
        }

        // Localized names of the root-level changes whose category needs a
        // world reload.
        [HideFromIl2Cpp]
        private static List<string> WorldReloadNames(List<(WorldCustomizationSelector setting, string categoryKey)> changes)
        {
            var names = new List<string>();
            foreach (var c in changes)
                if (c.setting.parent == null && EffectTimings.Of(c.categoryKey) == EffectTiming.WorldReload)
                    names.Add(Localize(c.setting.nameKey));
            return names;
        }

        // false = no full reset (not a new game).
        [HideFromIl2Cpp]
        private void ReapplyWeather()
        {
            try
            {
                var ws = WeatherSystem.Instance;
                if (ws == null)
                {
                    Warn("weather: no WeatherSystem instance; weather changes apply on reload only.");
                    return;
                }
                // Passed by ref; false asks LoadCustomization for a reload within the current game
                // rather than a new-game reset.
                bool newGame = false;
                ws.LoadCustomization(ref newGame);
                Log("weather: re-applied to the running session.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"{Tag} weather: re-apply threw: {ex}");
            }
        }

        private void Apply()
        {
            var changes = UnappliedChanges();
            if (changes.Count == 0) return;
            // Costs are compared against their own snapshot, not the knob changes, so this runs
            // only when at least one knob changed and then does nothing unless a cost level also
            // moved.
            ReapplyCostsIfChanged();
            ApplyChangedCategories(changes);
            CharacterWrites.Apply(changes);
            // Everything safe for a running session has been applied: the
            // recorded baseline becomes the current level for each applied knob.
            SnapshotCostLevels();
            SnapshotKnobLevels();
            _screen.ShowChanges();
            _screen.ShowApplyNote(WorldReloadNames(changes));
        }

        // Close when nothing changed; otherwise ask whether to apply or discard
        // the changes before closing.
        private void Back()
        {
            if (UnappliedChanges().Count == 0)
            {
                Close();
                return;
            }
            // Apply keeps the changes and closes; discard restores opening levels and closes.
            AskaShared.UI.KitConfirmDialog.Ask(AskaShared.UI.KitStrings.ApplyChangesMessage, SettingsScreen.SortingOrder,
                ApplyAndClose, DiscardAndClose, Plugin.Log);
        }

        private void ApplyAndClose()
        {
            // The dialog callback can arrive after the screen was already dropped (closed
            // elsewhere), so it does nothing then.
            if (_screen == null) return;
            Apply();
            Close();
        }

        private void DiscardAndClose()
        {
            if (_screen == null) return;
            RestoreRecordedLevels();
            Close();
        }

        // Put every displaced setting back to its opening level.
        [HideFromIl2Cpp]
        private void RestoreRecordedLevels()
        {
            var cfg = WorldCustomizationConfig.GetActive();
            foreach (var id in _recordedLevels.Keys)
            {
                var d = cfg.GetData(id);
                var sel = d != null ? d.TryCast<WorldCustomizationSelector>() : null;
                if (sel == null) continue;
                // A selector whose parent was recorded is skipped here; the parent's walk reaches
                // it. Orphaned children whose parent is not recorded start their own walk.
                if (sel.parent == null || !_recordedLevels.ContainsKey(sel.parent.id))
                    ParentFirst(sel, RestoreLevel);
            }
        }

        [HideFromIl2Cpp]
        private void RestoreLevel(WorldCustomizationSelector setting)
        {
            if (_recordedLevels.TryGetValue(setting.id, out var level))
                setting.SelectLevel(level);
        }

        // Defaults per knob: SetDefault resets each setting, parents before
        // children, then the rows refresh. The live config is the single write
        // target; Apply copies it out to the running session.
        [HideFromIl2Cpp]
        private void ResetToDefaults()
        {
            var cfg = WorldCustomizationConfig.GetActive();
            foreach (var sec in ShownSections(cfg))
                foreach (var cat in sec.Categories)
                    foreach (var setting in cat.Settings)
                        ParentFirst(setting, SetDefault);
            // Rows refresh so the screen shows the defaults; nothing reaches the running session
            // until Apply.
            _screen.RefreshRows();
        }

        [HideFromIl2Cpp]
        private static void SetDefault(WorldCustomizationSelector setting)
        {
            setting.SetDefault();
        }

        // The one parent-first traversal (vanilla dependencies form a DAG).
        [HideFromIl2Cpp]
        private static void ParentFirst(WorldCustomizationSelector setting, Action<WorldCustomizationSelector> write)
        {
            write(setting);
            var children = new Il2CppSystem.Collections.Generic.List<WorldCustomizationData>();
            // A false return means no children list to walk; only the setting itself was written.
            if (!setting.GetChildren(children)) return;
            for (int i = 0; i < children.Count; i++)
            {
                var child = children[i] != null ? children[i].TryCast<WorldCustomizationSelector>() : null;
                if (child != null) ParentFirst(child, write);
            }
        }

        private void Close()
        {
            _screen.Close();
            _screen = null;
            Log("screen closed.");
        }

        // The page is finished after the screen object exists, from Update,
        // until it reports itself built.
        private void FinishOpen()
        {
            try
            {
                _screen.FinishWhenOpen();
            }
            catch (Exception ex)
            {
                // Dropping the screen stops Update from retrying the failed build every frame.
                _screen = null;
                Plugin.Log.LogError($"{Tag} the screen did not open: {ex}");
            }
        }

        private void Update()
        {
            if (_screen == null) return;
            try
            {
                // The page was closed outside our Back flow (scene change or
                // another dialog): drop the reference so a later open rebuilds.
                if (!_screen.IsAlive) { _screen = null; return; }
                if (!_screen.IsBuilt)
                {
                    FinishOpen();
                    return;
                }
                // While a confirm dialog is open, skip the tick and force any
                // open tooltip hidden.
                if (AskaShared.UI.KitConfirmDialog.IsOpen) { _screen.HideTooltip(); return; }
                _screen.Tick();
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"{Tag} Update threw; the screen is closed: {ex}");
                // Closing on any tick failure keeps a broken screen from throwing every frame.
                if (_screen != null) Close();
            }
        }
    }
}
