// Stand-in for Unity's UI packages (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems, the
// Input System's InputAction) and TextMeshPro: components that keep their state in fields, events that
// call their persistent and runtime listeners, selection, and a layout pass for vertical layout groups
// and content size fitters. Not the real packages: nothing is drawn, and text size is an estimate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public enum UnityEventCallState { Off = 0, RuntimeOnly = 2 }

    public sealed class UnityAction : Il2CppSystem.MulticastDelegate { }

    public sealed class UnityAction<T0> : Il2CppSystem.MulticastDelegate
    {
        public static implicit operator UnityAction<T0>(Action<T0> d) => new() { Managed = d };
    }

    // A call saved with the object it was set up on: a method by name on a target.
    internal sealed class PersistentCall
    {
        internal Object Target;
        internal string MethodName;
        internal UnityEventCallState State = UnityEventCallState.RuntimeOnly;
    }

    public abstract class UnityEventBase : Il2CppSystem.Object, ICopyable
    {
        internal List<PersistentCall> Persistent = new();
        internal List<Il2CppSystem.Delegate> Listeners = new();

        public int GetPersistentEventCount() => Persistent.Count;
        public string GetPersistentMethodName(int index) => Persistent[index].MethodName;
        public void SetPersistentListenerState(int index, UnityEventCallState state) => Persistent[index].State = state;
        public void RemoveAllListeners() => Listeners.Clear();

        internal void AddPersistentListener(Object target, string methodName) =>
            Persistent.Add(new PersistentCall { Target = target, MethodName = methodName });

        protected void Run(object[] args)
        {
            foreach (var call in Persistent.ToList())
            {
                if (call.State == UnityEventCallState.Off || call.Target == null) continue;
                // Only parameterless methods run, so a persistent call saved with an argument is
                // skipped; Unity also invokes persistent calls that carry an argument.
                var method = call.Target.GetType().GetMethod(call.MethodName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                method?.Invoke(call.Target, null);
            }
            foreach (var listener in Listeners.ToList()) listener.Call(args);
        }

        object ICopyable.CopyWith(Func<object, object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            copy.Persistent = Persistent.Select(c => new PersistentCall
                { Target = (Object)map(c.Target), MethodName = c.MethodName, State = c.State }).ToList();
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Listeners.Add(call);
        public void Invoke() => Run(Array.Empty<object>());
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);
        public void Invoke(T0 arg0) => Run(new object[] { arg0 });
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// This only stores the object; Unity's EventSystem also sends deselect to the old
        /// selection and select to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace UnityEngine.InputSystem
{
    public sealed class InputAction : Il2CppSystem.Object
    {
        private float _value;
        private int _frame = -1;

        public InputAction(string name) => this.name = name;

        public string name { get; }

        // Performed, with this value, in the coming frame.
        internal void Press(float value)
        {
            _value = value;
            _frame = Time.frameCount + 1;
        }

        /// <summary>
        /// The stored float is unboxed as TValue, so other value types throw InvalidCastException,
        /// and it reads 0 after that frame; the Input System returns the control's current value
        /// while it is held.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct =>
            (TValue)(object)(_frame == Time.frameCount ? _value : 0f);

        public bool WasPerformedThisFrame() => _frame == Time.frameCount;
        public bool WasPressedThisFrame() => _frame == Time.frameCount;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool fillCenter { get; set; } = true;
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint }

        /// <summary>
        /// All colours start white here; Unity's default block tints highlighted, pressed, selected
        /// and disabled darker, and makes disabled half transparent.
        /// </summary>
        public ColorBlock colors { get; set; } = new()
        {
            normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white,
            selectedColor = Color.white, disabledColor = Color.white, colorMultiplier = 1f, fadeDuration = 0.1f
        };
        public Navigation navigation { get; set; } = new() { mode = Navigation.Mode.Automatic };
        public Graphic targetGraphic { get; set; }
        public Transition transition { get; set; } = Transition.ColorTint;

        public void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        /// <summary>
        /// Nothing here invokes onClick; Unity's Button invokes it on a pointer click or a submit
        /// while it is interactable.
        /// </summary>
        public ButtonClickedEvent onClick { get; set; } = new();
    }

    public class Slider : Selectable { }

    public class Scrollbar : Selectable { }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public float scrollSensitivity { get; set; } = 1f;
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour { }

    public class LayoutElement : UIBehaviour
    {
        public float preferredHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public TextAnchor childAlignment { get; set; }
        public RectOffset padding { get; set; } = new();

        internal abstract float Arrange();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }
        public bool childForceExpandWidth { get; set; }
        public bool childForceExpandHeight { get; set; }
    }

    // Its active children stacked top-down in sibling order, each at its preferred height; it returns
    // the height they take.
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>
        /// Alignment, side padding and the control and force-expand flags are ignored: children
        /// keep their width and take LayoutElement.preferredHeight or their current height, where
        /// Unity's group honours those settings and reads sizes from text and other layout
        /// components.
        /// </summary>
        internal override float Arrange()
        {
            float top = padding.top;
            var children = transform.Children.OfType<RectTransform>().Where(c => c.gameObject.activeSelf).ToList();
            foreach (var child in children)
            {
                var element = child.GetComponent<LayoutElement>();
                float height = element != null && element.preferredHeight >= 0f ? element.preferredHeight : child.rect.height;
                child.anchorMin = new Vector2(child.anchorMin.x, 1f);
                child.anchorMax = new Vector2(child.anchorMax.x, 1f);
                child.sizeDelta = new Vector2(child.sizeDelta.x, height);
                child.anchoredPosition = new Vector2(child.anchoredPosition.x, -(top + (1f - child.pivot.y) * height));
                top += height + spacing;
            }
            return top - (children.Count > 0 ? spacing : 0f) + padding.bottom;
        }
    }

    // Its active children side by side, left to right in sibling order, each at its own width.
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override float Arrange()
        {
            float left = padding.left;
            foreach (var child in transform.Children.OfType<RectTransform>().Where(c => c.gameObject.activeSelf))
            {
                float width = child.rect.width;
                child.anchorMin = new Vector2(0f, child.anchorMin.y);
                child.anchorMax = new Vector2(0f, child.anchorMax.y);
                child.sizeDelta = new Vector2(width, child.sizeDelta.y);
                child.anchoredPosition = new Vector2(left + child.pivot.x * width, child.anchoredPosition.y);
                left += width + spacing;
            }
            // This returns the group's own height, so a vertical fitter on it changes nothing;
            // Unity's group reports a preferred height taken from its children.
            return ((RectTransform)transform).rect.height;
        }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    internal static class LayoutPass
    {
        internal static void Run(GameObject at)
        {
            if (!at.activeSelf) return;
            foreach (var child in at.transform.Children.ToList()) Run(child.gameObject);
            var group = at.GetComponent<LayoutGroup>();
            if (group == null) return;
            float height = group.Arrange();
            var fitter = at.GetComponent<ContentSizeFitter>();
            // Only verticalFit acts here; Unity's fitter also applies horizontalFit.
            if (fitter != null && fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize && at.transform is RectTransform rect)
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, height - (rect.rect.height - rect.sizeDelta.y));
        }
    }
}

namespace TMPro
{
    using UnityEngine;

    public enum TextAlignmentOptions { TopLeft, Center }
    public enum TextOverflowModes { Overflow, Ellipsis }

    public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 20f;
        public float fontSizeMin { get; set; } = 10f;
        public float fontSizeMax { get; set; } = 20f;
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;
        public TextAlignmentOptions alignment { get; set; }
        public TextOverflowModes overflowMode { get; set; }

        // An estimate: each character half the font size wide, each line 1.2 font sizes high, wrapped at
        // 'width' (none when it is 0); tags take no room.
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var plain = Regex.Replace(text ?? "", "<[^>]*>", "");
            float charWidth = fontSize * 0.5f;
            int perLine = width > 0f ? Math.Max(1, (int)(width / charWidth)) : int.MaxValue;
            var lines = plain.Split('\n');
            int count = lines.Sum(line => 1 + Math.Max(0, line.Length - 1) / perLine);
            float longest = lines.Max(line => line.Length) * charWidth;
            return new Vector2(width > 0f ? Math.Min(longest, width) : longest, count * fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : UnityEngine.UI.Selectable { }
}
