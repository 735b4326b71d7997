using System;
using System.IO;
using System.Linq;
using System.Text;
using ElnoTra;
using Xunit;

namespace Metin2Launcher.Tests
{
    public class ConfigFileTests
    {
        /// <summary>
        /// Code page 28591 maps each byte 0..255 to the char of the same value, so any byte
        /// round-trips.
        /// </summary>
        internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        // A file's bytes as ConfigFile writes them: Latin-1, each line ended by the platform's newline.
        internal static byte[] Bytes(params string[] lines)
        {
            // e.g. Bytes("A 1") on Windows is "A 1\r\n".
            return Latin1.GetBytes(string.Concat(lines.Select(l => l + Environment.NewLine)));
        }

        // Runs the body on a fresh temp folder and removes the folder afterwards.
        internal static void InTemp(Action<string> body)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try { body(dir); }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void LastRepeatWinsAndSettingsEndAtFirstBlankLine()
        {
            InTemp(dir =>
            {
                string path = Path.Combine(dir, "metin2.cfg");
                // A key ends at a space or tab; " \t" counts as blank and ends the settings.
                File.WriteAllBytes(path, Bytes("A 1", "B\t2", "A\t\t3", " \t", "C 4", "", "D 5"));
                ConfigFile cfg = new ConfigFile(path);
                Assert.Equal("3", cfg.Get("A"));
                Assert.Equal("2", cfg.Get("B"));
                Assert.Null(cfg.Get("C")); // after the whitespace-only line
                Assert.Null(cfg.Get("D"));
            });
        }

        [Fact]
        public void NumbersFallBackForMissingEmptyOrNonInvariantValues()
        {
            InTemp(dir =>
            {
                string path = Path.Combine(dir, "metin2.cfg");
                // "F 1,5" uses a comma and "J 3.5" is no integer, so both give the fallback.
                File.WriteAllBytes(path, Bytes("I 7", "D 0.25", "E", "X abc", "F 1,5", "J 3.5"));
                ConfigFile cfg = new ConfigFile(path);
                Assert.Equal(7, cfg.GetInt("I", 9));
                Assert.Equal(0.25, cfg.GetDouble("D", 9));
                Assert.Equal(9, cfg.GetInt("M", 9));
                Assert.Equal(9, cfg.GetInt("E", 9));
                Assert.Equal(9.0, cfg.GetDouble("E", 9));
                Assert.Equal(9, cfg.GetInt("X", 9));
                Assert.Equal(9.0, cfg.GetDouble("F", 9));
                Assert.Equal(9, cfg.GetInt("J", 9));
            });
        }

        [Fact]
        public void SetRewritesDuplicatesAddsBeforeBlankAndSaveKeepsBytes()
        {
            InTemp(dir =>
            {
                string path = Path.Combine(dir, "metin2.cfg");
                // The key match ignores case ("k 2" is rewritten too), and bytes above 0x7F must
                // come back unchanged.
                File.WriteAllBytes(path, Bytes("K 1", "\u00e7\u00fe\u00ff line", "k 2", "", "N 0"));
                ConfigFile cfg = new ConfigFile(path);
                cfg.Set("K", 5);
                cfg.Set("N", 0.5, "0.000"); // only after the blank line, so it is new
                cfg.Save();
                // Each rewritten line takes the form key, two tabs, value.
                Assert.Equal(Bytes("K\t\t5", "\u00e7\u00fe\u00ff line", "K\t\t5", "N\t\t0.500", "", "N 0"),
                             File.ReadAllBytes(path));

                string fresh = Path.Combine(dir, "new.cfg");
                ConfigFile created = new ConfigFile(fresh);
                Assert.False(created.Existed);
                created.Set("A", 1);
                created.Save();
                Assert.Equal(Bytes("A\t\t1"), File.ReadAllBytes(fresh));
            });
        }
    }
}
