/*
 * Registers the settings panel component with the IL2CPP runtime, creates a persistent host object
 * for it and patches the pause menu. It also turns the game's world-customization selectors into
 * settings rows. SettingRows.Add asks each selector to build and bind its own control, rewires
 * that control so move input reaches its stepper or slider, and returns a SettingRow.
 * RowMarker.Mark then appends a timing line to the row's description and, for world-reload
 * settings, adds a marker to the name label. Refresh rebinds a row's control and reapplies the
 * composite-label and marker text.
 */
using System;
using AskaShared.Game;
using AskaShared.UI;
using BepInEx;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using SandSailorStudio.UI;
using SandSailorStudio.WorldGen;
using SSSGame.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AskaSettingsPlus;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public class Plugin : BasePlugin
{
    public const string PluginGuid = "ixretro.settingsplus";
    public const string PluginName = "Settings Plus";
    public const string PluginVersion = "1.2.0";

    internal static new ManualLogSource Log;
    internal static readonly bool DebugLogging;

    public override void Load()
    {
        Log = base.Log;
        ModStrings.Init(Log, "[SettingsPlus][strings]");

        // Registration has to come before AddComponent<SettingsPanel> below, because IL2CPP can
        // only add injected types once they are registered.
        ClassInjector.RegisterTypeInIl2Cpp<SettingsPanel>();
        MenuHost.Register();

        var host = new GameObject("SettingsPlus_Panel");
        // The host survives scene loads and is hidden from the hierarchy and never saved, so one
        // panel controller lasts for the whole session.
        UnityEngine.Object.DontDestroyOnLoad(host);
        host.hideFlags = HideFlags.HideAndDontSave;
        SettingsPanel.Instance = host.AddComponent<SettingsPanel>();

        if (DebugLogging)
            Log.LogInfo("[SettingsPlus] SettingsPanel controller registered.");

        // Harmony applies the patches declared on PauseMenuButtonPatch.
        Harmony.CreateAndPatchAll(typeof(PauseMenuButtonPatch));

        Log.LogInfo($"{PluginName} v{PluginVersion} loaded.");
    }
}

internal static class RowMarker
{
    /// <summary>
    /// The timing is looked up from the category key. The timing line is always added to the
    /// description, joined by a blank line if a description already exists. The marker is added
    /// only for world-reload settings whose control has a selector panel name label.
    /// </summary>
    internal static void Mark(SettingRow row, string categoryKey, Color color)
    {
        EffectTiming timing = EffectTimings.Of(categoryKey);

        // Every row gets a timing line appended to its description.
        string requirement = TimingLine(timing, categoryKey);
        row.Description = string.IsNullOrEmpty(row.Description) ? requirement : row.Description + "\n\n" + requirement;

        // Rows without a name label get no marker, since Show would have no label to write to.
        if (timing != EffectTiming.WorldReload || NameLabel(row) == null)
            return;
        row.NameMarker = KitMarker.Suffix(KitStrings.WorldReloadMarker, color);
        Show(row);
    }

    // The line appended to the row description.
    private static string TimingLine(EffectTiming timing, string categoryKey)
    {
        // Proficiency categories get their own rule line whatever their timing is.
        if (CharacterWrites.IsProficiency(categoryKey))
            return ModStrings.Get("timing.proficiency_rule");
        return timing switch
        {
            EffectTiming.AtOnce => KitStrings.AtOnceLine,
            EffectTiming.WorldReload => KitStrings.WorldReloadLine,
            _ => throw new ArgumentOutOfRangeException(nameof(timing), timing, "No timing line for this effect timing."),
        };
    }

    internal static void Show(SettingRow row)
    {
        if (row.NameMarker == null)
            return;

        TMP_Text name = NameLabel(row);
        var localized = name.GetComponent<LocalizedText>();

        // The LocalizedText component is destroyed before the text is edited, so only the text set
        // here stays on the label.
        if (localized != null)
            UnityEngine.Object.DestroyImmediate(localized);

        // Rich text is turned on so the coloured marker markup renders instead of showing as raw
        // tags.
        name.richText = true;
        name.text = name.text + row.NameMarker;
    }

    // The name label of the row's control panel, if it has one.
    private static TMP_Text NameLabel(SettingRow row)
    {
        var panel = row.Rect.GetComponent<WorldCustomizationSelectorPanel>();
        return panel != null ? panel.nameLabel : null;
    }
}

// A settings row built from the game's own control for a setting.
internal sealed class SettingRow
{
    internal RectTransform Rect;
    internal Selectable Selectable;
    internal string Description;
    internal string NameMarker;
    internal IWorldCustomizationPanel Control;
    internal WorldCustomizationSelector Setting;
    internal IncreaseDecreasePanel Steps;
    internal Color ValueRestColor;
}

