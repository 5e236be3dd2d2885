/*
 * Maps a language setting to an FF7Language value and back. The two install-specific getters build
 * a config.txt path under the per-user local application data folder. GetLanguageFromConfig pulls
 * a two-letter code from that file, and the LanguageFrom overloads convert between code strings,
 * enum values and integer indices. A missing file, a short file or line, or an unrecognised code
 * gives Unknown or an empty string instead of an exception.
 */
using System;
using System.IO;

namespace Solvovio
{
    public static class FF7LanguageReader
    {
        private const string SteamFolderName = "FINAL FANTASY VII Steam Edition";
        private const string GogFolderName = "FINAL FANTASY VII GOG Edition";
        private const string ConfigFileName = "config.txt";
        /// <summary>
        /// These constants are the case labels in both directions of the mapping, so changing one
        /// changes how codes are read and how they are written.
        /// </summary>
        public const string Japanese = "ja", English = "en", German = "de", Spanish = "es", French = "fr";

        // Reads the active language from the install's config.txt under local app data.
        // Returns Unknown when the file isn't there or the line can't be parsed.
        public static FF7Language GetSteam2026Language()
        {
            return GetLanguageFromConfig(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                SteamFolderName, ConfigFileName));
        }

        /// <summary>
        /// Same as the Steam getter except for the folder name; both go through the same config
        /// parser.
        /// </summary>
        public static FF7Language GetGog2026Language()
        {
            return GetLanguageFromConfig(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                GogFolderName, ConfigFileName));
        }

        // The language code is taken from the last two characters of the third line.
        public static FF7Language GetLanguageFromConfig(string configPath)
        {
            // A blank path or absent file stops here, before any read is attempted.
            if (string.IsNullOrWhiteSpace(configPath) || !File.Exists(configPath)) return FF7Language.Unknown;

            string[] lines;
            // The bare catch turns any read failure, such as a locked file or denied access, into
            // Unknown.
            try { lines = File.ReadAllLines(configPath); }
            catch { return FF7Language.Unknown; }
            if (lines.Length < 3) return FF7Language.Unknown;

            // TrimEnd drops trailing whitespace, so a third line "lang=FR " becomes "lang=FR", its
            // last two characters "FR" lower to "fr", and the result is French.
            string line = (lines[2] ?? string.Empty).TrimEnd();
            if (line.Length < 2) return FF7Language.Unknown;
            string code = line.Substring(line.Length - 2).ToLowerInvariant();
            // "jp" is rewritten to "ja" because the switch below only recognises "ja".
            if (code == "jp") code = Japanese;
            return LanguageFrom(code);
        }

        public static FF7Language LanguageFrom(string code)
        {
            // Matching is exact and case-sensitive, so callers other than GetLanguageFromConfig
            // must pass lowercase codes; a null code falls to default and gives Unknown.
            switch (code)
            {
                case Japanese: return FF7Language.Japanese;
                case English:  return FF7Language.English;
                case German:   return FF7Language.German;
                case Spanish:  return FF7Language.Spanish;
                case French:   return FF7Language.French;
                default:       return FF7Language.Unknown;
            }
        }

        public static string LanguageFrom(FF7Language language)
        {
            switch (language)
            {
                case FF7Language.Japanese: return Japanese;
                case FF7Language.English:  return English;
                case FF7Language.German:   return German;
                case FF7Language.Spanish:  return Spanish;
                case FF7Language.French:   return French;
                default:                   return string.Empty;
            }
        }

        public static string LanguageFrom(int language)
        {
            switch (language)
            {
                // Index order is 0 English, 1 German, 2 Spanish, 3 French, 4 Japanese; any other
                // number, negative included, gives an empty string.
                case 0: return English; case 1: return German; case 2: return Spanish;
                case 3: return French;  case 4: return Japanese; default: return string.Empty;
            }
        }
    }
}
