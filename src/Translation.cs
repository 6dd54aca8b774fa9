/*
 * Looks up display text by key for the current language, preferring a runtime key-to-language
 * override map over the Language tables. Other-language lookups briefly switch the global language
 * and restore it.
 */
using System.Collections.Generic;


using Talletra;

using UnityEngine;

public class Translation
{
    public static SceneEvent OnTranslationsUpdated = new SceneEvent(true);
    static Dictionary<string, Dictionary<string, string>> _translationOverrides = null;
    /// <summary>
    /// Replaces the whole override map rather than merging, then notifies listeners so shown text
    /// can be refreshed.
    /// </summary>
    public static void SetTranslationOverrides(Dictionary<string, Dictionary<string, string>> translationOverrides)
    {
        _translationOverrides = translationOverrides;
        OnTranslationsUpdated.Invoke();
	}
    
    public static string Get(string key, params object[] formatArgs)
    {
        string value = getTranslation(key);

        // Empty text, a lone dash, or a leading #!# counts as untranslated, so the English text is
        // used instead.
        if (string.IsNullOrEmpty(value) || value == "-" || value.StartsWith("#!#"))
        {
            LanguageCode currentLang = Language.CurrentLanguage();
            Language.SwitchLanguage(LanguageCode.EN);
            value = getTranslation(key);
            Language.SwitchLanguage(currentLang);
        }

        if (formatArgs != null && formatArgs.Length > 0)
        {
            value = string.Format(value, formatArgs);
        }
        
        return value;
    }

    public static string GetInLanguage(string key, LanguageCode language, params object[] formatArgs)
    {
        LanguageCode currentLang = Language.CurrentLanguage();
        Language.SwitchLanguage(language);
        var value = getTranslation(key);
        Language.SwitchLanguage(currentLang);

        if (formatArgs != null && formatArgs.Length > 0 && value != null)
        {
            value = string.Format(value, formatArgs);
        }

        return value;
    }

    private static string getTranslation(string key)
    {
        string translation;
        string lang = Language.CurrentLanguage().ToString();
        if (_translationOverrides == null ||
            !_translationOverrides.ContainsKey(key) ||
            !_translationOverrides[key].TryGetValue(lang, out translation))
        {
            translation = Language.Get(key);
        }
        
        // Turns literal backslash-n sequences into real line breaks; the variant with a trailing
        // space is replaced first so that space is dropped.
        return translation.Replace("\\n ", "\n").Replace("\\n", "\n");
    }

    public static string GetSingularPlural(int value, string singularKey, string pluralKey)
    {
        // Only exactly 1 picks the singular key; 0 and negatives use the plural, and the count is
        // passed as the first format argument.
        if (value == 1)
        {
            return Get(singularKey, value);
        }
        
        return Get(pluralKey, value);
    }

    public static T SelectUsingLanguage<T>(Dictionary<string, T> dic)
    {
        if (dic == null || dic.Count == 0)
        {
            return default(T);
        }

        string lang = Language.CurrentLanguage().ToString();
        T value;
        if (dic.TryGetValue(lang, out value))
        {
            return value;
        }
        // A code longer than two characters is retried by its first two characters before falling
        // back to the EN entry.
        if (lang.Length > 2 && dic.TryGetValue(lang.Substring(0, 2), out value))
        {
            return value;
        }
        return dic["EN"];
    }
}
