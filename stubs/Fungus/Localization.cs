// Stand-in for Fungus's Localization (as this game changed it: GetEnglishString, the OnLanguageChange event) and
// ILocalizable. The table is the CSV of its localizationFile: a Key column, a Description column, the Standard text and one
// column per language code; the active language's strings are what GetLocalizedString gives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Fungus
{
    public interface ILocalizable
    {
        string GetStandardText();
        void SetStandardText(string standardText);
        string GetDescription();
        string GetStringId();
    }

    public class Localization : MonoBehaviour
    {
        const string StandardColumn = "Standard";

        [SerializeField] protected string activeLanguage = "";
        [SerializeField] protected TextAsset localizationFile;

        static readonly Dictionary<string, string> localizedStrings = new Dictionary<string, string>();
        static readonly Dictionary<string, string> englishStrings = new Dictionary<string, string>();

        // Raised each time a language is made active.
        public static event Action OnLanguageChange;

        // Parsed table: string id -> (language code, "" for the standard text -> text).
        [NonSerialized] Dictionary<string, Dictionary<string, string>> table;
        [NonSerialized] List<string> languages;
        [NonSerialized] TextAsset parsedFile;

        static Localization()
        {
            EngineLoop.ResetHooks.Add(() =>
            {
                localizedStrings.Clear();
                englishStrings.Clear();
                OnLanguageChange = null;
            });
        }

        public virtual string ActiveLanguage { get => activeLanguage; set => activeLanguage = value; }

        public virtual TextAsset LocalizationFile { get => localizationFile; set => localizationFile = value; }

        protected virtual void Start()
        {
            if (localizationFile != null) SetActiveLanguage(activeLanguage, true);
        }

        // The active language's text for an id, or null when the table has none.
        public static string GetLocalizedString(string stringId) =>
            stringId != null && localizedStrings.TryGetValue(stringId, out var text) ? text : null;

        // The English text for an id (the "en" column, else the standard text), or null.
        public static string GetEnglishString(string stringId) =>
            stringId != null && englishStrings.TryGetValue(stringId, out var text) ? text : null;

        public virtual void SetActiveLanguage(string languageCode, bool forceUpdateSceneText = false)
        {
            languageCode ??= "";
            if (!LoadTable())
            {
                Debug.LogWarning($"Localization {name} has no localization file");
                return;
            }
            string column = languageCode.Length == 0 ? "" : languages.FirstOrDefault(l => string.Equals(l, languageCode, StringComparison.OrdinalIgnoreCase));
            if (column == null)
            {
                Debug.LogWarning($"Language {languageCode} not found in localization file {localizationFile.name}");
                return;
            }
            activeLanguage = languageCode;

            string english = languages.FirstOrDefault(l => string.Equals(l, "en", StringComparison.OrdinalIgnoreCase) || string.Equals(l, "English", StringComparison.OrdinalIgnoreCase));
            localizedStrings.Clear();
            englishStrings.Clear();
            foreach (var row in table)
            {
                if (row.Value.TryGetValue(column, out var text) && text.Length > 0) localizedStrings[row.Key] = text;
                string en = english != null && row.Value.TryGetValue(english, out var e) && e.Length > 0 ? e : row.Value.TryGetValue("", out var s) ? s : "";
                if (en.Length > 0) englishStrings[row.Key] = en;
            }

            if (forceUpdateSceneText)
            {
                foreach (var localizable in FindObjectsOfType<MonoBehaviour>(true).OfType<ILocalizable>())
                {
                    var text = GetLocalizedString(localizable.GetStringId());
                    if (text != null) localizable.SetStandardText(text);
                }
            }
            OnLanguageChange?.Invoke();
        }

        bool LoadTable()
        {
            if (localizationFile == null) return false;
            if (table != null && parsedFile == localizationFile) return true;
            var rows = ParseCsv(localizationFile.text);
            table = new Dictionary<string, Dictionary<string, string>>();
            languages = new List<string>();
            parsedFile = localizationFile;
            if (rows.Count == 0) return true;

            var header = rows[0].Select(h => h.Trim()).ToList();
            int keyColumn = header.FindIndex(h => string.Equals(h, "Key", StringComparison.OrdinalIgnoreCase));
            if (keyColumn < 0) keyColumn = 0;
            var columns = new string[header.Count];
            for (int i = 0; i < header.Count; i++)
            {
                if (i == keyColumn || string.Equals(header[i], "Description", StringComparison.OrdinalIgnoreCase)) continue;
                columns[i] = string.Equals(header[i], StandardColumn, StringComparison.OrdinalIgnoreCase) ? "" : header[i];
                if (columns[i].Length > 0) languages.Add(columns[i]);
            }
            foreach (var row in rows.Skip(1))
            {
                if (row.Count <= keyColumn || row[keyColumn].Length == 0) continue;
                var texts = new Dictionary<string, string>();
                for (int i = 0; i < row.Count && i < columns.Length; i++)
                    if (columns[i] != null) texts[columns[i]] = row[i];
                table[row[keyColumn]] = texts;
            }
            return true;
        }

        // CSV with quoted fields ("" for a quote; commas and line breaks inside quotes).
        static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else if (c == '"') { quoted = true; any = true; }
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); any = true; }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
                    row = new List<string>();
                    field.Clear();
                    any = false;
                }
                else { field.Append(c); any = true; }
            }
            if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
            return rows;
        }
    }
}
