using System;
using UnityEngine;
using SSSGame.UI;

namespace AskaSettingsPlus
{
    // The game's world setup page and its tooltip-details panel, which the settings screen copies.
    // Both are found among the loaded objects, the menus' prefabs included; the page is never changed.
    internal static class WorldSetupParts
    {
        private const string TooltipDetailsType = "TooltipDetailsTabPage";

        internal static GameObject Page()
        {
            var pages = Resources.FindObjectsOfTypeAll<WorldCustomizationTabPage>();
            if (pages.Length == 0)
                throw new InvalidOperationException("The game's world setup page (WorldCustomizationTabPage) was not found.");
            return pages[0].gameObject;
        }

        // The panel is the part of the page that carries the game's tooltip-details script.
        internal static GameObject TooltipDetailsPage()
        {
            foreach (var component in Page().GetComponentsInChildren<Component>(true))
            {
                if (component.GetIl2CppType().Name == TooltipDetailsType)
                    return component.gameObject;
            }
            throw new InvalidOperationException($"The world setup page has no {TooltipDetailsType}.");
        }
    }
}
