using System;
using System.Collections.Generic;

namespace AskaShared.UI
{
    /// <summary>
    /// The kit's own texts: a table keyed by name with one column per language, english being what
    /// a language without text shows.
    /// </summary>
    internal sealed class KitText
    {
        private const String FallbackLanguage = "english";

        private readonly Dictionary<String, Dictionary<String, String>> _table;

        private KitText(Dictionary<String, Dictionary<String, String>> table) => _table = table;

        internal static KitText Parse(String json) =>
            new KitText(System.Text.Json.JsonSerializer.Deserialize<Dictionary<String, Dictionary<String, String>>>(json)
                ?? throw new InvalidOperationException("The kit's string table is empty."));

        internal String Applied(String language) => Text("applied", language);
        internal String WorldReloadMarker(String language) => Text("world_reload_marker", language);

        /// <summary>The note naming the changed settings that wait for a world reload.</summary>
        internal String WorldReloadNote(String language, IReadOnlyList<String> names) =>
            String.Format(Text("world_reload_note", language), String.Join(", ", names));

        internal String AtOnceLine(String language) => Text("at_once_line", language);
        internal String WorldReloadLine(String language) => Text("world_reload_line", language);
        internal String ApplyChangesMessage(String language) => Text("apply_changes_message", language);

        /// <summary>The text in the language, else in english; a key the table lacks throws.</summary>
        private String Text(String key, String language)
        {
            if (!_table.TryGetValue(key, out Dictionary<String, String> row))
            {
                throw new KeyNotFoundException($"The kit's string table has no '{key}'.");
            }

            return row.TryGetValue(language, out String text) && !String.IsNullOrEmpty(text) ? text : row[FallbackLanguage];
        }
    }
}
