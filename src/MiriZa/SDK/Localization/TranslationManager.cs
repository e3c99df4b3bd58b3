/*
 * Resolves display text for the current language. The language is read lazily from PlayerPrefs, or
 * guessed from the system language, and SetLanguage overwrites it and pushes the change to every
 * live ITranslatable component. The dictionaries for all languages are parsed together on the
 * first lookup, under a lock, and kept from then on. A language whose file fails to load is simply
 * absent, so its lookups fall through to English.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MiriZa.SDK.Localization
{
    /// <summary>
    /// Texts by key for the current language, read from the Resources text files
    /// "Languages/english" and "Languages/russian" (lines "Key" = "Value";). Lookups ignore case,
    /// fall back to English, then to the key itself.
    /// </summary>
    public static class TranslationManager
    {
        private const string LanguagePrefsKey = "Language";
        private const TranslationLanguage DefaultLanguage = TranslationLanguage.English;

        private static readonly Dictionary<TranslationLanguage, string> LanguagePaths =
            new Dictionary<TranslationLanguage, string>
            {
                {TranslationLanguage.English, "Languages/english"},
                {TranslationLanguage.Russian, "Languages/russian"},
            };

        private static readonly object Sync = new object();
        private static Dictionary<TranslationLanguage, Dictionary<string, string>> _translations;
        /// <summary>
        /// Null until Language is first read or SetLanguage runs.
        /// </summary>
        private static TranslationLanguage? _language;

        public static TranslationLanguage Language
        {
            get
            {
                if (_language == null)
                    _language = LoadLanguage();
                return _language.Value;
            }
        }

        /// <summary>
        /// Stores the choice and refreshes every live translatable component.
        /// </summary>
        public static void SetLanguage(TranslationLanguage language)
        {
            _language = language;
            // Persisted so that LoadLanguage restores this choice on the next launch; Save flushes
            // it at once instead of waiting for quit.
            PlayerPrefs.SetInt(LanguagePrefsKey, (int) language);
            PlayerPrefs.Save();

            // FindObjectsOfType skips inactive objects, so components on inactive objects keep
            // their old texts until they refresh themselves.
            foreach (var found in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)))
            {
                if (found is ITranslatable translatable)
                    translatable.RefreshTranslation();
            }
        }

        public static string GetTranslation(string key)
        {
            // Null or empty keys come back unchanged without touching the language files.
            if (string.IsNullOrEmpty(key)) return key;

            var translations = Translations;
            string value;
            // Example: with Language Russian and a key present only in the English file, the
            // English text is returned; a key missing from both logs a warning and returns the key
            // itself.
            if (translations.TryGetValue(Language, out var dictionary) && dictionary.TryGetValue(key, out value))
                return value;
            if (translations.TryGetValue(DefaultLanguage, out dictionary) && dictionary.TryGetValue(key, out value))
                return value;

            Debug.LogWarning("TranslationManager: no translation for " + key);
            return key;
        }

        private static TranslationLanguage LoadLanguage()
        {
            // -1 means nothing is stored; any int outside the enum, such as 5, also falls through
            // to the system-language guess.
            var stored = PlayerPrefs.GetInt(LanguagePrefsKey, -1);
            if (Enum.IsDefined(typeof(TranslationLanguage), stored))
                return (TranslationLanguage) stored;

            // Russian, Ukrainian and Belarusian systems get Russian; every other system language
            // gets English.
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Russian:
                case SystemLanguage.Ukrainian:
                case SystemLanguage.Belarusian:
                    return TranslationLanguage.Russian;
                default:
                    return DefaultLanguage;
            }
        }

        private static Dictionary<TranslationLanguage, Dictionary<string, string>> Translations
        {
            get
            {
                lock (Sync)
                {
                    // Once built, the cache is never rebuilt, so a missing language file is not
                    // retried later.
                    if (_translations != null) return _translations;

                    _translations = new Dictionary<TranslationLanguage, Dictionary<string, string>>();
                    foreach (var pair in LanguagePaths)
                    {
                        var asset = Resources.Load(pair.Value, typeof(TextAsset)) as TextAsset;
                        if (asset == null)
                        {
                            Debug.LogError("TranslationManager: missing language file " + pair.Value);
                            continue;
                        }

                        _translations.Add(pair.Key, Parse(asset.text));
                    }

                    return _translations;
                }
            }
        }

        private static Dictionary<string, string> Parse(string text)
        {
            // A later duplicate key overwrites an earlier one; keys that differ only in case
            // collide.
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Splitting only on '\n' is enough because the Trim below also removes the '\r' of
            // CRLF line ends.
            foreach (var rawLine in text.Split('\n'))
            {
                var line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("//"))
                    continue;

                // Only the first '=' separates key from value, so values may contain '='; a line
                // starting with '=' gives separator 0 and is skipped.
                var separator = line.IndexOf('=');
                if (separator <= 0) continue;

                var key = Unquote(line.Substring(0, separator).Trim());
                var value = line.Substring(separator + 1).Trim();
                // Example: "Play" = "Start"; loses its semicolon, then its quotes, giving key Play
                // and value Start.
                if (value.EndsWith(";"))
                    value = value.Substring(0, value.Length - 1).TrimEnd();
                value = Unquote(value);

                if (key.Length > 0)
                    result[key] = value;
            }

            return result;
        }

        private static string Unquote(string s)
        {
            // Each end is stripped independently, so an unbalanced quote is still removed, and a
            // lone quote becomes an empty string.
            if (s.StartsWith("\"")) s = s.Substring(1);
            if (s.EndsWith("\"")) s = s.Substring(0, s.Length - 1);
            return s;
        }
    }
}
