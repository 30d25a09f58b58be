using System;

using UnityEngine;

using TMPro;

namespace AskaShared.UI
{
    /// <summary>
    /// A description box copied from the game's tooltip-details panel: shown with a text, sized to
    /// it, and placed by the pointer.
    /// </summary>
    internal sealed class KitTooltip
    {
        /// <summary>The room between the pointer and the box.</summary>
        private const Single PointerGap = 16f;

        private readonly RectTransform _box;
        private readonly TMP_Text _text;
        private readonly RectTransform _canvas;
        private readonly Single _width;

        private KitTooltip(RectTransform box, RectTransform canvas)
        {
            _box = box;
            _canvas = canvas;
            _text = UiParts.Child(box, "Text (TMP)").GetComponent<TMP_Text>()
                ?? throw new InvalidOperationException("The tooltip panel's 'Text (TMP)' has no text.");
            _width = box.sizeDelta.x;
        }

        /// <summary>
        /// The box, hidden, as the LAST child of <paramref name="parent"/>, anchored and pivoted at
        /// its top-left so it is placed from the parent's top-left.
        /// </summary>
        internal static KitTooltip Build(Transform source, Transform parent)
        {
            GameObject copy = UiParts.CloneInto(source, parent);
            copy.SetActive(false);
            // The game's script would drive the panel as its own tooltip page.
            UiParts.StripAll(copy, "TooltipDetailsTabPage");

            RectTransform box = copy.GetComponent<RectTransform>();
            box.anchorMin = new Vector2(0f, 1f);
            box.anchorMax = new Vector2(0f, 1f);
            box.pivot = new Vector2(0f, 1f);
            return new KitTooltip(box, parent.GetComponent<RectTransform>());
        }

        internal Boolean IsShown => _box.gameObject.activeSelf;

        /// <summary>
        /// Shows the text at the box's own width, the height fitted to the text: the padding around
        /// the text stays as the panel has it.
        /// </summary>
        internal void Show(String text)
        {
            _text.text = text;
            _box.sizeDelta = new Vector2(_width, _box.sizeDelta.y);
            Single padding = _box.rect.height - _text.rectTransform.rect.height;
            Single height = _text.GetPreferredValues(text, _text.rectTransform.rect.width, 0f).y;
            _box.sizeDelta = new Vector2(_width, height + padding);
            _box.gameObject.SetActive(true);
        }

        /// <summary>
        /// The box below and right of a screen-pixel pointer, flipped to its other side where it would
        /// leave the screen.
        /// </summary>
        internal void Follow(Vector2 pointer)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_canvas, pointer, null, out Vector2 local);
            Rect screen = _canvas.rect;
            Vector2 size = _box.sizeDelta;

            Single left = local.x + PointerGap;
            if (left + size.x > screen.xMax)
            {
                left = local.x - PointerGap - size.x;
            }

            Single top = local.y - PointerGap;
            if (top - size.y < screen.yMin)
            {
                top = local.y + PointerGap + size.y;
            }

            left = Mathf.Clamp(left, screen.xMin, screen.xMax - size.x);
            top = Mathf.Clamp(top, screen.yMin + size.y, screen.yMax);
            _box.anchoredPosition = new Vector2(left - screen.xMin, top - screen.yMax);
        }

        internal void Hide() => _box.gameObject.SetActive(false);
    }
}
