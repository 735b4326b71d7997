using System;

namespace Metin2Launcher.Models
{
    // One progress report of a patch run. StatusKey names the step's text (LocalizationManager)
    // and StatusArgs fill it; while downloading, StatusArgs[0] is the file's name.
    internal sealed class PatchProgressInfo
    {
        public string StatusKey { get; set; }
        public object[] StatusArgs { get; set; } = Array.Empty<object>();
        public int PercentComplete { get; set; }
        public int FilePercentComplete { get; set; }
        public long CompletedBytes { get; set; }
        public long TotalBytes { get; set; }
    }
}
