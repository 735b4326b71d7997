using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Metin2Launcher.Logging;
using Metin2Launcher.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Metin2Launcher.Services
{
    // Reads the game site's API. The site only decorates the window, so every failure is logged
    // and answered with null (or an empty news list); nothing here throws to the caller.
    internal sealed class SiteApiService
    {
        // snake_case JSON onto the models; the patch manifest is read with it too.
        internal static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
        };

        private readonly Uri _siteUrl;
        private readonly HttpClient _http;

        public SiteApiService(string siteUrl, TimeSpan timeout)
        {
            // The trailing slash makes "api/..." land under the site's own path, if it has one.
            _siteUrl = new Uri(siteUrl.TrimEnd('/') + "/");
            _http = new HttpClient { Timeout = timeout };
        }

        public async Task<List<SiteNewsItem>> GetNewsAsync(int limit)
        {
            return await GetAsync<List<SiteNewsItem>>("api/news?limit=" + limit).ConfigureAwait(false)
                ?? new List<SiteNewsItem>();
        }

        public Task<SiteStatus> GetStatusAsync() => GetAsync<SiteStatus>("api/status");

        public Task<SiteInfo> GetInfoAsync() => GetAsync<SiteInfo>("api/info");

        public Task<SiteEvents> GetEventsAsync() => GetAsync<SiteEvents>("api/events");

        public async Task<Image> GetImageAsync(string url)
        {
            try
            {
                // An absolute URL is taken as it is; a path such as "/images/x.png" is on the site.
                byte[] bytes = await _http.GetByteArrayAsync(new Uri(_siteUrl, url)).ConfigureAwait(false);
                // GDI+ reads the image from its stream for as long as the image lives, so the
                // stream is left open; a MemoryStream holds nothing that needs closing.
                return Image.FromStream(new MemoryStream(bytes));
            }
            catch (Exception ex)
            {
                FileLogger.LogException("Site image " + url, ex);
                return null;
            }
        }

        private async Task<T> GetAsync<T>(string path) where T : class
        {
            try
            {
                using (HttpResponseMessage response = await _http.GetAsync(new Uri(_siteUrl, path)).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<T>(body, Json);
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException("Site " + path, ex);
                return null;
            }
        }
    }
}
