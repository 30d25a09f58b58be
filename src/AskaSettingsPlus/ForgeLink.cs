using AskaShared.Game;

namespace AskaSettingsPlus
{
    // Entry points for another settings page's Settings Plus row. Direct calls, not reflection.
    public static class ForgeLink
    {
        /// Opens Settings Plus on top of the current menu.
        public static void Open() => SettingsPanel.Open();

        /// Null when the group may be edited right now.
        public static string GetBlockedReason()
        {
            // The key is localized only when present, so a null from SettingsPanel stays null
            // here.
            var reason = SettingsPanel.BlockedReasonKey();
            return reason == null ? null : ModStrings.Get(reason);
        }
    }
}
