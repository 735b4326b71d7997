namespace Metin2Launcher.Models
{
    // The site's /api/info reply: the tagline, the social links and the launch countdown.
    internal sealed class SiteInfo
    {
        public string Tagline { get; set; }
        public SiteSocials Socials { get; set; }
        public SiteLaunch Launch { get; set; }
    }

    internal sealed class SiteSocials
    {
        public string Discord { get; set; }
    }

    internal sealed class SiteLaunch
    {
        public bool Enabled { get; set; }

        // Kept as the site's text; MainForm parses it, with or without an offset.
        public string At { get; set; }

        public string Title { get; set; }
    }
}
