using System;
using System.IO;
using Metin2Launcher.Logging;

namespace Metin2Launcher.Services
{
    // A self-update moves the running launcher aside to PreviousVersionPath, since Windows lets a
    // running exe be renamed but not overwritten. The next start removes it.
    internal sealed class SelfUpdateService
    {
        public static string PreviousVersionPath => typeof(SelfUpdateService).Assembly.Location + ".old";

        public void CleanupPreviousVersion()
        {
            try
            {
                File.Delete(PreviousVersionPath);
            }
            catch (Exception ex)
            {
                // The old launcher may still be closing; the start after this one tries again.
                FileLogger.LogException(nameof(CleanupPreviousVersion), ex);
            }
        }
    }
}
