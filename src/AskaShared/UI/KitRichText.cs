using System;

namespace AskaShared.UI
{
    internal static class KitRichText
    {
        /// <summary>
        /// Text for a one-line rich-text field: every '&lt;' is wrapped in noparse so it is not
        /// read as a tag, and line breaks are shown as spaces.
        /// </summary>
        internal static String Plain(String text) => text.Replace("<", "<noparse><</noparse>").Replace('\r', ' ').Replace('\n', ' ');
    }
}
