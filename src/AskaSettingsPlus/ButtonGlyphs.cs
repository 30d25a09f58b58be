using System.Collections.Generic;
using AskaShared.UI;
using SandSailorStudio.UI;
using SSSGame;
using SSSGame.UI;
using UnityEngine;

namespace AskaSettingsPlus
{
    // The glyphs a page needs, each copied from the game's Settings menu prefab and parented under
    // `parent`. The clones come back SWITCHED OFF; the caller switches them on once the page is
    // actually showing.
    //
    // Apply and Reset come straight from the prefab's buttons. The two page-navigation hints come
    // from the prefab's controls page and are bound to the game's page-navigation action.
    internal static class ButtonGlyphs
    {
        private const string ApplyGlyph = "Panel/ButtonApply/Glyph";
        private const string ResetGlyph = "Panel/ButtonReset/Glyph";

        // The controls page's pair of page hints (label + glyph), bound to the game's
        // page-navigation action through `GlyphDisplayComponent._controllerInputActionCache`.
        private const string StripStartGlyph = "Panel/ControlsPage/Keyboard & Gamepad/TabsButtons/LayoutGroup/Tutorial";
        private const string StripEndGlyph = "Panel/ControlsPage/Keyboard & Gamepad/TabsButtons/LayoutGroup/Tutorial (1)";

        /// <summary>
        /// Indexes into the returned list follow the order of the Clone calls in Add, matching
        /// Apply, Reset, SectionBefore and SectionAfter below; reordering either side breaks every
        /// caller that indexes by these constants.
        /// </summary>
        internal const int Apply = 0;
        internal const int Reset = 1;
        internal const int SectionBefore = 2;
        internal const int SectionAfter = 3;

        /// <summary>
        /// Throws when the Settings menu prefab is missing or a glyph path lacks a
        /// GlyphDisplayComponent, so a changed prefab fails loudly instead of yielding a short
        /// list.
        /// </summary>
        internal static List<GlyphDisplayComponent> Add(Transform parent)
        {
            var prefab = MenuManager.Instance.GetPrefab<SettingsMenu>();
            if (prefab == null) throw new System.InvalidOperationException("MenuManager has no SettingsMenu prefab.");

            var menu = prefab.transform;
            var glyphs = new List<GlyphDisplayComponent>
            {
                Clone(menu, ApplyGlyph, parent), Clone(menu, ResetGlyph, parent),
                Clone(menu, StripStartGlyph, parent), Clone(menu, StripEndGlyph, parent)
            };

            // Both strip hints share the one page-navigation action; the Apply and Reset clones
            // keep whatever binding the prefab gave them.
            var navigate = InputManager.controls.MenuControls.PageNavigation;
            glyphs[SectionBefore]._controllerInputActionCache = navigate;
            glyphs[SectionAfter]._controllerInputActionCache = navigate;
            return glyphs;
        }

        static GlyphDisplayComponent Clone(Transform menu, string path, Transform parent)
        {
            var copy = UiParts.CloneInto(UiParts.Child(menu, path), parent);
            // Switched off right after cloning so the glyph never shows before the page itself
            // does.
            copy.SetActive(false);   // stays off until the page shows - see the class comment
            var glyph = copy.GetComponent<GlyphDisplayComponent>();
            if (glyph == null) throw new System.InvalidOperationException($"The Settings menu's '{path}' has no GlyphDisplayComponent.");
            return glyph;
        }
    }
}
