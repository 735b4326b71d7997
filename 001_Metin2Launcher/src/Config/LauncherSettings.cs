using System;
using System.Configuration;
using System.Globalization;
using System.IO;

namespace Metin2Launcher.Config
{
    // Everything the launcher reads from App.config's appSettings. A missing or empty entry
    // keeps the plain default, so a bare config still starts the launcher.
    internal sealed class LauncherSettings
    {
        public string SiteUrl { get; set; }
        public string PatchUrl { get; set; }
        public string HomepageUrl { get; set; }
        public string RegisterUrl { get; set; }
        public string EventsUrl { get; set; }
        public string RankingUrl { get; set; }
        public string EpUrl { get; set; }
        public string SupportUrl { get; set; }
        public string PresentationUrl { get; set; }
        public string NewsUrl { get; set; }
        public string ServerDisplayName { get; set; }
        public int AutoStartSeconds { get; set; }
        public string GameExeName { get; set; }
        public string ConfigExeRelativePath { get; set; }

        // The folder that is patched and where the game and the settings tool start; the
        // launcher ships inside the client, so its own folder is the default, and a relative
        // setting is taken from it rather than from the folder the launcher was started in.
        public string GameFolder { get; set; }

        public LauncherSettings()
        {
            SiteUrl = Read("SiteUrl", "http://127.0.0.1:8765");
            string site = SiteUrl.TrimEnd('/');
            PatchUrl = Read("PatchUrl", site + "/patch/");
            HomepageUrl = Read("HomepageUrl", SiteUrl);
            RegisterUrl = Read("RegisterUrl", site + "/register");
            EventsUrl = Read("EventsUrl", site + "/events");
            RankingUrl = Read("RankingUrl", site + "/ranking");
            EpUrl = Read("EpUrl", site + "/ep");
            SupportUrl = Read("SupportUrl", site + "/support");
            PresentationUrl = Read("PresentationUrl", site + "/presentation");
            NewsUrl = Read("NewsUrl", site + "/news");
            ServerDisplayName = Read("ServerDisplayName", "Melberen");
            int seconds;
            AutoStartSeconds = int.TryParse(Read("AutoStartSeconds", ""), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out seconds) ? seconds : 10;
            GameExeName = Read("GameExeName", "metin2client.exe");
            ConfigExeRelativePath = Read("ConfigExeRelativePath", "ElnoTra.exe");
            GameFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Read("GameFolder", "")));
        }

        private static string Read(string key, string fallback)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        }
    }
}
