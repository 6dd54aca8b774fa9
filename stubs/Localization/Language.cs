// Stand-in for the localization plugin's global Language class and LanguageCode enum: per-language
// key/value tables read from flat JSON files named by code (EN.json, FR.json, ...) in a folder
// (Localization/ next to the program). A key missing from the current table reads
// as "#!#KEY#!#", the plugin's missing-text mark that src/Translation.cs falls back to English on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public enum LanguageCode { EN, FR, DE, NL, JA, ES, IT, PT, RU, ZH, KO }

public static class Language
{
    private const string MissingMark = "#!#";

    private static string _folder = Path.Combine(AppContext.BaseDirectory, "Localization");
    private static Dictionary<LanguageCode, Dictionary<string, string>> _tables;
    private static LanguageCode _current = LanguageCode.EN;

    private static readonly Dictionary<string, LanguageCode> _systemLanguageCodes = new Dictionary<string, LanguageCode>
    {
        { "English", LanguageCode.EN }, { "French", LanguageCode.FR }, { "German", LanguageCode.DE },
        { "Dutch", LanguageCode.NL }, { "Japanese", LanguageCode.JA }, { "Spanish", LanguageCode.ES },
        { "Italian", LanguageCode.IT }, { "Portuguese", LanguageCode.PT },
    };

    public static string Get(string key)
    {
        string value;
        if (key != null && table(_current).TryGetValue(key, out value) && value != null) return value;
        return MissingMark + key + MissingMark;
    }

    public static Dictionary<string, string> GetAllEntries()
    {
        return new Dictionary<string, string>(table(_current));
    }

    /// <summary>Codes of the languages that have a table, English first.</summary>
    public static string[] GetLanguages()
    {
        return tables().Keys.OrderBy(c => c == LanguageCode.EN ? -1 : (int)c).Select(c => c.ToString()).ToArray();
    }

    /// <summary>Switches to a language given by its code ("FR"); an unknown code changes nothing.</summary>
    public static bool SwitchLanguage(string language)
    {
        LanguageCode code;
        if (string.IsNullOrEmpty(language) || !Enum.TryParse(language.Trim(), true, out code) || !Enum.IsDefined(typeof(LanguageCode), code))
        {
            Debug.LogWarning("Language: unknown language code '" + language + "'");
            return false;
        }
        return SwitchLanguage(code);
    }

    /// <summary>Switches language; one without a table reads every key as missing.</summary>
    public static bool SwitchLanguage(LanguageCode code)
    {
        _current = code;
        return true;
    }

    public static LanguageCode CurrentLanguage() { return _current; }

    public static LanguageCode LanguageNameToCode(SystemLanguage name)
    {
        LanguageCode code;
        return _systemLanguageCodes.TryGetValue(name.ToString(), out code) ? code : LanguageCode.EN;
    }

    private static readonly Dictionary<string, string> _noTable = new Dictionary<string, string>();

    private static Dictionary<string, string> table(LanguageCode code)
    {
        Dictionary<string, string> t;
        return tables().TryGetValue(code, out t) ? t : _noTable;
    }

    private static Dictionary<LanguageCode, Dictionary<string, string>> tables()
    {
        if (_tables != null) return _tables;
        _tables = new Dictionary<LanguageCode, Dictionary<string, string>>();
        if (!Directory.Exists(_folder)) return _tables;
        foreach (var file in Directory.GetFiles(_folder, "*.json"))
        {
            LanguageCode code;
            if (!Enum.TryParse(Path.GetFileNameWithoutExtension(file), true, out code)) continue;
            _tables[code] = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
                ?? new Dictionary<string, string>();
        }
        return _tables;
    }
}
