/*
 * Tests how GameInstallLocator finds Steam and GOG installs from registry entries, Steam's library
 * files and folders on disk. xUnit makes a new instance per test, so each test gets its own
 * temporary folder and list of created keys, and Dispose removes both afterwards. Every install
 * path is created as a real folder, since the Steam library test shows a path is reported only
 * once its folder exists.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Solvovio.Tests
{
    // Writes the registry keys a Steam or GOG install would, under Mono's file store, and removes
    // them and the test's folders afterwards.
    public class GameInstallLocatorTests : IDisposable
    {
        const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        readonly List<(RegistryKey, string)> keys = new List<(RegistryKey, string)>();
        readonly string dir = TempDir.Create();

        public void Dispose()
        {
            // The false argument makes deleting an absent key a no-op. This matters when SetKey
            // recorded the same key twice, as the last test does.
            foreach (var (root, sub) in keys) root.DeleteSubKeyTree(sub, false);
            Directory.Delete(dir, true);
        }

        string Folder(params string[] parts)
        {
            string path = Path.Combine(dir, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }

        void SetKey(RegistryKey root, string sub, params (string, string)[] values)
        {
            // The shallowest key that is not there yet is the one to remove, so no empty parent
            // is left behind.
            string created = sub;
            // Walks each backslash-separated prefix from the left. For example, for
            // SOFTWARE\GOG.com\Games\… on a store without GOG.com, the first missing prefix is
            // SOFTWARE\GOG.com, and that is what gets recorded. If every parent exists, the full
            // key is recorded.
            for (int i = sub.IndexOf('\\'); i > 0; i = sub.IndexOf('\\', i + 1))
            {
                using (RegistryKey parent = root.OpenSubKey(sub.Substring(0, i)))
                {
                    if (parent == null) { created = sub.Substring(0, i); break; }
                }
            }
            keys.Add((root, created));
            using (RegistryKey key = root.CreateSubKey(sub))
            {
                foreach (var (name, value) in values) key.SetValue(name, value);
            }
        }

        [Fact]
        public void Ff7SteamEditionsAreFoundThroughTheirUninstallEntries()
        {
            string game2013 = Folder("2013"), game2026 = Folder("2026");
            // Each Steam edition is looked up by its own app number among the uninstall entries,
            // and the out path is the InstallLocation value exactly as written.
            SetKey(Registry.LocalMachine, Uninstall + "Steam App 39140", ("InstallLocation", game2013));
            SetKey(Registry.LocalMachine, Uninstall + "Steam App 3837340", ("InstallLocation", game2026));

            Assert.True(GameInstallLocator.TryGetFf7Steam2013InstallPath(out string path2013));
            Assert.Equal(game2013, path2013);
            Assert.True(GameInstallLocator.TryGetFf7Steam2026InstallPath(out string path2026));
            Assert.Equal(game2026, path2026);
        }

        [Fact]
        public void SteamGameIsFoundInALibraryNamedByLibraryFolders()
        {
            // Before any SteamPath is registered, the lookup fails and still sets the out path to
            // empty.
            Assert.False(GameInstallLocator.TryGetSteamGameInstallPath(4242, out string none));
            Assert.Equal("", none);

            string steamRoot = Path.Combine(dir, "Steam"), library = Path.Combine(dir, "Library");
            Folder("Steam", "steamapps");
            Folder("Library", "steamapps");
            SetKey(Registry.CurrentUser, @"SOFTWARE\Valve\Steam", ("SteamPath", steamRoot));
            File.WriteAllText(Path.Combine(steamRoot, "steamapps", "libraryfolders.vdf"),
                "\"libraryfolders\"\n{\n\t\"1\"\n\t{\n\t\t\"path\"\t\t\"" + library + "\"\n\t}\n}\n");
            File.WriteAllText(Path.Combine(library, "steamapps", "appmanifest_4242.acf"),
                "\"AppState\"\n{\n\t\"appid\"\t\t\"4242\"\n\t\"installdir\"\t\t\"Game\"\n}\n");
            // The library listed in libraryfolders.vdf and its manifest give the install folder
            // name, but the lookup still fails because common\Game is not on disk yet.
            Assert.False(GameInstallLocator.TryGetSteamGameInstallPath(4242, out none));

            string game = Folder("Library", "steamapps", "common", "Game");
            Assert.True(GameInstallLocator.TryGetSteamGameInstallPath(4242, out string path));
            Assert.Equal(game, path);
        }

        [Fact]
        public void GogEditionIsFoundThroughItsGamesKey()
        {
            string game = Folder("FF7");
            // Only the gameName and path values are written, which shows the games key alone is
            // enough without any uninstall entry.
            SetKey(Registry.LocalMachine, @"SOFTWARE\GOG.com\Games\1698970154",
                ("gameName", "FINAL FANTASY VII"), ("path", game));

            Assert.True(GameInstallLocator.TryGetFf7Gog2026InstallPath(out string path));
            Assert.Equal(game, path);
        }

        [Fact]
        public void GogEditionIsFoundThroughAnUninstallEntryPublishedByGog()
        {
            string game = Folder("FF7");
            SetKey(Registry.LocalMachine, Uninstall + "solvovio-test_is1",
                ("DisplayName", "FINAL FANTASY VII"), ("Publisher", "Other"), ("InstallLocation", game));
            Assert.False(GameInstallLocator.TryGetFf7Gog2026InstallPath(out string none));
            Assert.Equal("", none);

            // Setting Publisher again on the same key keeps its other values, so the publisher is
            // the only thing that differs between the failing lookup and the passing one.
            SetKey(Registry.LocalMachine, Uninstall + "solvovio-test_is1", ("Publisher", "GOG.com"));
            Assert.True(GameInstallLocator.TryGetFf7Gog2026InstallPath(out string path));
            Assert.Equal(game, path);
        }
    }
}
