/*
 * Holds the sections and categories of world customization selectors shown on a page, and helpers
 * that place copied controls in column layouts. A ShownSection keeps a title key, its layout
 * object and its categories in order, and each ShownCategory keeps a title key and its selectors.
 * SideBySideLayout clones a prefab inactive, finds and titles a category's column, then finds each
 * setting's slot inside that column.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using SandSailorStudio.WorldGen;

namespace AskaSettingsPlus
{
    internal sealed class ShownSection
    {
        internal String TitleKey;
        internal GameObject Layout;
        internal readonly List<ShownCategory> Categories = new();
    }

    internal sealed class ShownCategory
    {
        internal String TitleKey;
        internal readonly List<WorldCustomizationSelector> Settings = new();
    }

    internal static class SideBySideLayout
    {
        internal static GameObject Clone(GameObject prefab, Transform parent)
        {
            // The copy starts inactive and loses every TransformEventsHelper, so the caller can
            // set it up before it shows.
            GameObject option = AskaShared.UI.UiParts.CloneInto(prefab.transform, parent);
            option.SetActive(false);
            AskaShared.UI.UiParts.StripAll(option, "TransformEventsHelper");
            return option;
        }

        internal static RectTransform Column(WorldCustomizationLayout layout, String categoryKey, String title)
        {
            GameObject content = layout.GetContentParent(categoryKey);
            // A layout that hands back itself, or nothing, has no separate column for this key,
            // and the caller gets null instead of the whole layout.
            if (content == null || content == layout.gameObject)
                {
                    return null;
                }

            WorldCustomizationLayout column = content.GetComponent<WorldCustomizationLayout>();
            if (column != null)
                {
                    column.SetSectionName(title);
                }

            return content.GetComponent<RectTransform>();
        }

        internal static RectTransform Slot(RectTransform column, WorldCustomizationSelector setting)
        {
            WorldCustomizationLayout layout = column.GetComponent<WorldCustomizationLayout>();
            // A column without its own WorldCustomizationLayout takes every setting directly, so
            // the column itself is the slot.
            return layout != null ? layout.GetContentParent(setting.name).GetComponent<RectTransform>() : column;
        }
    }

}
