using System.Collections.Generic;

namespace AskaSettingsPlus
{
    internal enum EffectTiming
    {
        // Applies as soon as the value is saved.
        AtOnce,
        // Takes effect only after the world reloads.
        WorldReload
    }

    // Most categories apply as soon as their value is saved. The two listed here take effect
    // only after the world reloads.
    internal static class EffectTimings
    {
        private static readonly Dictionary<string, EffectTiming> ByCategory = new Dictionary<string, EffectTiming>
        {
            ["custom.villager.survival"] = EffectTiming.WorldReload,
            ["custom.player.stats"] = EffectTiming.WorldReload
        };

        internal static EffectTiming Of(string categoryKey)
        {
            EffectTiming timing;
            // Any key absent from the table, including unknown ones, is treated as applying at
            // once.
            return ByCategory.TryGetValue(categoryKey, out timing) ? timing : EffectTiming.AtOnce;
        }
    }
}
