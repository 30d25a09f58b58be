using System;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace AskaShared.UI
{
    /// <summary>
    /// Builds section captions from a copy of the game's page header.
    /// </summary>
    internal static class KitHeader
    {
        /// <summary>
        /// The game's own page header, copied as an inactive template: its icon pair and
        /// localized text components are removed, so the caption is whatever text is set.
        /// </summary>
        internal static GameObject Template(Transform source, Transform parent)
        {
            GameObject header = UiParts.CloneInto(source, parent);
            header.SetActive(false);
            // Removed so the game's components do not overwrite the caption set later.
            UiParts.Strip(header, "IconTextPairComponent");
            UiParts.StripAll(header, "LocalizedText");

            // The source's height, kept on a LayoutElement so the page's layout uses it.
            LayoutElement layout = header.GetComponent<LayoutElement>() ?? header.AddComponent<LayoutElement>();
            // Read from the source's current rect, so the source must already be laid out when
            // this is called.
            layout.preferredHeight = source.GetComponent<RectTransform>().rect.height;
            return header;
        }

        internal static TMP_Text Add(GameObject template, Transform parent, String text)
        {
            // Each caption is a fresh copy of the template; the template itself stays inactive.
            GameObject caption = UnityEngine.Object.Instantiate(template, parent, false);
            caption.SetActive(true);

            TMP_Text label = Title(caption);
            label.text = text;
            return label;
        }

        /// <summary>
        /// Relies on the header holding a child at TitleDiv/TitleText.
        /// </summary>
        internal static TMP_Text Title(GameObject header) => UiParts.Child(header.transform, "TitleDiv/TitleText").GetComponent<TMP_Text>();
    }
}
