using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using TMPro;

namespace AskaShared.UI
{
    /// <summary>
    /// A note of one or more coloured lines, shown under the field it belongs to. Its text
    /// shrinks to fit, down to 60% of the label's own font size.
    /// </summary>
    internal sealed class KitNote
    {
        /// <summary>
        /// Vertical space between the caption and the note below it, in layout units.
        /// </summary>
        private const Single Gap = 2f;

        private KitNote(TMP_Text label, Single lineHeight)
        {
            Label = label;
            RestColor = label.color;
            // The starting position is kept, so every Show is measured from the original place.
            _position = label.rectTransform.anchoredPosition;
            _lineHeight = lineHeight;
        }

        internal TMP_Text Label { get; }
        internal Color RestColor { get; }

        /// <summary>A copy of the caption placed directly under it.</summary>
        internal static KitNote Under(TMP_Text caption, Single width)
        {
            TMP_Text copy = UiParts.CloneInto(caption.transform, caption.transform.parent).GetComponent<TMP_Text>();
            copy.name = "Note";

            RectTransform rect = copy.rectTransform;
            RectTransform source = caption.rectTransform;
            // Placed one caption height plus the gap lower, with the same height as the caption.
            rect.anchoredPosition = source.anchoredPosition - new Vector2(0f, source.sizeDelta.y + Gap);
            rect.sizeDelta = new Vector2(width, source.sizeDelta.y);

            return From(copy);
        }

        /// <summary>The same note over a label that is already on the page.</summary>
        internal static KitNote From(TMP_Text label)
        {
            label.richText = true;
            label.enableWordWrapping = false;
            label.enableAutoSizing = true;
            // The current size becomes the maximum, so auto-sizing only shrinks the text.
            label.fontSizeMax = label.fontSize;
            label.fontSizeMin = label.fontSize * 0.6f;

            return new KitNote(label, label.rectTransform.sizeDelta.y);
        }

        /// <summary>
        /// A sibling that must not overlap the note when it grows: pushed down by however
        /// far the lines grow past one line, and given its place back when they do not.
        /// </summary>
        internal void Push(RectTransform below)
        {
                    _below = below;
                    // The sibling's top offset at this time is its place when the note shows a
                    // single line.
                    _belowTop = below.offsetMax;
        }

        /// <summary>
        /// Shows the lines, each in its own colour. The note keeps its top edge and grows
        /// downward by one line height per extra line; a pushed sibling moves down with it.
        /// </summary>
        internal void Show(IReadOnlyList<(String Text, Color Color)> lines)
        {
            Label.text = String.Join("\n", lines.Select(line => $"<color=#{ColorUtility.ToHtmlStringRGB(line.Color)}>{line.Text}</color>"));

            // An empty list counts as one line, so the note never shrinks below its first line.
            Single height = (Math.Max(1, lines.Count) - 1) * _lineHeight;
            RectTransform rect = Label.rectTransform;
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, _lineHeight + height);
            // Shifting by the pivot's lower share keeps the top edge fixed: three lines at 20 each
            // with pivot 0.5 grow by 40 and move down 20.
            rect.anchoredPosition = _position - new Vector2(0f, height * (1f - rect.pivot.y));

            if (_below != null)
            {
                _below.offsetMax = _belowTop - new Vector2(0f, height);
            }
        }

        private readonly Vector2 _position;
        private readonly Single _lineHeight;

        // The sibling under the note, if one was pushed, and its original top offset.
        private RectTransform _below;
        private Vector2 _belowTop;
    }
}
