/*
 * Developer tool that snapshots every language's entries into numbered JSON files in a fixed
 * folder and writes a diff of new or changed text between lang1.json and lang2.json. Snapshots are
 * nested language, then key, then text, while the diff is nested key, then language, then text,
 * the same nesting Translation reads its overrides from.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GolfMini.Tools
{
    public static class LanguageDiffer
    {
        const string folder = @"C:\git-projects\minigolf\Builds\LanguageDiff";

        public static void SaveCurrentLanguageToJSONFile()
        {
            string path = Path.Combine(folder, "lang");

            string targetFilePath = null;
            int increment = 1;
            // Picks the first unused number starting at 1, so repeated runs produce lang1.json,
            // lang2.json and so on without overwriting.
            do
            {
                targetFilePath = path + increment + ".json";
                increment++;
            }
            while (File.Exists(targetFilePath));

            var languageData = new Dictionary<string, Dictionary<string, string>>();
            string[] languages = Language.GetLanguages();
            foreach (string lang in languages)
            {
                // Entries are read through the global current language, so this loop leaves the
                // game switched to the last language in the list.
                Language.SwitchLanguage(lang);
                languageData[lang] = Language.GetAllEntries();
            }
            writeToJsonFile(targetFilePath, languageData);
        }

        private static void writeToJsonFile(string filePath, Dictionary<string, Dictionary<string, string>> languageData)
        {
            string text = JsonConvert.SerializeObject(languageData);
            File.WriteAllText(filePath, text);
        }

        public static void DiffFiles()
        {
            string firstFilePath = Path.Combine(folder, "lang1.json");
            var langData1 = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(firstFilePath));

            string secondFilePath = Path.Combine(folder, "lang2.json");
            var langData2 = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(secondFilePath));

            var diff = new Dictionary<string, Dictionary<string, string>>();

            // Only languages present in the second file are walked; keys or languages that exist
            // only in the first file never reach the diff.
            foreach (string lang in langData2.Keys)
            {
                bool hadLanguage = langData1.ContainsKey(lang);
                Dictionary<string, string> previousLang = null;
                if (hadLanguage)
                {
                    previousLang = langData1[lang];
                }

                Dictionary<string, string> newDataLang = langData2[lang];
                foreach (string key in newDataLang.Keys)
                {
                    string newValue = newDataLang[key];

                    // An empty new value is never reported, even if the old one differed.
                    if (!string.IsNullOrEmpty(newValue))
                    {
                        if (hadLanguage)
                        {
                            bool hadKey = previousLang.ContainsKey(key);
                            if (hadKey)
                            {
                                var prevValue = previousLang[key];

                                // Unchanged keys are also reported when their old text was empty
                                // or a dash, the same placeholders Translation.Get treats as
                                // untranslated.
                                if (newValue != prevValue || string.IsNullOrEmpty(prevValue) || prevValue == "-")
                                {
                                    addKeyToDiff(diff, lang, newDataLang, key);
                                }
                            }
                            else if (!string.IsNullOrEmpty(newValue))
                            {
                                addKeyToDiff(diff, lang, newDataLang, key);
                            }
                        }
                        else
                        {
                            addKeyToDiff(diff, lang, newDataLang, key);
                        }
                    }
                }
            }

            writeToJsonFile(Path.Combine(folder, "diff.json"), diff);
        }

        private static void addKeyToDiff(Dictionary<string, Dictionary<string, string>> diff, string lang, Dictionary<string, string> newDataLang, string key)
        {
            // Groups by key first, so a key changed in two languages ends up as one inner map
            // holding both language values.
            if (!diff.ContainsKey(key))
            {
                diff.Add(key, new Dictionary<string, string>());
            }
            diff[key][lang] = newDataLang[key];
        }
    }
}
