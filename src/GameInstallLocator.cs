/*
 * Finds a game's install folder on Windows by probing fixed lists of registry locations under both
 * registry views and, for Steam titles, by reading library files on disk. Each lookup tries its
 * candidates in order and returns the first one whose directory exists; otherwise it sets the out
 * path to an empty string and returns false. For Steam, the app's uninstall entry is tried first,
 * and only then is the Steam root found and expanded by EnumerateSteamLibraries into folders
 * searched for the app manifest's installdir. OpenKey and ReadRegString turn registry errors and
 * absent values into null or an empty string.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Solvovio
{
    /// <summary>
    /// Locates a game's install directory from the registry (Steam / GOG uninstall and game keys)
    /// and from Steam's library manifests.
    /// </summary>
    public static class GameInstallLocator
    {
        /// <summary>
        /// App IDs form both the uninstall key name and the manifest file name
        /// appmanifest_{appId}.acf.
        /// </summary>
        public const int Ff7Steam2013AppId = 39140;
        public const int Ff7Steam2026AppId = 3837340;

        public static bool TryGetFf7Steam2013InstallPath(out string path) => TryGetSteamGameInstallPath(Ff7Steam2013AppId, out path);
        public static bool TryGetFf7Steam2026InstallPath(out string path) => TryGetSteamGameInstallPath(Ff7Steam2026AppId, out path);

        /// <summary>
        /// The GOG Games key is tried first, then uninstall entries whose publisher contains "GOG".
        /// </summary>
        public static bool TryGetFf7Gog2026InstallPath(out string path)
        {
            if (TryFindGogGamePathByRegistryGamesKey("FINAL FANTASY VII", out path)) return true;
            if (TryFindInstallLocationViaUninstall("FINAL FANTASY VII", "GOG", out path)) return true;

            path = "";
            return false;
        }

        /// <summary>
        /// The Steam uninstall entry first; then appmanifest_{appId}.acf in every Steam library.
        /// </summary>
        public static bool TryGetSteamGameInstallPath(int appId, out string installPath)
        {
            // This registry lookup needs no file reads, so it runs before any library scan.
            if (TryGetSteamInstallLocationFromUninstall(appId, out installPath))
                return true;

            if (!TryGetSteamRootFromRegistry(out string steamRoot))
            {
                installPath = "";
                return false;
            }

            // HashSet enumeration order is not specified, so when several libraries hold a
            // matching manifest, which one is returned is not fixed.
            foreach (string library in EnumerateSteamLibraries(steamRoot))
            {
                string acf = Path.Combine(library, "steamapps", $"appmanifest_{appId}.acf");
                if (!File.Exists(acf)) continue;
                string installDir = ReadSteamAcfValue(acf, "installdir");
                // A manifest without an installdir value, or with an empty one, skips that library
                // instead of failing the search.
                if (string.IsNullOrWhiteSpace(installDir)) continue;
                string candidate = Path.Combine(library, "steamapps", "common", installDir);
                // A manifest whose common folder no longer exists is passed over and the search
                // continues.
                if (Directory.Exists(candidate)) { installPath = candidate; return true; }
            }

            installPath = "";
            return false;
        }

        static bool TryGetSteamRootFromRegistry(out string steamRoot)
        {
            // Current-user SteamPath values in both views are tried before the machine-wide
            // InstallPath values.
            RegValue[] registryProbes =
            {
                new RegValue(RegistryHive.CurrentUser, RegistryView.Registry64, @"SOFTWARE\Valve\Steam", "SteamPath"),
                new RegValue(RegistryHive.CurrentUser, RegistryView.Registry32, @"SOFTWARE\Valve\Steam", "SteamPath"),
                new RegValue(RegistryHive.LocalMachine, RegistryView.Registry64, @"SOFTWARE\Valve\Steam", "InstallPath"),
                new RegValue(RegistryHive.LocalMachine, RegistryView.Registry32, @"SOFTWARE\WOW6432Node\Valve\Steam", "InstallPath"),
                new RegValue(RegistryHive.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Valve\Steam", "InstallPath"),
            };

            foreach (RegValue probe in registryProbes)
            {
                string value = ReadRegString(probe);
                // A value that is set but points to a missing directory does not count, so the
                // next probe is tried.
                if (!string.IsNullOrWhiteSpace(value) && Directory.Exists(value)) { steamRoot = value; return true; }
            }

            steamRoot = "";
            return false;
        }

        static bool TryGetSteamInstallLocationFromUninstall(int appId, out string installLocation)
        {
            // For app 39140 this yields the key name "Steam App 39140" under Uninstall.
            string sub = $@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Steam App {appId}";
            foreach (RegValue probe in new[]
            {
                new RegValue(RegistryHive.LocalMachine, RegistryView.Registry64, sub, "InstallLocation"),
                new RegValue(RegistryHive.LocalMachine, RegistryView.Registry32, sub, "InstallLocation"),
                new RegValue(RegistryHive.LocalMachine, RegistryView.Registry64,
                    $@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\Steam App {appId}", "InstallLocation"),
                new RegValue(RegistryHive.LocalMachine, RegistryView.Registry32,
                    $@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\Steam App {appId}", "InstallLocation"),
            })
            {
                string value = ReadRegString(probe);
                if (!string.IsNullOrWhiteSpace(value) && Directory.Exists(value)) { installLocation = value; return true; }
            }

            installLocation = "";
            return false;
        }

        /// <summary>
        /// libraryfolders.vdf lists one \\-escaped absolute path per library; the Steam root itself
        /// is always included in the set.
        /// </summary>
        static IEnumerable<string> EnumerateSteamLibraries(string steamRoot)
        {
            // Comparison ignores case, so a root listed again in the vdf with different casing is
            // not added twice; the root is included even when the vdf is absent.
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { steamRoot };

            string vdf = Path.Combine(steamRoot, "steamapps", "libraryfolders.vdf");
            if (File.Exists(vdf))
            {
                // Each match captures the quoted value that follows a quoted "path" key; libraries
                // whose folders do not exist are left out.
                foreach (Match m in Regex.Matches(File.ReadAllText(vdf), @"""path""\s+""([^""]+)""", RegexOptions.IgnoreCase))
                {
                    // The vdf doubles backslashes, so the text D:\\SteamLibrary becomes
                    // D:\SteamLibrary.
                    string s = m.Groups[1].Value.Replace(@"\\", @"\").Trim();
                    if (Directory.Exists(s)) result.Add(s);
                }
            }

            return result;
        }

        static string ReadSteamAcfValue(string acfPath, string key)
        {
            // The key is escaped so that any regex metacharacters match literally. Only the first
            // match is used, and its quoted value may be empty.
            Match match = Regex.Match(File.ReadAllText(acfPath),
                "\"" + Regex.Escape(key) + "\"\\s+\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : "";
        }

        static bool TryFindGogGamePathByRegistryGamesKey(string displayNameMustContain, out string path)
        {
            // All four combinations of view and path are tried, including the WOW6432Node path
            // opened through the 64-bit view.
            foreach (var (hive, view, rootUnderHive) in new[]
            {
                (RegistryHive.LocalMachine, RegistryView.Registry32, @"SOFTWARE\WOW6432Node\GOG.com\Games"),
                (RegistryHive.LocalMachine, RegistryView.Registry64, @"SOFTWARE\GOG.com\Games"),
                (RegistryHive.LocalMachine, RegistryView.Registry64, @"SOFTWARE\WOW6432Node\GOG.com\Games"),
                (RegistryHive.LocalMachine, RegistryView.Registry32, @"SOFTWARE\GOG.com\Games"),
            })
            {
                using (RegistryKey root = OpenKey(hive, view, rootUnderHive))
                {
                    if (root == null) continue;

                    foreach (string subName in root.GetSubKeyNames())
                    {
                        using (RegistryKey sub = root.OpenSubKey(subName))
                        {
                            if (sub == null) continue;

                            // The lowercase value name is read first; the capitalised one is used
                            // only when the first is missing or not a string.
                            string gameName = sub.GetValue("gameName") as string ?? sub.GetValue("GameName") as string;
                            string gamePath = sub.GetValue("path") as string ?? sub.GetValue("Path") as string;
                            if (string.IsNullOrWhiteSpace(gamePath) || !Directory.Exists(gamePath)) continue;
                            // An entry is accepted if its game name contains the requested text or
                            // the folder's last segment contains "FINAL FANTASY". A path with a
                            // trailing backslash has an empty last segment and fails the second
                            // test.
                            if ((gameName ?? "").IndexOf(displayNameMustContain, StringComparison.OrdinalIgnoreCase) < 0
                                && Path.GetFileName(gamePath).IndexOf("FINAL FANTASY", StringComparison.OrdinalIgnoreCase) < 0)
                                continue;

                            path = gamePath;
                            return true;
                        }
                    }
                }
            }

            path = "";
            return false;
        }

        /// <summary>
        /// Accepts the first uninstall entry whose DisplayName and, if given, Publisher contain the
        /// requested text and whose InstallLocation exists.
        /// </summary>
        static bool TryFindInstallLocationViaUninstall(string displayNameMustContain, string publisherMustContain, out string installLocation)
        {
            // Unlike the other lookups, this one also searches current-user uninstall keys.
            foreach (var (hive, view, rootPath) in new[]
            {
                (RegistryHive.LocalMachine, RegistryView.Registry64, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"),
                (RegistryHive.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"),
                (RegistryHive.LocalMachine, RegistryView.Registry64, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"),
                (RegistryHive.CurrentUser, RegistryView.Registry64, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"),
                (RegistryHive.CurrentUser, RegistryView.Registry32, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"),
            })
            {
                using (RegistryKey root = OpenKey(hive, view, rootPath))
                {
                    if (root == null) continue;

                    foreach (string subKeyName in root.GetSubKeyNames())
                    {
                        using (RegistryKey sub = root.OpenSubKey(subKeyName))
                        {
                            if (sub == null) continue;

                            string displayName = sub.GetValue("DisplayName") as string;
                            if (string.IsNullOrWhiteSpace(displayName)) continue;
                            if (displayName.IndexOf(displayNameMustContain, StringComparison.OrdinalIgnoreCase) < 0) continue;
                            // A blank publisher filter turns off the publisher check entirely.
                            if (!string.IsNullOrWhiteSpace(publisherMustContain))
                            {
                                string publisher = sub.GetValue("Publisher") as string ?? "";
                                if (publisher.IndexOf(publisherMustContain, StringComparison.OrdinalIgnoreCase) < 0) continue;
                            }

                            // Entries that match by name but have no existing InstallLocation are
                            // skipped, so a later match can still win.
                            string loc = sub.GetValue("InstallLocation") as string;
                            if (string.IsNullOrWhiteSpace(loc) || !Directory.Exists(loc)) continue;

                            installLocation = loc;
                            return true;
                        }
                    }
                }
            }

            installLocation = "";
            return false;
        }

        static string ReadRegString(RegValue rv)
        {
            using (RegistryKey key = OpenKey(rv.Hive, rv.View, rv.SubKeyPath))
            {
                // A missing key, a missing value, or a value that is not a string, such as a
                // DWORD, all give an empty string.
                return key?.GetValue(rv.ValueName) as string ?? "";
            }
        }

        static RegistryKey OpenKey(RegistryHive hive, RegistryView view, string subKeyPath)
        {
            // Any exception while opening, such as denied access, becomes null, which every caller
            // treats as a key that is not there.
            try { return RegistryKey.OpenBaseKey(hive, view).OpenSubKey(subKeyPath); }
            catch { return null; }
        }

        /// <summary>
        /// An immutable description of one registry value to read: hive, view, key path and value
        /// name.
        /// </summary>
        readonly struct RegValue : IEquatable<RegValue>
        {
            public RegValue(RegistryHive hive, RegistryView view, string subKeyPath, string valueName)
            {
                Hive = hive;
                View = view;
                SubKeyPath = subKeyPath;
                ValueName = valueName;
            }

            public RegistryHive Hive { get; }
            public RegistryView View { get; }
            public string SubKeyPath { get; }
            public string ValueName { get; }

            /// <summary>
            /// Key path and value name are compared by ordinal, so keys that differ only in case
            /// are not equal here.
            /// </summary>
            public bool Equals(RegValue other) => Hive == other.Hive && View == other.View && string.Equals(SubKeyPath, other.SubKeyPath, StringComparison.Ordinal) && string.Equals(ValueName, other.ValueName, StringComparison.Ordinal);
            public override bool Equals(object obj) => obj is RegValue o && Equals(o);
            /// <summary>
            /// Combines the four fields with the 17/23 multiply-add pattern; a null string
            /// contributes 0.
            /// </summary>
            public override int GetHashCode() => (((unchecked(((17 * 23) + Hive.GetHashCode()) * 23) + View.GetHashCode()) * 23 + (SubKeyPath?.GetHashCode() ?? 0)) * 23 + (ValueName?.GetHashCode() ?? 0));
        }
    }
}
