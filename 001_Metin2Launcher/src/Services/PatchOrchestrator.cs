using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Metin2Launcher.Config;
using Metin2Launcher.Logging;
using Metin2Launcher.Models;
using Newtonsoft.Json;

namespace Metin2Launcher.Services
{
    // Brings the game folder in line with the patch server's manifest: every listed file that is
    // missing, or differs in size or MD5, is downloaded again. The entry named like the
    // launcher's own exe is its self-update and goes first.
    internal sealed class PatchOrchestrator
    {
        // Reports come at most this often while checking or downloading; the window cannot show
        // more, and every report is a trip to the UI thread.
        private const int ReportIntervalMs = 100;

        private const int SharingViolation = unchecked((int)0x80070020);
        private const int LockViolation = unchecked((int)0x80070021);

        private readonly LauncherSettings _settings;
        private readonly HttpClient _http = new HttpClient();

        public PatchOrchestrator(LauncherSettings settings)
        {
            _settings = settings;
        }

        public Task<PatchRunResult> RunAsync(IProgress<PatchProgressInfo> progress, CancellationToken cancellationToken)
        {
            // Off the UI thread: hashing a whole client takes a while.
            return Task.Run(() => RunCoreAsync(progress, cancellationToken), cancellationToken);
        }

        private async Task<PatchRunResult> RunCoreAsync(IProgress<PatchProgressInfo> progress, CancellationToken token)
        {
            Uri patchUrl = new Uri(_settings.PatchUrl.TrimEnd('/') + "/");
            Report(progress, "FetchingManifest", 0);

            PatchManifest manifest;
            try
            {
                using (HttpResponseMessage response = await _http.GetAsync(new Uri(patchUrl, "manifest.json"), token))
                {
                    response.EnsureSuccessStatusCode();
                    manifest = JsonConvert.DeserializeObject<PatchManifest>(await response.Content.ReadAsStringAsync(), SiteApiService.Json);
                }
                if (manifest?.Files == null) throw new InvalidDataException("The manifest lists no files.");
            }
            catch (Exception ex) when (!token.IsCancellationRequested)
            {
                FileLogger.LogException("Patch manifest", ex);
                // The innermost message says why ("Connection refused"), not just that it failed.
                return PatchRunResult.ManifestUnreachable(ex.GetBaseException().Message);
            }

            var result = new PatchRunResult();
            string launcherPath = typeof(PatchOrchestrator).Assembly.Location;
            PatchFile self = manifest.Files.Find(f => string.Equals(f.Path, Path.GetFileName(launcherPath), StringComparison.OrdinalIgnoreCase));
            if (self != null)
            {
                try
                {
                    if (!Matches(launcherPath, self))
                    {
                        await ApplySelfUpdateAsync(patchUrl, self, launcherPath, progress, token);
                        return new PatchRunResult { SelfUpdateApplied = true };
                    }
                }
                catch (Exception ex) when (!token.IsCancellationRequested)
                {
                    // The old launcher still works, so the game files are patched all the same.
                    Fail(result, launcherPath, ex);
                }
            }

            // The launcher's entry is its own exe wherever that lives, never a game file.
            List<PatchFile> files = manifest.Files.Where(f => f != self).ToList();
            var wanted = new List<PatchFile>();
            Stopwatch clock = Stopwatch.StartNew();
            Report(progress, "CheckingFiles", 0);
            for (int i = 0; i < files.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                if (clock.ElapsedMilliseconds >= ReportIntervalMs)
                {
                    clock.Restart();
                    Report(progress, "CheckingFiles", Percent(i, files.Count));
                }

                string target = LocalPath(files[i]);
                try
                {
                    if (!Matches(target, files[i])) wanted.Add(files[i]);
                }
                catch (Exception ex)
                {
                    Fail(result, target, ex);
                }
            }
            Report(progress, "CheckingFiles", 100);

            long total = wanted.Sum(f => f.Size);
            long done = 0;
            foreach (PatchFile file in wanted)
            {
                token.ThrowIfCancellationRequested();
                string target = LocalPath(file);
                string temp = target + ".part";
                try
                {
                    await DownloadAsync(patchUrl, file, temp, done, total, progress, token);
                    Replace(temp, target);
                }
                catch (Exception ex) when (!token.IsCancellationRequested)
                {
                    Fail(result, target, ex);
                    try { File.Delete(temp); } catch { }
                }

                // A failed file counts as done too, so the run still ends at 100%.
                done += file.Size;
                ReportDownload(progress, file, file.Size, done, total);
            }
            return result;
        }

