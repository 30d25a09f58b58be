using System;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Attributes;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime.Runtime;
using SandSailorStudio.UI;
using SSSGame.UI;
using UnityEngine;
using UnityEngine.UI;
using ContextMenu = SSSGame.UI.ContextMenu;

namespace AskaSettingsPlus
{
    /// <summary>
    /// The Settings page's host: a game <c>ContextMenu</c> hung on ITS OWN object, so it gets the
    /// menu manager's focus tracking and the pause menu's input context. After registration its
    /// injected class is flagged HasReferences, so Il2CppInterop treats it as a reference type.
    /// </summary>
    internal sealed class MenuHost : ContextMenu
    {
        public MenuHost(IntPtr pointer) : base(pointer) { }

        private Action _onBack;

        [HideFromIl2Cpp]
        internal static unsafe void Register()
        {
            // HasReferences is set after registration, since the native class pointer it wraps
            // exists only once the type is injected.
            ClassInjector.RegisterTypeInIl2Cpp<MenuHost>();
            var wrapped = UnityVersionHandler.Wrap((Il2CppClass*)(void*)Il2CppClassPointerStore<MenuHost>.NativeClassPtr);
            var flag = wrapped.GetType().GetProperty("HasReferences");
            // Failing here stops the host from ever being used with the flag unset.
            if (flag == null) throw new InvalidOperationException("Il2CppInterop's class wrapper has no HasReferences flag.");
            flag.SetValue(wrapped, true);
        }

        /// <summary>
        /// Adds a host to an inactive root and wires the fields the game's menu machinery expects.
        /// </summary>
        [HideFromIl2Cpp]
        internal static MenuHost AddTo(GameObject root, Action onBack)
        {
            // The root must be inactive while the component is added and wired, so the fields
            // below are in place before any activation callback runs.
            if (root.activeSelf) throw new InvalidOperationException("The menu host needs an inactive root.");
            var pause = Menu.GetInstance<PauseMenu>();
            if (pause == null) throw new InvalidOperationException("The pause menu is not open; the menu host takes its input context.");

            var host = root.AddComponent<MenuHost>();
            host._onBack = onBack;
            // The game's constructor runs before the fields are assigned, so its defaults cannot
            // overwrite them.
            RunGameConstructor(host);

            // The reference fields every ContextMenu ships pre-wired; the added component does not.
            host.preferedInitialSelectables = new Il2CppSystem.Collections.Generic.List<Menu.SelectablePriority>();
            host.GroupsToClose = new Il2CppSystem.Collections.Generic.List<TabGroup>();
            host.DeactivatePrevious = true;
            host.autoSelect = true;
            // Taken from the open pause menu, which is why AddTo throws when none is open.
            host.context = pause.context;   // the same context the pause menu uses
            return host;
        }

        /// <summary>
        /// Runs the GAME's parameterless ContextMenu constructor on the new object.
        /// </summary>
        [HideFromIl2Cpp]
        private static unsafe void RunGameConstructor(MenuHost host)
        {
            var ctor = IL2CPP.il2cpp_class_get_method_from_name(Il2CppClassPointerStore<ContextMenu>.NativeClassPtr, ".ctor", 0);
            if (ctor == IntPtr.Zero) throw new InvalidOperationException("The game's ContextMenu has no constructor without parameters.");
            var exception = IntPtr.Zero;
            IL2CPP.il2cpp_runtime_invoke(ctor, host.Pointer, null, ref exception);
            // A native exception from the constructor is rethrown as a managed one instead of
            // being lost.
            Il2CppException.RaiseExceptionIfNecessary(exception);
        }

        /// <summary>
        /// Opens this host: kept across scene loads, then handed to the menu manager as the
        /// open menu.
        /// </summary>
        internal void Open()
        {
            DontDestroyOnLoad(gameObject);
            MenuManager.Instance.OpenMenu(this, null);
        }

        internal static bool ControllerInUse => MenuManager.CurrentInputMode == MenuManager.InputMode.Controller;

        internal void SelectFirst(Selectable control)
        {
            // The buffer keeps only the given control; the actual Select happens only when the
            // host is active and a controller is in use.
            _selectionBuffer.Clear();
            _selectionBuffer.Add(control);
            if (IsActive && ControllerInUse) control.Select();
        }

        /// <summary>
        /// Back is handed entirely to the callback passed to AddTo.
        /// </summary>
        public override void OnBackPressed() => _onBack();
    }
}
