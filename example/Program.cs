using System;
using System.IO;

namespace Solvovio.Example
{
    // Runs each of the library's jobs as a caller would: the install folders, the store editions'
    // languages and, given a field file, a sequence and an output path, the sequence insertion.
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string path;
            Console.WriteLine("Steam 2013: " + (GameInstallLocator.TryGetFf7Steam2013InstallPath(out path) ? path : "not found"));
            Console.WriteLine("Steam 2026: " + (GameInstallLocator.TryGetFf7Steam2026InstallPath(out path) ? path : "not found"));
            Console.WriteLine("GOG 2026: " + (GameInstallLocator.TryGetFf7Gog2026InstallPath(out path) ? path : "not found"));

            FF7Language steam = FF7LanguageReader.GetSteam2026Language();
            FF7Language gog = FF7LanguageReader.GetGog2026Language();
            Console.WriteLine("Steam 2026 language: " + steam + " (" + FF7LanguageReader.LanguageFrom(steam) + ")");
            Console.WriteLine("GOG 2026 language: " + gog + " (" + FF7LanguageReader.LanguageFrom(gog) + ")");

            if (args.Length == 3)
            {
                byte[] field = new FieldFileManager(args[0]).InsertAKAOInFieldFile(File.ReadAllBytes(args[1]));
                File.WriteAllBytes(args[2], field);
                Console.WriteLine("Wrote " + field.Length + " bytes to " + args[2]);
            }
        }
    }
}