        private async Task ApplySelfUpdateAsync(Uri patchUrl, PatchFile self, string launcherPath,
            IProgress<PatchProgressInfo> progress, CancellationToken token)
        {
            Report(progress, "UpdatingLauncher", 0);
            string temp = launcherPath + ".part";
            await DownloadAsync(patchUrl, self, temp, 0, self.Size, progress, token);

            // Windows lets a running exe be renamed but not overwritten, so the running one steps
            // aside (SelfUpdateService removes it at the next start) and the new one takes its name.
            string previous = SelfUpdateService.PreviousVersionPath;
            File.Delete(previous);
            File.Move(launcherPath, previous);
            File.Move(temp, launcherPath);

            Process.Start(new ProcessStartInfo(launcherPath)
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(launcherPath),
            })?.Dispose();
            Program.ReleaseSingleInstanceLockForRelaunch();
            Report(progress, "UpdatingLauncher", 100);
        }

        private async Task DownloadAsync(Uri patchUrl, PatchFile file, string temp, long done, long total,
            IProgress<PatchProgressInfo> progress, CancellationToken token)
        {
            // Each segment is escaped on its own so the '/' between them stays a separator.
            string relative = string.Join("/", file.Path.Split('/').Select(Uri.EscapeDataString));
            using (HttpResponseMessage response = await _http.GetAsync(new Uri(patchUrl, relative),
                HttpCompletionOption.ResponseHeadersRead, token))
            {
                response.EnsureSuccessStatusCode();
                Directory.CreateDirectory(Path.GetDirectoryName(temp));
                using (Stream input = await response.Content.ReadAsStreamAsync())
                using (var output = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var buffer = new byte[81920];
                    long fileDone = 0;
                    int read;
                    Stopwatch clock = Stopwatch.StartNew();
                    ReportDownload(progress, file, 0, done, total);
                    while ((read = await input.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, read, token);
                        fileDone += read;
                        if (clock.ElapsedMilliseconds >= ReportIntervalMs)
                        {
                            clock.Restart();
                            ReportDownload(progress, file, fileDone, done + fileDone, total);
                        }
                    }
                }
            }
        }

        private static void Replace(string temp, string target)
        {
            // The target is opened for writing only once the whole file is in hand. Opening it is
            // what tells a file another program holds (a sharing violation, Windows and Mono
            // alike) from one the user may not write (UnauthorizedAccessException); a delete or
            // rename would pass a held file under Mono. OpenOrCreate and SetLength rather than
            // Create: Mono truncates the file before it finds it held.
            using (FileStream input = File.OpenRead(temp))
            using (var output = new FileStream(target, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
            {
                input.CopyTo(output);
                output.SetLength(output.Position);
            }
            File.Delete(temp);
        }

        private static bool Matches(string path, PatchFile file)
        {
            // The size is compared first: a file of another size needs no hashing.
            var info = new FileInfo(path);
            if (!info.Exists || info.Length != file.Size) return false;
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                string hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
                return string.Equals(hash, file.Md5, StringComparison.OrdinalIgnoreCase);
            }
        }

        private string LocalPath(PatchFile file)
        {
            return Path.Combine(_settings.GameFolder, file.Path.Replace('/', Path.DirectorySeparatorChar));
        }

        private static void Fail(PatchRunResult result, string path, Exception ex)
        {
            FileLogger.LogException("Patch " + path, ex);
            result.FilesFailed++;
            if (ex is UnauthorizedAccessException)
            {
                result.PermissionDenied = true;
            }
            else if (ex is IOException && (ex.HResult == SharingViolation || ex.HResult == LockViolation))
            {
                result.FileInUse = true;
                if (string.IsNullOrEmpty(result.HeldBy)) result.HeldBy = RestartManager.WhoHolds(path);
            }
        }

        private static int Percent(long part, long whole)
        {
            return whole <= 0 ? 100 : (int)(part * 100 / whole);
        }

        private static void Report(IProgress<PatchProgressInfo> progress, string key, int percent)
        {
            progress?.Report(new PatchProgressInfo { StatusKey = key, PercentComplete = percent });
        }

        private static void ReportDownload(IProgress<PatchProgressInfo> progress, PatchFile file, long fileDone,
            long done, long total)
        {
            progress?.Report(new PatchProgressInfo
            {
                StatusKey = "Downloading",
                StatusArgs = new object[] { file.Path },
                FilePercentComplete = Percent(fileDone, file.Size),
                PercentComplete = Percent(done, total),
                CompletedBytes = done,
                TotalBytes = total,
            });
        }
    }
}
