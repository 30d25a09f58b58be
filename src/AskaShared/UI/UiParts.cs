using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using TMPro;
using Il2CppInterop.Runtime;

namespace AskaShared.UI
{
    /// <summary>
    /// The small steps every kit builder takes on the game's own objects: copying, stripping,
    /// finding by path, new rects and hooked buttons.
    /// </summary>
    internal static class UiParts
    {
        /// <summary>
        /// A copy of <paramref name="source"/> under <paramref name="parent"/>, local layout kept.
        /// References inside the copy point into the copy; the source's name and active state are
        /// kept.
        /// </summary>
        internal static GameObject CloneInto(Transform source, Transform parent)
        {
            GameObject copy = UnityEngine.Object.Instantiate(source.gameObject, parent, false);
            copy.name = source.name;
            return copy;
        }

        /// <summary>
        /// Destroys, at once, the components on <paramref name="root"/> whose type has one of the
        /// names.
        /// </summary>
        internal static void Strip(GameObject root, params String[] typeNames) => Destroy(root.GetComponents<Component>(), typeNames);

        /// <summary>The same for <paramref name="root"/> and every descendant, inactive ones included.</summary>
        internal static void StripAll(GameObject root, params String[] typeNames) => Destroy(root.GetComponentsInChildren<Component>(true), typeNames);

        private static void Destroy(Component[] components, String[] typeNames)
        {
            foreach (Component component in components)
            {
                // Immediate, since texts are set right after and must not be restored by what goes.
                if (component != null && Array.IndexOf(typeNames, component.GetIl2CppType().Name) >= 0)
                {
                    UnityEngine.Object.DestroyImmediate(component);
                }
            }
        }

        /// <summary>
        /// The descendant at a '/'-separated path of names, inactive ones included. A missing one
        /// throws, so a changed prefab fails loudly.
        /// </summary>
        internal static Transform Child(Transform root, String path) =>
            root.Find(path) ?? throw new InvalidOperationException($"'{root.name}' has no '{path}'.");

        /// <summary>
        /// A button on <paramref name="target"/> tinting <paramref name="graphic"/>, resting at
        /// <paramref name="rest"/>.
        /// </summary>
        internal static Button HoverButton(GameObject target, Graphic graphic, Color rest)
        {
            Button button = target.GetComponent<Button>() ?? target.AddComponent<Button>();
            button.targetGraphic = graphic;
            button.transition = Selectable.Transition.ColorTint;
            ColorBlock colors = button.colors;
            colors.normalColor = rest;
            colors.selectedColor = rest;
            colors.disabledColor = rest;
            button.colors = colors;
            return button;
        }

        /// <summary>
        /// Calls <paramref name="onClick"/> on every click. The converted delegate goes into
        /// <paramref name="keepAlive"/> so it is not collected while the button still calls it.
        /// </summary>
        internal static void Hook(Button button, Action onClick, List<object> keepAlive)
        {
            UnityAction action = DelegateSupport.ConvertDelegate<UnityAction>(onClick);
            keepAlive.Add(action);
            button.onClick.AddListener(action);
        }

        internal static RectTransform NewRect(String name, Transform parent)
        {
            RectTransform rect = new GameObject(name).AddComponent<RectTransform>();
            rect.SetParent(parent, false);
            return rect;
        }

        /// <summary>Fills the parent: anchors at its corners, no offsets.</summary>
        internal static void Stretch(RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// A button's label: its first text, on the object that also holds the label's
        /// LocalizedText.
        /// </summary>
        internal static TMP_Text Label(Transform button) =>
            button.GetComponentInChildren<TMP_Text>(true) ?? throw new InvalidOperationException($"'{button.name}' has no label.");
    }
}
