using System;
using BepInEx.Logging;

using UnityEngine;

using SSSGame.UI;
using SandSailorStudio.UI;
using Il2CppInterop.Runtime;
namespace AskaShared.UI
{
/// <summary>
/// The game's confirm menu asking to apply or discard changes; only one can be open at a time.
/// </summary>
internal static class KitConfirmDialog
    {
        /// <summary>
        /// Used for the cancel button, so closing the dialog without confirming runs the discard
        /// action.
        /// </summary>
        private const String DiscardKey = "common.discard";

        /// One delegate per answer, made once, so opening the dialog does not create a new
        /// Il2Cpp delegate each time.
        private static readonly Il2CppSystem.Action<ConfirmActionMenu> OnConfirm =
            DelegateSupport.ConvertDelegate<Il2CppSystem.Action<ConfirmActionMenu>>(new Action<ConfirmActionMenu>(HandleConfirm));

        private static readonly Il2CppSystem.Action<ConfirmActionMenu> OnCancel =
            DelegateSupport.ConvertDelegate<Il2CppSystem.Action<ConfirmActionMenu>>(new Action<ConfirmActionMenu>(HandleCancel));

        /// <summary>
        /// The open menu, or null once an answer was given or opening failed.
        /// </summary>
        private static Menu _menu;
        private static float _openedAt;

        /// <summary>
        /// How long after opening the dialog counts as open even before the menu reports itself active.
        /// </summary>
        private const Single OpenGraceSeconds = 5f;
        private static Action _apply;
        private static Action _discard;
        private static ManualLogSource _log;
        /// <summary>
        /// -1 matches no frame, so nothing is blocked before the first close.
        /// </summary>
        private static Int32 _closedFrame = -1;

        /// <summary>
        /// True while the dialog is up or on the frame it closed, so the click that closed it
        /// does not also reach the page behind it.
        /// </summary>
        internal static Boolean IsBlockingInput => IsOpen || Time.frameCount == _closedFrame;

        /// <summary>
        /// The grace period covers the frames before the opened menu reports itself active, so a
        /// second Ask in that window is ignored.
        /// </summary>
        internal static Boolean IsOpen => _menu != null && (_menu.IsActive || (Time.unscaledTime - _openedAt) < OpenGraceSeconds);

        /// <param name="message">The game's message box: it localizes a leading tag.</param>
        /// <param name="aboveSortingOrder">
        /// The sorting order of the canvas to open above; the dialog's canvas is set one higher.
        /// </param>
        internal static void Ask(String message, Int32 aboveSortingOrder, Action apply, Action discard, ManualLogSource log)
        {
            // A second request while one is open is dropped; its actions never run.
            if (IsOpen)
            {
                return;
            }

            MenuManager manager = MenuManager.Instance
                ?? throw new InvalidOperationException("MenuManager.Instance is null; the confirm dialog cannot open.");
            var prefab = manager.GetPrefab<ConfirmActionMenu>()
                ?? throw new InvalidOperationException("MenuManager has no ConfirmActionMenu prefab.");

            var parameters = new ConfirmActionMenu.ConfirmActionMenuParameters
            {
                Title = "",
                Message = message,
                ConfirmMessage = KitStrings.ApplyLabelKey,
                CancelMessage = DiscardKey,
                OnConfirm = OnConfirm,
                OnCancel = OnCancel,
                CloseOnConfirm = true,
            };

            // Stored before opening so an answer arriving during OpenMenuPrefab already finds
            // them.
            _apply = apply;
            _discard = discard;
            _log = log;
            _menu = manager.OpenMenuPrefab(prefab, parameters);
            _openedAt = Time.unscaledTime;

            Canvas canvas = _menu.GetComponent<Canvas>();
            if (canvas == null)
            {
                // The menu is kept in a local, since Forget clears the field before the menu is
                // closed.
                Menu menu = _menu;
                Forget();
                menu.Close();
                throw new InvalidOperationException("The confirm dialog has no Canvas to raise.");
            }

            // One above the given canvas, e.g. 10 becomes 11, so the dialog draws over the page.
            canvas.sortingOrder = aboveSortingOrder + 1;
        }

        /// <summary>
        /// The answer's action is taken and every reference is dropped before it runs, so a
        /// later dialog never fires a previous one's action.
        /// </summary>
        private static void HandleConfirm(ConfirmActionMenu menu)
        {
            Action action = _apply;
            ManualLogSource log = _log;
            Forget();
            Run(action, "Applying", log);
        }

        /// <summary>
        /// Same order as confirming: references dropped first, then the discard action run.
        /// </summary>
        private static void HandleCancel(ConfirmActionMenu menu)
        {
            Action action = _discard;
            ManualLogSource log = _log;
            Forget();
            Run(action, "Discarding", log);
        }

        private static void Run(Action action, String what, ManualLogSource log)
        {
            try
            {
                // A missing action is ignored; a throwing one is logged, not passed to the game's
                // menu code.
                action?.Invoke();
            }
            catch (Exception ex)
            {
                log.LogError($"{what} the changes failed: {ex}");
            }
        }

        private static void Forget()
        {
            _apply = null;
            _discard = null;
            _log = null;
            _menu = null;
            // Recorded so IsBlockingInput still holds for the rest of the closing frame.
            _closedFrame = Time.frameCount;
        }
    }
}
