using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Metin2Launcher.Tests
{
    // A small HTTP server on 127.0.0.1 for the tests: each request gets what Handle returns
    // (status, body). Handle may be swapped while the server runs.
    internal sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public Func<string, Tuple<int, byte[]>> Handle { get; set; }
        public string Url { get; }
        public int Requests;

        public TestServer(int port = 0)
        {
            // HttpListener needs a concrete port in its prefix, so a free loopback port is taken
            // from the system and released again for the listener to bind.
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Loop);
        }

        public static Tuple<int, byte[]> Text(string body, int status = 200)
        {
            return Tuple.Create(status, Encoding.UTF8.GetBytes(body));
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose closes the listener, and that ends the loop.
                try { context = await _listener.GetContextAsync(); } catch { return; }
                // Interlocked, as tests read the count from their own thread while this loop runs
                // on the pool.
                System.Threading.Interlocked.Increment(ref Requests);
                var answer = Handle == null ? Text("", 404) : Handle(context.Request.Url.PathAndQuery);
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentLength64 = answer.Item2.Length;
                // A client that has already gone away must not stop the loop from serving the next
                // request.
                try { context.Response.OutputStream.Write(answer.Item2, 0, answer.Item2.Length); } catch { }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
