using System;
using System.Collections.Generic;

namespace BaseVolumeControl
{
    /// <summary>
    /// The window's own words, translated. The game's localisation only covers its own tokens, so the rest of the
    /// window comes from Translations.cs.
    /// </summary>
    internal static class Tr
    {
        /// <summary>
        /// A language's position in this list is its column in every translation row.
        /// </summary>
        private static readonly string[] languages = Translations.Languages;
        private static Dictionary<string, string[]> table;
        /// <summary>
        /// -1 means the language has no column, and Translate returns the English text unchanged.
        /// </summary>
        private static int column = -1;
        private static string cachedLanguage;

        /// <summary>
        /// The game's current language. Valheim keeps the choice in its own settings, so Localization is asked
        /// first; the game's own preference file is the fallback.
        /// </summary>
        public static string Language
        {
            get
            {
                // If asking Localization throws, the game's preference file is read instead, with
                // English as the default.
                try { return Localization.instance.GetSelectedLanguage(); }
                catch { return PlatformPrefs.GetString("language", "English"); }
            }
        }

        public static string Translate(string english)
        {
            string lang = Language;
            // The column is looked up again only when the language changes.
            if (lang != cachedLanguage)
            {
                cachedLanguage = lang;
                column = Array.IndexOf(languages, lang);
            }
            if (column < 0) return english;
            if (table == null) table = Translations.Build();
            // The English text is returned when the phrase is missing, when its row is too short,
            // or when the cell is empty.
            return table.TryGetValue(english, out string[] row) && column < row.Length && !string.IsNullOrEmpty(row[column])
                ? row[column] : english;
        }

        /// <summary>
        /// A phrase the game already has - "$building_door" is "Door" - so the mod's word matches the game's in
        /// whatever language is in use. Falls back to its own translation when the game has none.
        /// </summary>
        public static string GameText(string token, string english)
        {
            try
            {
                string text = Localization.instance.Localize("$" + token);
                // A result starting with "[" or "$" counts as untranslated.
                if (!string.IsNullOrEmpty(text) && !text.StartsWith("[") && !text.StartsWith("$")) return text;
            }
            catch { }
            return Translate(english);
        }
    }
}
