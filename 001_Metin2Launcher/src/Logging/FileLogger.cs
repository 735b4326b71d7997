using System;
using System.Globalization;
using System.IO;

namespace Metin2Launcher.Logging
{
    // Appends time-stamped lines to launcher.log beside the launcher. Logging is best effort: a
    // failed write is dropped so it can never stop the launcher.
    internal static class FileLogger
    {
        private static readonly object Sync = new object();
        private static readonly string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "launcher.log");

        public static void Log(string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "  " + message;
            try
            {
                lock (Sync) File.AppendAllText(LogPath, line + Environment.NewLine);
            }
            catch
            {
            }
        }

        public static void LogException(string where, Exception exception)
        {
            Log(where + ": " + exception);
        }
    }
}
