namespace Metin2Launcher.Models
{
    // The site's /api/status reply. A count the site does not report stays null.
    internal sealed class SiteStatus
    {
        public bool ServerOnline { get; set; }
        public SiteOnline Online { get; set; }
        public int? Accounts { get; set; }
        public int? Characters { get; set; }
        public SiteStatusVisibility Visibility { get; set; }
    }

    internal sealed class SiteOnline
    {
        public int? Total { get; set; }
    }

    // Which counts the site's owner lets the launcher show. Everything starts shown, so a site
    // that sends no visibility, or leaves a flag out, hides nothing.
    internal sealed class SiteStatusVisibility
    {
        public bool CardOnline { get; set; } = true;
        public bool Accounts { get; set; } = true;
        public bool Characters { get; set; } = true;
    }
}
