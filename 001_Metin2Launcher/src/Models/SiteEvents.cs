using System.Collections.Generic;

namespace Metin2Launcher.Models
{
    // The site's /api/events reply. Times are the server's local "yyyy-MM-dd HH:mm:ss" text, so
    // they stay strings and are judged against the server's own Now.
    internal sealed class SiteEvents
    {
        public string Now { get; set; }
        public List<SiteEvent> Events { get; set; }
    }

    internal sealed class SiteEvent
    {
        public string Name { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public bool OnlyStart { get; set; }
    }
}
