using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx.Logging;

using SandSailorStudio.Localization;

namespace AskaShared.Game
{
/// <summary>
/// All the visible text of a mod, so it follows the game's language like the game's own text
/// does instead of being one language for everybody.
///
/// One JSON table embedded in the assembly, keyed by name, with one column per language; the
/// column names are the game's own (<see cref="Language"/>). English is what a string uses when
/// the current language has no text for it.
/// </summary>
///
/// <remarks>
/// <para>
/// <code>ModStrings.Init(Log, Name); var s = ModStrings.Get("some.key", value);</code>
/// </para>
///
/// <para>
/// <c>{0}</c>, <c>{1}</c>, the usual string format.
/// </para>
///
/// <para>
/// A key with no text shows the key and warns once.
/// </para>
/// </remarks>
    public static class ModStrings
    {
        /// <summary>
        /// The column used when the current language has no text, and the only column a key must
        /// have.
        /// </summary>
        private const String FallbackLanguage = "english";
        private static readonly Regex Placeholder = new Regex("\\{\\d+\\}");
        /// <summary>
        /// Holds the ids already warned about, so each missing key or key/language pair is logged
        /// once per session.
        /// </summary>
        private static readonly HashSet<String> _warned = new HashSet<String>();

        private static ManualLogSource _log;
        private static String _prefix;
        private static Dictionary<String, Dictionary<String, String>> _table;
        private static bool _loadFailed;

        /// <summary>Where warnings report, and the prefix they carry.</summary>
        public static void Init(ManualLogSource log, String logPrefix)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _prefix = logPrefix ?? throw new ArgumentNullException(nameof(logPrefix));
        }

        /// <summary>
        /// The text of <paramref name="key"/> in the current language, its english when that key
        /// has no text for it, and the key itself when it has no text at all (a warning once).
        /// </summary>
        public static String Get(String key)
            => Lookup(key);

        /// <summary>
        /// The text of <paramref name="key"/> in the current language with <c>{0}</c>, <c>{1}</c>...
        /// filled in. A text that cannot be formatted is returned unfilled with a warning.
        /// </summary>
        public static String Get(String key, params Object[] args)
        {
            String text = Lookup(key);
            // With no arguments the text is returned as is, so a literal brace in it never throws.
            if (args == null || args.Length == 0)
                {
                    return text;
                }

            try
            {
                // A FormatException is caught below; too few arguments for the placeholders also
                // raises one.
                return String.Format(text, args);
            }
            catch (FormatException ex)
            {
                _log.LogWarning($"{_prefix} '{key}' has a bad placeholder: {ex.Message}");
                return text;
            }
        }

        private static String Lookup(String key)
        {
            // Lookups need the log for their warnings, so using the table before Init is an error
            // rather than silent.
            if (_log == null)
                {
                    throw new InvalidOperationException("ModStrings.Get was called before ModStrings.Init.");
                }

            Dictionary<String, Dictionary<String, String>> table = Table();
            // A table that failed to load makes every string show its key; the failure was logged
            // once when loading.
            if (table == null)
                {
                    return key;
                }

            Dictionary<String, String> row;
            String english;
            // A key with no english text counts as missing even when other languages have it.
            if (!table.TryGetValue(key, out row) || !row.TryGetValue(FallbackLanguage, out english) || String.IsNullOrEmpty(english))
                {
                    WarnOnce(key, $"'{key}' has no english text; showing the key");
                    return key;
                }

            String language = CurrentLanguage();
            // An empty translation is treated like a missing one and falls back to english.
            if (row.TryGetValue(language, out String translated) && !String.IsNullOrEmpty(translated))
                {
                    return translated;
                }

            // Warned per key and language, so switching language can warn again for the same key.
            WarnOnce(key + "/" + language, $"'{key}' has no {language} text; showing english");
            return english;
        }

        /// The game's own name for the language (<see cref="Language"/> are the column names too).
        private static String CurrentLanguage()
        {
            LocalizationManager manager = LocalizationManager.Instance;
            // Before the manager exists the text is english.
            return manager == null ? FallbackLanguage : Name(manager.SystemLanguage);
        }

        /// <summary>
        /// A language's column name: english maps to the fallback column, every other language
        /// to its own name.
        /// </summary>
        private static String Name(Language language)
            => language == Language.english ? FallbackLanguage : language.ToString();

        private static void WarnOnce(String id, String message)
        {
            if (_warned.Add(id))
                {
                    _log.LogWarning($"{_prefix} {message}");
                }
        }

        private static Dictionary<String, Dictionary<String, String>> Table()
        {
            // A failed load is not retried; _loadFailed keeps it null from then on.
            if (_table != null || _loadFailed)
                {
                    return _table;
                }

            Assembly assembly = Assembly.GetExecutingAssembly();
            // The resource is named after the assembly, so each mod reads its own table, e.g.
            // "MyMod.Strings.json".
            String resource = assembly.GetName().Name + ".Strings.json";
            try
            {
                using (Stream stream = assembly.GetManifestResourceStream(resource))
                    {
                        if (stream == null)
                            {
                                throw new InvalidOperationException($"the embedded resource '{resource}' is missing");
                            }

                        using (var reader = new StreamReader(stream))
                            {
                                _table = System.Text.Json.JsonSerializer.Deserialize<Dictionary<String, Dictionary<String, String>>>(
                                    reader.ReadToEnd());
                            }
                    }
            }
            catch (Exception ex)
            {
                // The flag stops every later lookup from retrying and logging the error again.
                _loadFailed = true;
                _log.LogError($"{_prefix} the string table could not be read, every string shows its key: {ex}");
            }

            return _table;
        }
    }
}
