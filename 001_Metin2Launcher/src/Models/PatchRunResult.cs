namespace Metin2Launcher.Models
{
    // How a patch run ended. The flags say why files failed, so the window can point at the
    // cause: a program holding a file, or a folder the launcher may not write to.
    internal sealed class PatchRunResult
    {
        public bool ManifestFailed { get; set; }
        public string ErrorMessage { get; set; }
        public int FilesFailed { get; set; }
        public bool FileInUse { get; set; }
        public string HeldBy { get; set; }
        public bool PermissionDenied { get; set; }
        public bool SelfUpdateApplied { get; set; }

        public static PatchRunResult ManifestUnreachable(string message)
        {
            return new PatchRunResult { ManifestFailed = true, ErrorMessage = message };
        }
    }
}
