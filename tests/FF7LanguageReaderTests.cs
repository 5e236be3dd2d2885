/*
 * Checks how FF7LanguageReader converts between language codes, enum values and numbers, how it
 * picks the language out of a config file, and where each edition looks for its config. The
 * edition test points XDG_DATA_HOME at a temporary folder. The assembly attribute turns off
 * parallel runs because tests in other classes also change process-wide state that a concurrent
 * test would see.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solvovio.Tests
{
    public class FF7LanguageReaderTests
    {
        [Fact]
        public void LanguageFromMapsCodesEnumAndNumbers()
        {
            // Codes with no mapping give Unknown, and Unknown gives an empty code. Numbers map by
            // index, so 0 is English, 4 is Japanese, and 5, past the last mapped index, gives an
            // empty code.
            Assert.Equal(FF7Language.German, FF7LanguageReader.LanguageFrom("de"));
            Assert.Equal(FF7Language.Unknown, FF7LanguageReader.LanguageFrom("it"));
            Assert.Equal("ja", FF7LanguageReader.LanguageFrom(FF7Language.Japanese));
            Assert.Equal("", FF7LanguageReader.LanguageFrom(FF7Language.Unknown));
            Assert.Equal("en", FF7LanguageReader.LanguageFrom(0));
            Assert.Equal("ja", FF7LanguageReader.LanguageFrom(4));
            Assert.Equal("", FF7LanguageReader.LanguageFrom(5));
        }

        [Fact]
        public void GetLanguageFromConfigReadsTheThirdLine()
        {
            string dir = TempDir.Create();
            try
            {
                string config = Path.Combine(dir, "config.txt");
                // Only the third line counts, and it matches regardless of case, trailing space or
                // CRLF endings. The config file writes Japanese as jp, not the ja code that
                // LanguageFrom returns.
                File.WriteAllText(config, "a\r\nb\r\nlanguage=EN \r\nd\r\n");
                Assert.Equal(FF7Language.English, FF7LanguageReader.GetLanguageFromConfig(config));
                File.WriteAllText(config, "a\nb\nlanguage=jp\n");
                Assert.Equal(FF7Language.Japanese, FF7LanguageReader.GetLanguageFromConfig(config));
                // A valid entry on the wrong line and a file that does not exist both give Unknown
                // rather than an exception.
                File.WriteAllText(config, "a\nlanguage=en\n");
                Assert.Equal(FF7Language.Unknown, FF7LanguageReader.GetLanguageFromConfig(config));
                Assert.Equal(FF7Language.Unknown, FF7LanguageReader.GetLanguageFromConfig(Path.Combine(dir, "none.txt")));
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void SteamAndGogEditionsReadTheirOwnConfig()
        {
            string dir = TempDir.Create();
            // The variable is process-wide, so its old value is restored in finally. If it was
            // unset, the saved value is null, and restoring null unsets it again.
            string saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            try
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
                // The two folders hold different codes, which shows that each edition reads its
                // own folder under the data home and not the other's.
                WriteConfig(dir, "FINAL FANTASY VII Steam Edition", "de");
                WriteConfig(dir, "FINAL FANTASY VII GOG Edition", "fr");
                Assert.Equal(FF7Language.German, FF7LanguageReader.GetSteam2026Language());
                Assert.Equal(FF7Language.French, FF7LanguageReader.GetGog2026Language());
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
                Directory.Delete(dir, true);
            }
        }

        static void WriteConfig(string dataHome, string folder, string code)
        {
            Directory.CreateDirectory(Path.Combine(dataHome, folder));
            File.WriteAllText(Path.Combine(dataHome, folder, "config.txt"), "x\ny\nlanguage=" + code + "\n");
        }
    }

    /// <summary>
    /// Gives each caller a fresh folder named by a GUID in its 32-digit form, so separate tests and
    /// classes do not share files.
    /// </summary>
    static class TempDir
    {
        public static string Create()
        {
            string dir = Path.Combine(Path.GetTempPath(), "solvovio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
