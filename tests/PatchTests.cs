/*
 * Runs the patch orchestrator end to end against a TestServer that serves a manifest built from
 * _files and each file's bytes, writing into a fresh temporary game folder. Serve counts requests
 * per path in _hits, so tests can tell which files were fetched on a second run. xunit builds a
 * new instance per test, so each test has its own folder, server and file set, released in
 * Dispose. Further tests cover manifest failures, locked and unwritable targets, replacing the
 * launcher's own assembly, and starting the game program with GameLauncherService.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Metin2Launcher.Config;
using Metin2Launcher.Models;
using Metin2Launcher.Services;
using Xunit;

namespace Metin2Launcher.Tests
{
    public class PatchTests : IDisposable
    {
        /// <summary>
        /// A unique folder per instance; Dispose deletes it and ignores any failure, for example a
        /// file still held open.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "patch" + Guid.NewGuid().ToString("N"));
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        private readonly ConcurrentDictionary<string, int> _hits = new ConcurrentDictionary<string, int>();
        private readonly TestServer _server = new TestServer();

        public PatchTests()
        {
            Directory.CreateDirectory(_dir);
            _server.Handle = Serve;
        }

        public void Dispose()
        {
            _server.Dispose();
            try { Directory.Delete(_dir, true); } catch { }
        }

        // The patch server: the manifest of _files, hashed on each request, and each file at its path.
        private Tuple<int, byte[]> Serve(string path)
        {
            // Trimmed so request paths match the manifest keys, such as "pack/item.eix".
            path = path.TrimStart('/');
            _hits.AddOrUpdate(path, 1, (key, n) => n + 1);
            // Rebuilt on every request, so changing _files between runs changes the size and md5
            // the orchestrator sees.
            if (path == "manifest.json")
                return TestServer.Text("{\"files\":[" + string.Join(",", _files.Select(f => "{\"path\":\"" + f.Key
                    + "\",\"size\":" + f.Value.Length + ",\"md5\":\"" + Md5(f.Value) + "\"}")) + "]}");
            byte[] bytes;
            // Paths not in _files get 404.
            return _files.TryGetValue(path, out bytes) ? Tuple.Create(200, bytes) : TestServer.Text("", 404);
        }

        /// <summary>
        /// Lowercase hex without dashes, the form written into the manifest.
        /// </summary>
        private static string Md5(byte[] bytes)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
        }

        private PatchRunResult Run(List<PatchProgressInfo> reports = null)
        {
            var settings = new LauncherSettings { PatchUrl = _server.Url, GameFolder = _dir };
            // Blocks until the run completes; settings point the orchestrator at this server and
            // this instance's folder.
            return new PatchOrchestrator(settings).RunAsync(new Sink { Reports = reports }, CancellationToken.None).Result;
        }

        private sealed class Sink : IProgress<PatchProgressInfo>
        {
            public List<PatchProgressInfo> Reports;
            /// <summary>
            /// With no list given, reports are dropped.
            /// </summary>
            public void Report(PatchProgressInfo value) => Reports?.Add(value);
        }

        // The stand-in game appends one line to started.txt beside itself when it runs.
        private static string[] WaitForStart(string record)
        {
            // Waits up to 300 × 100 ms = 30 s for the record to exist and end in a newline,
            // meaning the line is complete. It returns the first line's tab-separated fields;
            // field 1 is compared with the start folder, and the fields from 2 on with the
            // arguments.
            for (int i = 0; i < 300 && !(File.Exists(record) && File.ReadAllText(record).EndsWith("\n")); i++)
                Thread.Sleep(100);
            return File.ReadAllLines(record)[0].Split('\t');
        }

        [Fact]
        public void Run_FetchesMissingFilesThenOnlyTheChangedOne()
        {
            // Seed 1 gives the same 300000 bytes on every run.
            var data = new byte[300000];
            new Random(1).NextBytes(data);
            _files["metin2.cfg"] = Encoding.ASCII.GetBytes("WIDTH 1024");
            _files["pack/item.eix"] = data;

            var reports = new List<PatchProgressInfo>();
            Assert.Equal(0, Run(reports).FilesFailed);
            foreach (var file in _files)
                Assert.Equal(file.Value, File.ReadAllBytes(Path.Combine(_dir, file.Key)));
            // The first status argument of a Downloading report is the file's manifest path.
            Assert.Contains(reports, r => r.StatusKey == "Downloading" && (string)r.StatusArgs[0] == "pack/item.eix");
            Assert.Equal(100, reports.Last().PercentComplete);

            // Same size, other bytes: only the MD5 tells this one changed; the other is current.
            _files["metin2.cfg"] = Encoding.ASCII.GetBytes("WIDTH 1920");
            _hits.Clear();
            reports.Clear();
            Assert.Equal(0, Run(reports).FilesFailed);
            Assert.Equal(_files["metin2.cfg"], File.ReadAllBytes(Path.Combine(_dir, "metin2.cfg")));
            // Exactly one fetch of the changed file, and none of item.eix, whose size and md5
            // still match.
            Assert.Equal(1, _hits["metin2.cfg"]);
            Assert.False(_hits.ContainsKey("pack/item.eix"));
            Assert.Equal(100, reports.Last().PercentComplete);
        }

        [Fact]
        public void Run_ManifestDownOrUnreadable_FailsWithTheReason()
        {
            // The reason text must carry the HTTP status.
            _server.Handle = path => TestServer.Text("", 500);
            PatchRunResult error = Run();
            Assert.True(error.ManifestFailed);
            Assert.Contains("500", error.ErrorMessage);

            // A 200 reply that is not JSON still fails the manifest.
            _server.Handle = path => TestServer.Text("<html>maintenance</html>");
            Assert.True(Run().ManifestFailed);

            // With the server gone the request cannot connect, and a reason must still be given.
            _server.Dispose();
            PatchRunResult gone = Run();
            Assert.True(gone.ManifestFailed);
            Assert.False(string.IsNullOrEmpty(gone.ErrorMessage));
        }

        [Fact]
        public void Run_HeldAndUnwritableFiles_AreCountedWithTheirCause()
        {
            _files["held.dat"] = new byte[] { 1, 2, 3 };
            _files["denied.dat"] = new byte[] { 4 };
            _files["fine.dat"] = new byte[] { 5 };
            string held = Path.Combine(_dir, "held.dat");
            // Different bytes from the manifest's, so it needs replacing; the exclusive handle
            // below makes that fail as in use.
            File.WriteAllBytes(held, new byte[] { 9 });
            // A folder where the file belongs cannot be opened for writing: UnauthorizedAccessException,
            // as for a file the user may not write (chmod does not stop root).
            Directory.CreateDirectory(Path.Combine(_dir, "denied.dat"));

            PatchRunResult run;
            using (new FileStream(held, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                run = Run();

            // held.dat and denied.dat fail, while fine.dat is still written and no *.part files
            // remain.
            Assert.Equal(2, run.FilesFailed);
            Assert.True(run.FileInUse);
            Assert.True(run.PermissionDenied);
            Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(held));
            Assert.Equal(new byte[] { 5 }, File.ReadAllBytes(Path.Combine(_dir, "fine.dat")));
            Assert.Empty(Directory.GetFiles(_dir, "*.part"));
        }

        [Fact]
        public void Run_NewerLauncher_ReplacesAndStartsItFirst()
        {
            string launcher = typeof(PatchOrchestrator).Assembly.Location;
            string folder = Path.GetDirectoryName(launcher);
            string record = Path.Combine(folder, "started.txt");
            byte[] original = File.ReadAllBytes(launcher);
            // The "new launcher" served is the game stand-in (the build copies it here): it only
            // records its start and exits.
            byte[] stub = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "metin2client.exe"));
            // Served under the launcher assembly's own name, so the manifest differs from the
            // running launcher.
            _files[Path.GetFileName(launcher)] = stub;
            _files["data.bin"] = new byte[] { 1 };
            File.Delete(record);
            try
            {
                Assert.True(Run().SelfUpdateApplied);
                Assert.Equal(stub, File.ReadAllBytes(launcher));
                Assert.Equal(original, File.ReadAllBytes(SelfUpdateService.PreviousVersionPath));
                // Once the launcher is replaced and restarted, the run stops before any game file
                // is fetched.
                Assert.False(File.Exists(Path.Combine(_dir, "data.bin")));
                Assert.Equal(folder, WaitForStart(record)[1]);

                // Removes the copy of the previous assembly left beside the launcher.
                new SelfUpdateService().CleanupPreviousVersion();
                Assert.False(File.Exists(SelfUpdateService.PreviousVersionPath));
            }
            finally
            {
                // Restores the real assembly so later tests run against it.
                File.Delete(launcher);
                File.WriteAllBytes(launcher, original);
                File.Delete(SelfUpdateService.PreviousVersionPath);
                File.Delete(record);
            }
        }

        [Fact]
        public void TryLaunch_StartsInTheGameFolderWithArguments_OrNamesAMissingFile()
        {
            // GameFolder "." is the launcher's own folder, where the stand-in is, even when the
            // launcher was started in another folder.
            string startedIn = Environment.CurrentDirectory;
            Environment.CurrentDirectory = _dir;
            var launcher = new GameLauncherService();
            // Restored right after construction, so only the constructor sees the other folder.
            Environment.CurrentDirectory = startedIn;
            string error;
            // A missing program returns false with its name in the error.
            Assert.False(launcher.TryLaunch("missing.exe", out error));
            Assert.Contains("missing.exe", error);

            // Trimmed so it equals the folder the started program records.
            string folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            string record = Path.Combine(folder, "started.txt");
            File.Delete(record);
            try
            {
                Assert.True(launcher.TryLaunch("metin2client.exe", true, out error));
                string[] start = WaitForStart(record);
                Assert.Equal(folder, start[1]);
                // The started program must receive this process's own arguments, minus its path.
                Assert.Equal(Environment.GetCommandLineArgs().Skip(1), start.Skip(2));
            }
            finally
            {
                File.Delete(record);
            }
        }
    }
}
