using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Metin2Launcher.Config;
using Metin2Launcher.Localization;
using Metin2Launcher.Logging;

namespace Metin2Launcher.Services
{
    // Starts the game and the settings tool from the game folder, which is also their working
    // folder: the client finds its data and metin2.cfg relative to it.
    internal sealed class GameLauncherService
    {
        private readonly string _gameFolder = new LauncherSettings().GameFolder;

        public bool TryLaunch(string relativePath, out string error)
        {
            return TryLaunch(relativePath, false, out error);
        }

        public bool TryLaunch(string relativePath, bool forwardLauncherArguments, out string error)
        {
            error = null;
            string path = Path.Combine(_gameFolder, relativePath);
            if (!File.Exists(path))
            {
                error = LocalizationManager.Get("LaunchFileMissing", relativePath);
                return false;
            }

            var start = new ProcessStartInfo(path) { UseShellExecute = false, WorkingDirectory = _gameFolder };

            // What the launcher was started with (a shortcut's options, say) is meant for the game.
            if (forwardLauncherArguments)
                start.Arguments = string.Join(" ", Environment.GetCommandLineArgs().Skip(1)
                    .Select(arg => "\"" + arg.Replace("\"", "\\\"") + "\""));

            try
            {
                Process.Start(start)?.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                FileLogger.LogException("Launch " + relativePath, ex);
                error = LocalizationManager.Get("LaunchFailed", relativePath, ex.Message);
                return false;
            }
        }
    }
}
