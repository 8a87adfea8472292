/*
 * Exercises NemuApi from a background thread. StartTest points the native library at the emulator
 * directory and a daily log file, then a thread connects and launches player 0, waits for status
 * 3, shows its window, and queries installed apps and the active package. Helpers wrap the polling
 * and pointer-reading calls and build Windows shortcuts through COM.
 */
using AppStore.Mutu;
using AppStore.Utils;
using System;
using System.IO;
using System.Threading;

namespace AppStore.Nemu
{
    class MumuTest
    {
        /// <summary>
        /// Blocks the calling thread with no timeout, checking once a second, and returns the first
        /// non-empty package string.
        /// </summary>
        private static string GetInstallPackage()
        {
            while (true)
            {
                var pkg = NemuApi.GetManagedInstallPackage();
                if (!String.IsNullOrEmpty(pkg))
                    return pkg;
                Thread.Sleep(1000);
            }
        }
        private static string GetActivePackage()
        {
            var pkg = NemuApi.GetManagedActivePackage();

            return pkg;
        }

        /// <summary>
        /// Late-bound COM through WScript.Shell; the target is exeDir joined with exeName, and
        /// nothing is written to disk until Save runs.
        /// </summary>
        public static void CreateShortcut(string lnkFullPath, string iconPath, string exeDir, string exeName, string startupArgs)
        {
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            var shortcut = shell.CreateShortcut(lnkFullPath);
            shortcut.WorkingDirectory = exeDir;
            shortcut.TargetPath = System.IO.Path.Combine(exeDir, exeName);
            shortcut.Arguments = startupArgs;
            shortcut.IconLocation = iconPath;
            shortcut.Save();
        }



        public static void StartTest()
        {
            NemuApi.init(Files.FILE_NEMU_APP_DIR_PATH + "\\real");
            // The log file name uses the yyyyMMdd date format, so every run on the same day writes
            // to the same file.
            NemuApi.initLogFile(Files.FILE_NEMU_LOG_DIR_PATH + "\\" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            // Runs on a separate thread, so StartTest returns immediately while the launch
            // sequence and its one-second polling continue in the background.
            new Thread(() =>
            {
                Thread.Sleep(1000);
                NemuApi.connectPlayer(0);
                NemuApi.launchPlayer(0);
                Thread.Sleep(1000);
                while (NemuApi.getPlayerStatus(0) != 3)
                {
                    Thread.Sleep(1000);
                }
                NemuApi.showPlayerWindow(0);
                Thread.Sleep(10000);
                NemuApi.getInstalledApps(0);
                // The package name read here is not used further.
                GetActivePackage();
                Thread.Sleep(1000);
            }).Start();
        }
    }
}
