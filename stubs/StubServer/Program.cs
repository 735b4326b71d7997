// A stand-in for the game's own site and patch server: both are served from one small program on
// 127.0.0.1 so the launcher can be run and tested without them.
//
//   StubServer.exe PORT SITEDATA CLIENTFOLDER
//
// The site API is read from the JSON file SITEDATA, again on every request, and pictures from the
// "images" folder beside it. The patch files are those of CLIENTFOLDER, with a manifest hashed on
// every request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    internal static class Program
    {
        private static string _dataFile;
        private static string _clientFolder;

        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: StubServer.exe PORT SITEDATA CLIENTFOLDER");
                return 2;
            }
            _dataFile = Path.GetFullPath(args[1]);
            _clientFolder = Path.GetFullPath(args[2]).TrimEnd('/', '\\');

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Serving the site from " + _dataFile + " and the patch from " + _clientFolder
                + " at http://127.0.0.1:" + args[0] + "/");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Task.Run(() => Serve(context));
            }
        }

        private static void Serve(HttpListenerContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            int status;
            try
            {
                if (path == "/api/news") status = SendJson(context, News(context.Request.QueryString["limit"]));
                else if (path == "/api/status") status = SendJson(context, Site()["status"]);
                else if (path == "/api/info") status = SendJson(context, Info());
                else if (path == "/api/events") status = SendJson(context, Events());
                else if (path == "/patch/manifest.json") status = SendJson(context, Manifest());
                else if (path.StartsWith("/patch/")) status = SendFile(context, Path.Combine(_clientFolder, path.Substring("/patch/".Length)));
                else if (path.StartsWith("/images/")) status = SendFile(context, Path.Combine(Path.GetDirectoryName(_dataFile), path.Substring(1)));
                else status = Send(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                status = 500;
                try { Send(context, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message)); } catch { }
            }
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + status);
        }

        private static JObject Site()
        {
            // Strings are kept as written; a date-looking one must not be reformatted on its way out.
            using (var reader = new JsonTextReader(File.OpenText(_dataFile)) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }

        // A number where the data file holds a time means hours from the current whole hour, so
        // the sample news, launch and events stay as fresh as the day the file was written.
        private static void ResolveTime(JToken holder, string key, string format)
        {
            JToken value = holder?[key];
            if (value == null || (value.Type != JTokenType.Integer && value.Type != JTokenType.Float)) return;
            DateTime now = DateTime.Now;
            DateTime time = now.Date.AddHours(now.Hour).AddHours((double)value);
            holder[key] = new DateTimeOffset(time).ToString(format, CultureInfo.InvariantCulture);
        }

        private static JToken News(string limit)
        {
            var items = ((JArray)Site()["news"] ?? new JArray()).ToList();
            foreach (JToken item in items) ResolveTime(item, "created_at", "yyyy-MM-ddTHH:mm:sszzz");

            // Newest first; an item without a readable date goes last.
            IEnumerable<JToken> sorted = items.OrderByDescending(item =>
                DateTimeOffset.TryParse((string)item["created_at"], CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeLocal, out DateTimeOffset at) ? at : DateTimeOffset.MinValue);
            if (int.TryParse(limit, out int count) && count >= 0) sorted = sorted.Take(count);
            return new JArray(sorted);
        }

        private static JToken Info()
        {
            JToken info = Site()["info"];
            ResolveTime(info?["launch"], "at", "yyyy-MM-ddTHH:mm:sszzz");
            return info;
        }

        private static JToken Events()
        {
            var events = (JArray)Site()["events"] ?? new JArray();
            foreach (JToken item in events)
            {
                ResolveTime(item, "start", "yyyy-MM-dd HH:mm:ss");
                ResolveTime(item, "end", "yyyy-MM-dd HH:mm:ss");
            }
            return new JObject
            {
                ["now"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                ["events"] = events,
            };
        }

        private static JToken Manifest()
        {
            var files = new JArray();
            foreach (string file in Directory.GetFiles(_clientFolder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string md5;
                using (var hasher = MD5.Create())
                using (FileStream stream = File.OpenRead(file))
                    md5 = BitConverter.ToString(hasher.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                files.Add(new JObject
                {
                    ["path"] = file.Substring(_clientFolder.Length + 1).Replace('\\', '/'),
                    ["size"] = new FileInfo(file).Length,
                    ["md5"] = md5,
                });
            }
            return new JObject { ["files"] = files };
        }

        private static int SendJson(HttpListenerContext context, JToken body)
        {
            if (body == null) return Send(context, 404, "text/plain", Encoding.UTF8.GetBytes("not in the data file"));
            return Send(context, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(body.ToString(Formatting.None)));
        }

        private static int SendFile(HttpListenerContext context, string file)
        {
            if (!File.Exists(file)) return Send(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
            context.Response.StatusCode = 200;
            context.Response.ContentType = file.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "application/octet-stream";
            using (FileStream stream = File.OpenRead(file))
            {
                context.Response.ContentLength64 = stream.Length;
                stream.CopyTo(context.Response.OutputStream);
            }
            context.Response.Close();
            return 200;
        }

        private static int Send(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
            return status;
        }
    }
}
