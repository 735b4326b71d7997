using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Metin2Launcher.Localization;
using Xunit;

namespace Metin2Launcher.Tests
{
    public class LocalizationTests
    {
        // Every key the launcher's sources ask for: MainForm's T(...) and AppendLog(...), the
        // services' Get(...), and the status keys the patcher reports.
        private static string[] KeysInSources()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Metin2Launcher.sln"))) dir = Path.GetDirectoryName(dir);
            // Group 1 covers calls, including Report(progress, "Key"); group 2 covers StatusKey
            // assignments.
            var pattern = new Regex(@"\b(?:T|AppendLog|Get|Report)\((?:progress, )?""(\w+)""|StatusKey = ""(\w+)""");
            return Directory.GetFiles(Path.Combine(dir, "001_Metin2Launcher", "src"), "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => pattern.Matches(File.ReadAllText(f)).Cast<Match>())
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value)
                .Distinct().ToArray();
        }

        [Fact]
        public void EveryKeyHasATextInBothLanguagesAndArgumentsAreFormatted()
        {
            Language before = LocalizationManager.Current;
            try
            {
                string[] keys = KeysInSources();
                // Guards against a pattern that matches nothing, which would let the check below
                // pass on an empty list.
                Assert.True(keys.Length > 61, "the key search found too few keys");
                foreach (Language language in new[] { Language.Turkish, Language.English })
                {
                    // Reads the private static dictionary named after each enum value, so renaming
                    // either breaks this.
                    var texts = (Dictionary<string, string>)typeof(LocalizationManager)
                        .GetField(language.ToString(), BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                    Assert.Empty(keys.Where(k => !texts.ContainsKey(k)));

                    LocalizationManager.Current = language;
                    Assert.Equal(texts["Play"], LocalizationManager.Get("Play"));
                    Assert.Contains("42", LocalizationManager.Get("TotalPercent", 42));
                    Assert.Contains("metin2client.exe", LocalizationManager.Get("LaunchFileMissing", "metin2client.exe"));
                }
            }
            finally
            {
                LocalizationManager.Current = before;
            }
        }
    }
}
