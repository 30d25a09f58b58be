using System.Text;
using HarmonyLib;
using Il2CppInterop.Runtime;
using SSSGame.Localization;
using SSSGame.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AskaSettingsPlus
{
    // Injects a "Settings Plus" button into the live pause menu right after OnActivate - i.e.
    // each time the menu opens - by cloning the game's own "Save" button. The clone's label is
    // set straight (TMP text), its LocalizedText components are destroyed so they can't restore
    // the "Save" text, and its click listeners are switched off and replaced by
    // SettingsPanel.Open. Cloning makes it render and feel identical to every other menu button.
    [HarmonyPatch(typeof(PauseMenu))]
    public static class PauseMenuButtonPatch
    {
        private const string CloneName = "SettingsPlus_MenuButton";
        private const string ButtonLabel = "Settings Plus";
        private const string SaveMethodName = "BtnSave";

        /// <summary>
        /// The converted delegate is cached so every injected clone shares one wrapper instead of
        /// converting again on each open.
        /// </summary>
        private static UnityAction _menuButtonClick;

        [HarmonyPostfix]
        [HarmonyPatch(nameof(PauseMenu.OnActivate))]
        public static void OnActivate(PauseMenu __instance)
        {
            try
            {
                var panel = __instance.buttonsPanel;
                if (panel == null)
                {
                    Plugin.Log.LogWarning("[SettingsPlus] PauseMenu.buttonsPanel was null; cannot inject button.");
                    return;
                }

                // Only the host or a singleplayer session gets the entry.
                if (!SettingsPanel.IsHostOrSingleplayer()) return;

                // PauseMenu.OnActivate fires on EVERY open: bail when the clone already exists.
                foreach (var transform in panel.GetComponentsInChildren<Transform>(true))
                {
                    // The name check includes inactive children, so a hidden clone still counts as
                    // already injected.
                    if (transform.name == CloneName) return;
                }

                // One walk both finds the Save button and builds the dump of every button.
                var buttons = panel.GetComponentsInChildren<Button>(true);
                var dump = new StringBuilder();
                dump.Append("[SettingsPlus] buttons under buttonsPanel (count=").Append(buttons.Length).Append("):");

                Button save = null;
                foreach (var button in buttons)
                {
                    var onClick = button.onClick;
                    var count = onClick.GetPersistentEventCount();
                    var methods = new string[count];
                    for (var i = 0; i < count; i++)
                    {
                        var method = onClick.GetPersistentMethodName(i);
                        methods[i] = method;
                        // The first button with a BtnSave persistent listener wins; later matches
                        // are ignored.
                        if (save == null && method == SaveMethodName) save = button;
                    }
                    dump.Append($"\n  '{button.gameObject.name}' activeSelf={button.gameObject.activeSelf} onClick={(count == 0 ? "(none)" : string.Join(",", methods))}");
                }
                // With no Save button the full dump goes out as a warning even when debug logging
                // is off, so the layout can be inspected.
                if (save == null)
                {
                    dump.Append($"\n[SettingsPlus] No button with a '{SaveMethodName}' persistent listener found - not injecting.");
                    Plugin.Log.LogWarning(dump.ToString());
                    return;
                }
                if (Plugin.DebugLogging) Plugin.Log.LogInfo(dump.ToString());

                var saveTransform = save.transform;
                var parent = saveTransform.parent;
                var saveIndex = saveTransform.GetSiblingIndex();

                // Instantiated under Save's own parent so the clone shares its layout group.
                var cloneGo = Object.Instantiate(save.gameObject, parent);
                cloneGo.name = CloneName;
                cloneGo.SetActive(true); // the original is shown, so match it

                // Destroy every LocalizedText in the clone (parent + children) so none re-sets
                // the text to the Save key.
                var localizedTexts = cloneGo.GetComponentsInChildren<LocalizedText>(true);
                foreach (var localizedText in localizedTexts)
                {
                    // DestroyImmediate removes the components now, before the label is set below,
                    // so none can restore the Save text afterwards.
                    if (localizedText != null) Object.DestroyImmediate(localizedText);
                }

                var tmp = cloneGo.GetComponentInChildren<TMP_Text>(true);
                if (tmp != null) tmp.text = ButtonLabel;
                else Plugin.Log.LogWarning("[SettingsPlus] No TMP_Text found in the cloned button; label not set.");

                var cloneButton = cloneGo.GetComponent<Button>() ?? cloneGo.GetComponentInChildren<Button>(true);
                if (cloneButton != null)
                {
                    var onClick = cloneButton.onClick;
                    var count = onClick.GetPersistentEventCount();
                    // Persistent listeners cannot be removed at runtime, so each is switched off;
                    // RemoveAllListeners clears only runtime ones.
                    for (var i = 0; i < count; i++) onClick.SetPersistentListenerState(i, UnityEventCallState.Off);
                    onClick.RemoveAllListeners();
                    if (_menuButtonClick == null) _menuButtonClick = DelegateSupport.ConvertDelegate<UnityAction>(new System.Action(OnMenuButtonClicked));
                    cloneButton.onClick.AddListener(_menuButtonClick);
                }
                else
                {
                    Plugin.Log.LogWarning("[SettingsPlus] No Button found in the cloned object; click handler not wired.");
                }

                // Taking Save's old index puts the clone just before Save and pushes Save down by
                // one.
                cloneGo.transform.SetSiblingIndex(saveIndex);

                if (Plugin.DebugLogging) Plugin.Log.LogInfo($"[SettingsPlus] Injected '{ButtonLabel}' button before Save (sibling index {saveIndex}).");
            }
            catch (System.Exception exception)
            {
                Plugin.Log.LogError($"[SettingsPlus] Exception injecting pause-menu button: {exception}");
            }
        }

        private static void OnMenuButtonClicked()
        {
            if (Plugin.DebugLogging) Plugin.Log.LogInfo("[SettingsPlus] Settings Plus button clicked");
            SettingsPanel.Open();
        }
    }
}
