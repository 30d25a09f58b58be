using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SandSailorStudio.Localization;

namespace AskaShared.UI
{
/// <summary>
/// The strings this kit owns, read from its embedded table in the game's current language.
/// </summary>
    internal static class KitStrings
    {
        /// <summary>
        /// The same key the confirm dialog uses for its confirm button.
        /// </summary>
        internal const String ApplyLabelKey = "common.apply";

        internal static String Applied => Text().Applied(Language());

        /// <summary>
        /// The marker a setting that needs a world reload wears beside its name.
        /// </summary>
        internal static String WorldReloadMarker => Text().WorldReloadMarker(Language());

        internal static String WorldReloadNote(IReadOnlyList<String> names) => Text().WorldReloadNote(Language(), names);

        /// <summary>
        /// The lines that say when a change takes effect: at once, or after a world reload.
        /// </summary>
        internal static String AtOnceLine => Text().AtOnceLine(Language());
        internal static String WorldReloadLine => Text().WorldReloadLine(Language());

        /// <summary>
        /// The body of the confirmation shown before changes are applied.
        /// </summary>
        internal static String ApplyChangesMessage => Text().ApplyChangesMessage(Language());

        /// <summary>
        /// The table is read once and cached; a missing resource throws on every call since nothing
        /// is cached.
        /// </summary>
        private static KitText Text()
        {
            if (_text != null)
                {
                    return _text;
                }

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AskaShared.UI.Strings.json")
                ?? throw new InvalidOperationException("The embedded resource 'AskaShared.UI.Strings.json' is missing."))
                {
                    using (var reader = new StreamReader(stream))
                        {
                            _text = KitText.Parse(reader.ReadToEnd());
                            return _text;
                        }
                }
        }

        /// <summary>The game's own name for the current language, read off the game's own manager.</summary>
        private static String Language()
        {
            LocalizationManager manager = LocalizationManager.Instance;
            // Unlike ModStrings, english is passed on under its enum name rather than mapped to a
            // fallback column.
            return manager == null ? "english" : manager.SystemLanguage.ToString();
        }

        private static KitText _text;
    }
}
