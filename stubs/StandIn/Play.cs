// The player's hands on the stand-in game: what the start's commands and the tests do, as a player
// would do it through the game's input (clicks, stepper presses, the pointer, the controller).
using System;
using System.Linq;
using System.Text.RegularExpressions;
using SandSailorStudio.UI;
using SandSailorStudio.WorldGen;
using SSSGame;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace StandIn
{
    public static class Play
    {
        public static void Pause() => MenuManager.Instance.OpenMenu(MenuManager.Instance.SceneMenus.OfType<SSSGame.UI.PauseMenu>().First(), null);

        public static Menu TopMenu => MenuManager.Instance.Top;

        public static void Back() => MenuManager.Instance.Back();

        // The active button showing 'text' (or named so) in the open menus, the top one first.
        public static bool Click(string text)
        {
            var button = Active<Button>().FirstOrDefault(b => b.name == text || Plain(b.GetComponentInChildren<TMP_Text>()) == text);
            if (button == null) return false;
            button.onClick.Invoke();
            return true;
        }

        // Steps the row's stepper to the level, one press at a time.
        public static bool Set(string setting, int level)
        {
            var row = Row(setting);
            var steps = row?.stepper;
            var selector = steps != null ? steps.Setting : null;
            if (selector == null || level < 0 || level >= selector.values.Length) return false;
            while (selector.GetSelectedLevel() != level)
            {
                var press = selector.GetSelectedLevel() < level ? "Increase" : "Decrease";
                steps.transform.Find(press).GetComponent<Button>().onClick.Invoke();
            }
            return true;
        }

        // The pointer to the middle of the row, or off every row when there is none.
        public static bool Hover(string setting)
        {
            if (string.IsNullOrEmpty(setting))
            {
                Input.mousePosition = new Vector3(1f, 1f, 0f);
                return true;
            }
            var rect = Row(setting)?.transform as RectTransform;
            if (rect == null) return false;
            Input.mousePosition = rect.TransformPoint(rect.rect.center);
            return true;
        }

        public static bool Select(string setting)
        {
            var selectable = Row(setting)?.GetComponent<Selectable>();
            selectable?.Select();
            return selectable != null;
        }

        public static void UseController(bool controller) =>
            MenuManager.CurrentInputMode = controller ? MenuManager.InputMode.Controller : MenuManager.InputMode.MouseAndKeyboard;

        public static bool Press(string action)
        {
            var controls = InputManager.controls.MenuControls;
            switch (action)
            {
                case "page+": controls.PageNavigation.Press(1f); return true;
                case "page-": controls.PageNavigation.Press(-1f); return true;
                case "apply": controls.PanelAction1.Press(1f); return true;
                case "reset": controls.PanelAction2.Press(1f); return true;
                default: return false;
            }
        }

        // The row control showing the setting's name.
        public static WorldCustomizationSelectorPanel Row(string setting) =>
            Active<WorldCustomizationSelectorPanel>().FirstOrDefault(p =>
                Plain(p.nameLabel).StartsWith(setting, StringComparison.OrdinalIgnoreCase));

        public static string Plain(TMP_Text text) => text == null ? "" : Regex.Replace(text.text, "<[^>]*>", "").Trim();

        private static System.Collections.Generic.IEnumerable<T> Active<T>() =>
            Enumerable.Reverse(MenuManager.Instance.Opened).SelectMany(m => m.gameObject.GetComponentsInChildren<T>(false));
    }
}
