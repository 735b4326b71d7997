using System;

namespace Metin2Launcher.Models
{
    // One entry of the site's /api/news list.
    internal sealed class SiteNewsItem
    {
        public string Title { get; set; }
        public string Slug { get; set; }
        public string Category { get; set; }
        public string Summary { get; set; }

        // An absolute URL or a path on the site.
        public string CoverImage { get; set; }

        public DateTime? CreatedAt { get; set; }
    }
}
