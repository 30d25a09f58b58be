using System;

using UnityEngine;

namespace AskaShared.UI
{
    internal static class KitMarker
    {
        /// The mark, appended after a name with two spaces, in the given colour at 75% size.
        internal static String Suffix(String marker, Color color) =>
            $"  <color=#{ColorUtility.ToHtmlStringRGB(color)}><size=75%>{marker}</size></color>";
    }
}