internal sealed class SettingRows
{
    /// <summary>
    /// One set of empty click and submit targets is shared by every notifier this builder adds, so
    /// those notifiers react only to move input.
    /// </summary>
    private readonly Il2CppReferenceArray<EventSystemNotifierTarget> _noClickTargets = new(0);
    private readonly Il2CppSystem.Collections.Generic.List<EventSystemNotifierTarget> _noSubmitTargets = new();

    internal SettingRow Add(WorldCustomizationSelector setting, RectTransform parent)
    {
        // The game decides which control a setting uses and binds it.
        var control = setting.CreateUIPanel(parent);

        // Returns null when the game builds no control, so callers must skip null rows.
        if (control == null || control.gameObject == null)
        {
            Plugin.Log.LogWarning($"[SettingsPlus] setting '{setting.nameKey}': the game made no control; row skipped.");
            return null;
        }

        control.SetPanel(setting);

        var go = control.gameObject;
        ResolveCompositeRowLabel(go, setting.nameKey);

        // Give each button a mouse sound if it has none.
        foreach (var button in go.GetComponentsInChildren<Button>(true))
        {
            if (button.GetComponent<UIMouseSoundEvent>() == null)
                button.gameObject.AddComponent<UIMouseSoundEvent>();
        }

        var steps = go.GetComponentInChildren<IncreaseDecreasePanel>(true);
        ChangeAtOnce(go, steps);

        // A stepper without a value text counts as absent. Row.Steps is then either null or has a
        // value text, whose colour is stored in ValueRestColor. ChangeAtOnce still received the
        // original stepper.
        if (steps != null && steps.ValueText == null)
            steps = null;

        return new SettingRow
        {
            Rect = go.GetComponent<RectTransform>(),
            Selectable = go.GetComponent<Selectable>(),
            Description = SettingsPanel.Localize(setting.descriptionKey),
            Control = control,
            Setting = setting,
            Steps = steps,
            ValueRestColor = steps != null ? steps.ValueText.color : default,
        };
    }

    // Strips the control's sub-selection wiring, turns off navigation on its
    // inner selectables and routes move input to the stepper panel and slider.
    private void ChangeAtOnce(GameObject control, IncreaseDecreasePanel steps)
    {
        foreach (var sub in control.GetComponentsInChildren<SubSelectable>(true))
            UnityEngine.Object.DestroyImmediate(sub);

        foreach (var group in control.GetComponentsInChildren<SubSelectableGroup>(true))
            UnityEngine.Object.DestroyImmediate(group);

        foreach (var widget in control.GetComponentsInChildren<UIEventWidgetUser>(true))
            UnityEngine.Object.DestroyImmediate(widget);

        foreach (var selectable in control.GetComponentsInChildren<Selectable>(true))
        {
            // The control root keeps its navigation so it stays reachable; only its inner
            // selectables are cut off from navigation.
            if (selectable.gameObject == control)
                continue;

            var navigation = selectable.navigation;
            navigation.mode = UnityEngine.UI.Navigation.Mode.None;
            selectable.navigation = navigation;
        }

        var targets = new Il2CppSystem.Collections.Generic.List<MonoBehaviour>();
        // An inactive or disabled stepper is not added as a move target.
        if (steps != null && steps.isActiveAndEnabled)
            targets.Add(steps);

        // Without the includeInactive flag, a slider on an inactive object is not found.
        var slider = control.GetComponentInChildren<Slider>();
        if (slider != null)
            targets.Add(slider);

        var target = control.AddComponent<EventSystemNotifierTarget>();
        target.targets = targets;
        target.activationCooldown = 0f;
        target._waitTime = 0f;

        var notifier = control.AddComponent<EventSystemNotifier>();
        notifier.moveTargets = new Il2CppReferenceArray<EventSystemNotifierTarget>(new[] { target });
        notifier.clickTargets = _noClickTargets;
        notifier.submitTargets = _noSubmitTargets;
    }

    internal static void Refresh(SettingRow row)
    {
        // Rebinds the control to its setting, then reapplies the composite label and any name
        // marker.
        row.Control.SetPanel(row.Setting);
        ResolveCompositeRowLabel(row.Control.gameObject, row.Setting.nameKey);
        RowMarker.Show(row);
    }

    // A composite name key ("a+b") shows up raw in the label; replace it with
    // its localized text.
    private static void ResolveCompositeRowLabel(GameObject control, string nameKey)
    {
        // For example, "a+b" goes on to localization, while "a" or an empty key returns at once.
        if (string.IsNullOrEmpty(nameKey) || nameKey.IndexOf('+') < 0)
            return;

        var label = SettingsPanel.Localize(nameKey);

        // When localization gives back the key unchanged, no translation exists, and the label is
        // left as it is.
        if (label == nameKey)
            return;

        foreach (var text in control.GetComponentsInChildren<TMP_Text>(true))
        {
            // Only text that shows exactly the raw key is replaced; other labels in the control
            // are left alone.
            if (text == null || text.text != nameKey)
                continue;

            var localized = text.GetComponent<LocalizedText>();

            if (localized != null)
                UnityEngine.Object.DestroyImmediate(localized);

            text.text = label;
        }
    }

}
