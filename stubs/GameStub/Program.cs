// A stand-in for the game client (metin2client.exe), not the game: it records how it was
// started, one line per start in started.txt beside itself, and exits.
using System;
using System.Globalization;
using System.IO;

namespace GameStub
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Tab-separated: the time, the working folder, then each argument as received.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                + "\t" + Environment.CurrentDirectory
                + (args.Length > 0 ? "\t" + string.Join("\t", args) : "");
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "started.txt"), line + Environment.NewLine);
        }
    }
}
