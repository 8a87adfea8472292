using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AppStore;
using AppStore.Mutu;
using AppStore.Nemu;
using AppStore.NetWork;
using AppStore.Utils;
using Xunit;

namespace Program.Tests.AppStore
{
    /// <summary>
    /// The Android emulator through NemuPlug and NemuApi, with the stand-in library stubs/MumuDll that
    /// the test project builds into its output. NemuPlug keeps its state in statics: one at a time.
    /// </summary>
    [Collection("Emulator")]
    public class EmulatorTests
    {
        /// <summary>
        /// The process id in the name keeps two simultaneous test runs from sharing one emulator
        /// folder.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "program-tests-emu-" + Environment.ProcessId);

        static EmulatorTests()
        {
            PubDef.MumeEnabel = true;
            Files.FILE_APP_DIR_PATH = Root;
            Files.FILE_NEMU_DATA_DIR_PATH = Path.Combine(Root, "mdata");
            Files.FILE_NEMU_LOG_DIR_PATH = Path.Combine(Root, "log");
            // the emulator as StartTheInstallExe records it, installed under Root/nemu
            Files.SaveTheMumuData(new MumuAppData { path = Path.Combine(Root, "nemu"), version = "1" });
            // The emulator's app list is read once here, before any test installs or uninstalls
            // anything.
            NemuPlug.GetAndroidAppDataList();
        }

        private static List<MumuSate> StartPlayer()
        {
            var states = new List<MumuSate>();
            using var started = new ManualResetEventSlim();
            NemuPlug.StartMumuPlayer((sate, process) =>
            {
                lock (states)
                {
                    states.Add(sate);
                }
                // STARTSUC ends the wait, but every state reported up to that point stays in the
                // list for the caller to check.
                if (sate == MumuSate.STARTSUC)
                {
                    started.Set();
                }
            });
            Assert.True(started.Wait(10000), "the player did not start");
            return states;
        }

        private static string Apk(string package)
        {
            string file = Path.Combine(Root, package + ".apk");
            // Only the name matters: the listing test expects the Android name to equal the file
            // name, while the content is a placeholder.
            File.WriteAllText(file, "apk");
            return file;
        }

        private static List<string> Install(params (string name, string file)[] apps)
        {
            var reports = new List<string>();
            foreach (var app in apps)
            {
                // The reports are returned as soon as the loop ends, so the tests rely on each
                // callback having run before StartInstallApp returns.
                NemuPlug.StartInstallApp(new AppInfo { appName = app.name }, app.file,
                    (name, path, appId, suc) => reports.Add(name + (suc ? " installed" : " failed")));
            }
            return reports;
        }

        [Fact]
        public void PlayerStartsAndReportsStarted()
        {
            // Shutting player 0 down first makes the start go through STARTING again.
            NemuApi.shutdownPlayer(0);

            List<MumuSate> states = StartPlayer();

            Assert.Equal(MumuSate.STARTING, states.First());
            Assert.Equal(MumuSate.STARTSUC, states.Last());
            // Starting again while the player is already running still returns true.
            Assert.True(NemuPlug.StartMumuPlayer((sate, process) => { }));
        }

        [Fact]
        public void InstalledAppIsReportedAndListed()
        {
            StartPlayer();

            List<string> reports = Install(("Notes", Apk("com.example.notes")));

            Assert.Equal(new[] { "Notes installed" }, reports);
            Assert.Contains(NemuPlug.GetAndroidAppDataList(), app => app.packageName == "Notes" && app.androidName == "com.example.notes");
            Assert.Contains(Files.GetTheMumuDataFromCache().list, app => app.packageName == "Notes");
        }

        [Fact]
        public void InstalledAppOpensOrNamesTheAppInFront()
        {
            StartPlayer();
            Install(("Maps", Apk("com.example.maps")), ("Mail", Apk("com.example.mail")));

            // Opening Maps reports START. Opening Mail with true then reports com.example.maps,
            // the app already in front. With false it reports START, and an unlisted name reports
            // NONE.
            Assert.Equal("START", NemuPlug.OpenApp("Maps", true).Result);
            Assert.Equal("com.example.maps", NemuPlug.OpenApp("Mail", true).Result);
            Assert.Equal("START", NemuPlug.OpenApp("Mail", false).Result);
            Assert.Equal("NONE", NemuPlug.OpenApp("Unknown", true).Result);
        }

        [Fact]
        public void UninstalledAppLeavesTheList()
        {
            StartPlayer();
            Install(("Chat", Apk("com.example.chat")));

            // Uninstalling removes the app from the live list and also from the list saved by
            // Files.
            NemuPlug.Uninstall("Chat", true);

            Assert.DoesNotContain(NemuPlug.GetAndroidAppDataList(), app => app.packageName == "Chat");
            Assert.DoesNotContain(Files.GetTheMumuDataFromCache().list, app => app.packageName == "Chat");
        }

        [Fact]
        public void EmulatorFolderThatCannotBeMadeOnTheLastDriveStillMakesTheDataFolder()
        {
            // The three static paths are saved here and restored in finally, because the other
            // emulator tests read the same statics.
            string appDir = Files.FILE_APP_DIR_PATH, nemuDir = Files.FILE_NEMU_DIR_PATH, dataDir = Files.FILE_NEMU_DATA_DIR_PATH;
            // a file where the emulator folders' parent would be, so neither can be created
            string blocker = Path.Combine(Root, "blocker");
            // A plain file where a folder is expected makes every directory below it impossible to
            // create.
            File.WriteAllText(blocker, "");
            try
            {
                Files.FILE_APP_DIR_PATH = Path.Combine(blocker, "app");
                Files.FILE_NEMU_DIR_PATH = Path.Combine(blocker, "nemu");
                Files.ResetMumeDir();
                // The data folder is set after ResetMumeDir, both here and in finally, so the
                // ResetMumeDir call comes before the data path is set.
                Files.FILE_NEMU_DATA_DIR_PATH = Path.Combine(Root, "mdata-last-drive");

                // The argument is the number of logical drives; even with the app and emulator
                // folders blocked, the data folder must still be created.
                Files.CreateMumuPath(Directory.GetLogicalDrives().Length);

                Assert.True(Directory.Exists(Files.FILE_NEMU_DATA_DIR_PATH));
            }
            finally
            {
                Files.FILE_APP_DIR_PATH = appDir;
                Files.FILE_NEMU_DIR_PATH = nemuDir;
                Files.ResetMumeDir();
                Files.FILE_NEMU_DATA_DIR_PATH = dataDir;
            }
        }

        [Fact]
        public void FailedInstallIsReportedForItsOwnApp()
        {
            StartPlayer();
            var reports = new List<string>();
            // The variable is declared before it is assigned so the lambda can pass itself to the
            // installs it queues.
            NemuPlug.AppInstallCallback callback = null;
            callback = (name, path, appId, suc) =>
            {
                reports.Add(name + (suc ? " installed" : " failed"));
                if (name == "Docs")
                {
                    // queued while Docs is still being installed
                    NemuPlug.StartInstallApp(new AppInfo { appName = "Missing" }, Path.Combine(Root, "com.example.missing.apk"), callback);
                    NemuPlug.StartInstallApp(new AppInfo { appName = "Clock" }, Apk("com.example.clock"), callback);
                }
            };

            NemuPlug.StartInstallApp(new AppInfo { appName = "Docs" }, Apk("com.example.docs"), callback);

            // The order shows that Docs reports before the queued installs run, and that the
            // failure is reported under Missing without stopping Clock.
            Assert.Equal(new[] { "Docs installed", "Missing failed", "Clock installed" }, reports);
        }
    }
}
