// Stand-in for the game's menu and UI types (SandSailorStudio.UI, SSSGame.UI, SSSGame.Localization and
// the game's localization manager): the menu manager with its stack of open menus, the pause menu, the
// confirm dialog, and the plain components the plug-in finds, copies or strips. Not the game: see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SandSailorStudio.Localization;
using SandSailorStudio.WorldGen;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace SandSailorStudio.Localization
{
    public enum Language { english, german, french }

    public class LocalizationManager : Il2CppSystem.Object
    {
        public static LocalizationManager Instance { get; internal set; }

        public Language SystemLanguage { get; set; }

        // Key -> language -> text.
        internal readonly Dictionary<string, Dictionary<Language, string>> Texts = new();

        // The text in the current language, else english, else the key itself.
        public string Loc(string key, bool flag)
        {
            if (key == null || !Texts.TryGetValue(key, out var row)) return key;
            return row.TryGetValue(SystemLanguage, out var text) || row.TryGetValue(Language.english, out text) ? text : key;
        }

        internal static string Text(string key) => Instance != null ? Instance.Loc(key, false) : key;
    }
}

namespace SSSGame.Localization
{
    // Writes its key's text into the label beside it, every frame, so it follows the language.
    public class LocalizedText : MonoBehaviour
    {
        public string key;

        private void Update() => Refresh();

        internal void Refresh()
        {
            var label = GetComponent<TMP_Text>();
            if (label != null && !string.IsNullOrEmpty(key)) label.text = LocalizationManager.Text(key);
        }
    }
}

namespace SandSailorStudio.UI
{
    public class MenuParameters : Il2CppSystem.Object { }

    public class Menu : MonoBehaviour
    {
        public class SelectablePriority : Il2CppSystem.Object { }

        public Il2CppSystem.Collections.Generic.List<Selectable> _selectionBuffer;
        public Il2CppSystem.Collections.Generic.List<SelectablePriority> preferedInitialSelectables;
        public Il2CppSystem.Collections.Generic.List<TabGroup> GroupsToClose;
        public bool autoSelect;
        public bool DeactivatePrevious;

        // The game's own constructor; a plug-in's injected subclass has to run it itself.
        public Menu() => _selectionBuffer = new Il2CppSystem.Collections.Generic.List<Selectable>();
        public Menu(nint pointer) : base(pointer) { }

        public bool IsActive { get; internal set; }

        // The selectables the menu navigates between, as found by the last scan.
        internal Selectable[] Selectables = Array.Empty<Selectable>();

        public static T GetInstance<T>() where T : Menu =>
            MenuManager.Instance != null ? MenuManager.Instance.Opened.OfType<T>().LastOrDefault() : null;

        public void Close() => MenuManager.Instance.Close(this);

        public void RefreshSelectables() => Selectables = GetComponentsInChildren<Selectable>();

        // The remembered selection comes back under a controller.
        public virtual void OnActivate()
        {
            if (autoSelect && MenuManager.CurrentInputMode == MenuManager.InputMode.Controller && _selectionBuffer.Count > 0)
                _selectionBuffer[0].Select();
        }

        public virtual void OnBackPressed() => Close();

        internal virtual void Setup(MenuParameters parameters) { }
    }

    public class MenuManager : MonoBehaviour
    {
        public enum InputMode { MouseAndKeyboard, Controller }

        public static MenuManager Instance { get; internal set; }
        public static InputMode CurrentInputMode { get; internal set; }

        internal readonly List<Menu> Prefabs = new();
        // Menus that belong to the scene: closed, they are only switched off.
        internal readonly List<Menu> SceneMenus = new();
        // The open menus, the top one last.
        internal readonly List<Menu> Opened = new();

        internal Menu Top => Opened.Count > 0 ? Opened[^1] : null;

        public T GetPrefab<T>() where T : Menu => Prefabs.OfType<T>().FirstOrDefault();

        public void OpenMenu(Menu menu, MenuParameters parameters)
        {
            if (Opened.Contains(menu)) return;
            var below = Top;
            if (below != null && menu.DeactivatePrevious) Deactivate(below);
            Opened.Add(menu);
            menu.Setup(parameters);
            menu.gameObject.SetActive(true);
            menu.IsActive = true;
            menu.OnActivate();
        }

        public Menu OpenMenuPrefab(Menu prefab, MenuParameters parameters)
        {
            var menu = UnityEngine.Object.Instantiate(prefab);
            OpenMenu(menu, parameters);
            return menu;
        }

        // Closes the menu wherever it is in the stack; the menu below the top comes back.
        internal void Close(Menu menu)
        {
            int index = Opened.IndexOf(menu);
            if (index < 0) return;
            Opened.RemoveAt(index);
            if (menu.IsActive) Deactivate(menu);
            if (!SceneMenus.Contains(menu)) UnityEngine.Object.DestroyImmediate(menu.gameObject);
            var top = Top;
            if (index == Opened.Count && top != null && !top.IsActive)
            {
                top.gameObject.SetActive(true);
                top.IsActive = true;
                top.OnActivate();
            }
        }

        private static void Deactivate(Menu menu)
        {
            menu.IsActive = false;
            menu.gameObject.SetActive(false);
        }

