/*
 * Loads each language text asset in LanguagesPaths into its own dictionary on the first lookup,
 * then answers every lookup from those dictionaries. Each file line is a key=value pair, and each
 * key is stored lower-cased with an '@' in front. A key missing in the asked language falls back
 * to English, and a key missing there too is returned as given.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using MiriZa.SDK.Localization;
using LitJson;
using Network;
using UI.Windows;
using UI.Windows.ShopWindow;
using UnityEngine;

public class Legacy_TranslationManager
{
    private const TranslationLanguage DEFAULT = TranslationLanguage.English;

    private static Legacy_TranslationManager _instance;
    static char[] separator = new char[] {'='};


    private static Legacy_TranslationManager instance;

    private static readonly Dictionary<TranslationLanguage, string> LanguagesPaths =
        new Dictionary<TranslationLanguage, string>
        {
            {TranslationLanguage.English, "Languages/english"},
            {TranslationLanguage.Russian, "Languages/russian"},
        };

    private static readonly Dictionary<TranslationLanguage, Dictionary<string, string>> Translations =
        new Dictionary<TranslationLanguage, Dictionary<string, string>>();

    #region Properties

    /// <summary>
    /// Creates the single instance and loads every language on first access. Load uses Add on the
    /// static Translations, so it must run only here, once.
    /// </summary>
    private static Legacy_TranslationManager Instance
    {
        get
        {
            if (_instance != null) return _instance;
            _instance = new Legacy_TranslationManager();
            _instance.Load();
            return _instance;
        }
    }

    #endregion


    #region Methods

    private void Load()
    {
        foreach (var kvp in LanguagesPaths)
        {
            var asset = Resources.Load(kvp.Value, typeof(TextAsset)) as TextAsset;
            AddLanguage(kvp.Key, asset);

        }
    }

    private void AddTranslation(TranslationLanguage lang, string key, string value)
    {
        // Example: the key Play is stored as @play. A key repeated within one file makes
        // Dictionary.Add throw.
        Translations[lang].Add("@" + key.ToLower(), value);
    }

    private void AddLanguage(TranslationLanguage lang, TextAsset text)
    {
        Translations.Add(lang, new Dictionary<string, string>());
        // Lines are split on '\n' only, so the '\r' from CRLF endings stays on each line and is
        // trimmed below.
        var lines = text.text.Split("\n".ToCharArray());
        foreach (var line in lines)
        {
            if (line.StartsWith("#") || line.StartsWith("//"))
            {
                continue;
            }

            // Lines under eight characters, blank ones included, are skipped silently, so a pair
            // like a=b is ignored.
            if (line.Length < 8)
            {
                continue;
            }

            // A limit of two parts keeps any later '=' inside the value.
            var trans = line.Split(separator, 2);
            if (trans.Length != 2)
            {
                Debug.LogError("Language Parser error: wrong number of '=' line: " + line);
                continue;
            }

            // Example: the line "Play" = "Start";\r gives the key Play once the spaces, quotes and
            // '\r' are trimmed. It gives the value Start once the spaces, ';' and '\r' are trimmed
            // and then one quote is cut from each end.
            var key = trans[0].TrimEnd(" \"\t\r".ToCharArray()).TrimStart("\"".ToCharArray());
            var value = trans[1].TrimStart(" \t".ToCharArray()).TrimEnd(" \t;\r".ToCharArray());
            if (value.StartsWith("\""))
                value = value.Substring(1);
            if (value.EndsWith("\""))
                value = value.Substring(0, value.Length - 1);

            AddTranslation(lang, key, value);
        }
    }

    public static string GetTranslation(string key)
    {
        return Instance.GetTranslationInternal(key, TranslationManager.Language);
    }

    public static string GetTranslation(string key, TranslationLanguage lang)
    {
        return Instance.GetTranslationInternal(key, lang);
    }

    private string GetTranslationInternal(string key, TranslationLanguage lang)
    {

        Dictionary<string, string> LangDict;
        if (!Translations.TryGetValue(lang, out LangDict))
        {
            Debug.Log("Error, language: " + lang + " not found");
            return key;
        }

        string result;
        // The key is lower-cased but gets no '@' here, so GetTranslation("@PLAY") finds @play
        // while GetTranslation("Play") does not.
        if (!LangDict.TryGetValue(key.ToLower(), out result))
        {
            Debug.Log("Error, value: " + key + " not found in lang: " + lang);
            // For any language other than English the same key is tried in English. The key itself
            // comes back only when that also fails or English was never loaded.
            if (lang == DEFAULT || !Translations.TryGetValue(DEFAULT, out LangDict) ||
                !LangDict.TryGetValue(key.ToLower(), out result))
            {
                Debug.Log("Error, value: " + key + " not found in " + DEFAULT + " lang");
                return key;
            }

            return result;
        }

        return result;
    }

    #endregion
}
