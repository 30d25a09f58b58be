using System;
using UnityEngine;
using UnityEngine.UI;

namespace AskaShared.UI
{
internal static class KitButton
    {
        /// <summary>
        /// A copy of one of the game's buttons under <paramref name="parent"/>, hooked to
        /// <paramref name="onClick"/>.
        /// </summary>
        internal static Button Build(Transform source, Transform parent, Action onClick, System.Collections.Generic.List<object> keepAlive)
        {
            // The clone is made before the check, so a source without a Button still leaves its
            // copy under the parent.
            Button button = UiParts.CloneInto(source, parent).GetComponent<Button>();
                    if (button == null)
                        {
                            throw new InvalidOperationException($"'{source.name}' has no Button.");
                        }

                    // keepAlive holds the hooked handler so it is not collected while the button
                    // still calls it.
                    UiParts.Hook(button, onClick, keepAlive);
                    return button;
        }
    }
}