        internal void Back() => Top?.OnBackPressed();
    }

    public class TabGroup : MonoBehaviour
    {
        public Color normalColor;
        public Color highlightColor;
        public Color selectColor;
    }

    public class TabButton : MonoBehaviour
    {
        public Image image;
    }

    public class IconTextPairComponent : MonoBehaviour
    {
        public TMP_Text text;
    }

    // A value stepper bound to a setting: each press moves the setting one level and tells its listeners.
    public class IncreaseDecreasePanel : MonoBehaviour
    {
        public TMP_Text ValueText;
        public UnityEvent<int> OnValueChanged = new();
        internal WorldCustomizationSelector Setting;

        public void Increase() => Step(1);
        public void Decrease() => Step(-1);

        private void Step(int by)
        {
            if (Setting == null) return;
            int level = Math.Clamp(Setting.GetSelectedLevel() + by, 0, Setting.values.Length - 1);
            if (level == Setting.GetSelectedLevel()) return;
            Setting.SelectLevel(level);
            Show();
            OnValueChanged.Invoke(level);
        }

        internal void Show()
        {
            if (ValueText != null && Setting != null) ValueText.text = Setting.GetValue().ToString("0.##");
        }
    }

    public class EventSystemNotifier : MonoBehaviour
    {
        public Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<EventSystemNotifierTarget> clickTargets;
        public Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<EventSystemNotifierTarget> moveTargets;
        public Il2CppSystem.Collections.Generic.List<EventSystemNotifierTarget> submitTargets;
    }

    public class EventSystemNotifierTarget : MonoBehaviour
    {
        public float _waitTime = 0.2f;
        public float activationCooldown = 0.3f;
        public Il2CppSystem.Collections.Generic.List<MonoBehaviour> targets;
    }

    public class SubSelectable : MonoBehaviour { }
    public class SubSelectableGroup : MonoBehaviour { }
    public class UIEventWidgetUser : MonoBehaviour { }
    public class UIMouseSoundEvent : MonoBehaviour { }
}

namespace SSSGame.UI
{
    using SandSailorStudio.UI;

    public class MenuInputContext : Il2CppSystem.Object { }

    public class ContextMenu : Menu
    {
        public MenuInputContext context;

        public ContextMenu() { }
        public ContextMenu(nint pointer) : base(pointer) { }
    }

    public class PauseMenu : ContextMenu
    {
        public GameObject buttonsPanel;
        internal int Saves;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnActivate() => base.OnActivate();

        public void BtnResume() => Close();
        public void BtnSettings() => Console.WriteLine("[game] the game's own settings menu opens.");
        public void BtnQuit() => Console.WriteLine("[game] quit to the title screen.");

        public void BtnSave()
        {
            Saves++;
            Console.WriteLine($"[game] game saved ({Saves}).");
        }
    }

    public class SettingsMenu : Menu { }

    // A question with a confirm and a cancel answer; back counts as cancel.
    public class ConfirmActionMenu : Menu
    {
        public class ConfirmActionMenuParameters : MenuParameters
        {
            public string Title;
            public string Message;
            public string ConfirmMessage;
            public string CancelMessage;
            public Il2CppSystem.Action<ConfirmActionMenu> OnConfirm;
            public Il2CppSystem.Action<ConfirmActionMenu> OnCancel;
            public bool CloseOnConfirm;
        }

        public TMP_Text titleText;
        public TMP_Text messageText;
        public TMP_Text confirmLabel;
        public TMP_Text cancelLabel;
        private ConfirmActionMenuParameters _parameters;

        internal override void Setup(MenuParameters parameters)
        {
            _parameters = (ConfirmActionMenuParameters)parameters;
            titleText.text = _parameters.Title;
            messageText.text = _parameters.Message;
            confirmLabel.text = LocalizationManager.Text(_parameters.ConfirmMessage);
            cancelLabel.text = LocalizationManager.Text(_parameters.CancelMessage);
        }

        public void BtnConfirm()
        {
            _parameters.OnConfirm?.Invoke(this);
            if (_parameters.CloseOnConfirm) Close();
        }

        public void BtnCancel()
        {
            _parameters.OnCancel?.Invoke(this);
            Close();
        }

        public override void OnBackPressed() => BtnCancel();
    }

    public class GlyphDisplayComponent : MonoBehaviour
    {
        public InputAction _controllerInputActionCache;

        // Shows the controller button of its action.
        public void Refresh()
        {
            var label = GetComponentInChildren<TMP_Text>(true);
            if (label != null) label.text = _controllerInputActionCache != null ? $"[{_controllerInputActionCache.name}]" : "";
        }
    }

    public class WorldCustomizationTabPage : MonoBehaviour
    {
        public GameObject sectionTabButtonPrefab;
    }

    public class WorldCustomizationSectionTabPage : MonoBehaviour
    {
        public GameObject fallbackLayout;
        public RectTransform categHeaderPrefab;
    }

    // The game's own page scripts, which the plug-in strips by name.
    public class TabGroupControls : MonoBehaviour { }
    public class TransformEventsHelper : MonoBehaviour { }
    public class TooltipDetailsTabPage : MonoBehaviour { }
    public class GamepadScrollBehaviour : MonoBehaviour { }
}
