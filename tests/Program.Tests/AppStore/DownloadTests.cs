using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using AppStore.NetWork;
using AppStore.Utils;
using Xunit;

namespace Program.Tests.AppStore
{
    /// <summary>Downloads through FileDownTask from the stand-in store server, and what they leave behind.</summary>
    [Collection("AppStore settings")]
    public class DownloadTests : IDisposable
    {
        private const string FileName = "QuickNote_Setup_2.1.0.exe";
        /// <summary>
        /// This reads StandInStore.Server on every access, so after a test stops the server the
        /// next access starts it again on the same port.
        /// </summary>
        private StoreServer.Server server => StandInStore.Server;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "program-tests-download-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// These are the exact bytes the server sends, read from the copy in the test output
        /// folder; they are what a finished download must equal.
        /// </summary>
        private readonly byte[] served = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "StoreServerData", "files", FileName));
        /// <summary>
        /// The list is locked because the callback runs on the download's own thread while the test
        /// reads the list.
        /// </summary>
        private readonly List<(long size, int precent)> progress = new List<(long, int)>();
        private readonly ManualResetEventSlim done = new ManualResetEventSlim();
        /// <summary>
        /// This is set only by a report with a non-negative size below 100 percent, which means
        /// bytes have arrived but the download has not finished.
        /// </summary>
        private readonly ManualResetEventSlim firstProgress = new ManualResetEventSlim();
        private string completedPath;

        public DownloadTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            FileDownTask.AbortAllDownTask();
            // Setting SendRate back to 0 keeps the next test on the shared server from inheriting
            // this test's rate.
            server.SendRate = 0;
        }

        private FileDownTask NewTask(string name, string path)
        {
            return new FileDownTask("app", server.BaseUrl + "/files/" + name, path,
                (tag, filePath) => { completedPath = filePath; done.Set(); },
                (tag, size, precent, peace) =>
                {
                    lock (progress)
                        progress.Add((size, precent));
                    if (size >= 0 && precent < 100)
                        firstProgress.Set();
                    // Only the failure code -100 and the pause code -77 end the wait this way; the
                    // retry code -98 seen in the dropped-connection test does not.
                    if (size == -100 || size == -77)
                        done.Set();
                });
        }

        [Fact]
        public void DownloadCompletesIntoItsPathThroughTheTmpFile()
        {
            string path = Path.Combine(dir, FileName);
            server.SendRate = 100000;
            NewTask(FileName, path).DownloadFile(true, true);
            Assert.True(firstProgress.Wait(10000));
            // This is sampled just after the first progress report: data goes to path.tmp, and the
            // final path must not exist until the download completes.
            bool tmpSeen = File.Exists(path + ".tmp") && !File.Exists(path);
            Assert.True(done.Wait(20000));

            Assert.True(tmpSeen);
            Assert.Equal(path, completedPath);
            Assert.Equal(served, File.ReadAllBytes(path));
            Assert.False(File.Exists(path + ".tmp"));
            // The very first report, (-99, 0), comes before any bytes arrive.
            Assert.Equal((-99L, 0), progress[0]);
            Assert.Equal(100, progress[^1].precent);
            Assert.True(FileDownTask.CheckTaskAllDead());
            // What DownloadCard records of the file (Files.SaveTheDownloadFiles) to know it again: its SHA1.
            Assert.Equal(BitConverter.ToString(SHA1.HashData(served)), Files.GetTheFileCache(path, "2.1.0").Hash);
        }

        [Fact]
        public void PausedDownloadResumesWithTheRestOfTheFile()
        {
            string path = Path.Combine(dir, FileName);
            server.SendRate = 40000;
            var task = NewTask(FileName, path);
            task.DownloadFile(true, true);
            Assert.True(firstProgress.Wait(10000));
            task.PauseDownload();
            // Pausing reports -77, which sets done.
            Assert.True(done.Wait(10000));
            Assert.Equal(-77, progress[^1].size);
            Assert.False(task.IsRun());
            byte[] part = File.ReadAllBytes(path + ".tmp");
            // The pause leaves a partial .tmp file holding at least one byte but fewer than the
            // whole file.
            Assert.InRange(part.Length, 1, served.Length - 1);

            // Mark the part already there: a resume asks only for the rest, so the mark stays.
            part[0] ^= 0xFF;
            File.WriteAllBytes(path + ".tmp", part);
            // Reset is needed because done is still set from the pause; without it the wait below
            // would return at once.
            done.Reset();
            server.SendRate = 0;
            // The same task object is set up again before it is restarted.
            task.ResetTheDownInfo(server.BaseUrl + "/files/" + FileName, path);
            task.DownloadFile(true, true);
            Assert.True(done.Wait(20000));

            byte[] result = File.ReadAllBytes(path);
            Assert.Equal(path, completedPath);
            Assert.Equal(served.Length, result.Length);
            Assert.Equal(part[0], result[0]);
            // Result byte 0 is the flipped byte and every byte from part.Length onward matches the
            // server, so the resume appended only the missing tail.
            Assert.Equal(served[part.Length..], result[part.Length..]);
        }

        [Fact]
        public void DroppedConnectionIsRetriedAndTheFileCompleted()
        {
            string path = Path.Combine(dir, FileName);
            server.SendRate = 20000;
            NewTask(FileName, path).DownloadFile(true, true);
            Assert.True(firstProgress.Wait(10000));
            // The server goes down in mid-download, and reading Server half a second later starts
            // a new one on the same port for the retry to reach.
            StandInStore.Stop();
            Thread.Sleep(500);
            _ = StandInStore.Server;

            Assert.True(done.Wait(20000));
            // The pair (-98, -100) is the report that a retry happened.
            Assert.Contains(progress, p => p == (-98L, -100));
            Assert.Equal(path, completedPath);
            Assert.Equal(served, File.ReadAllBytes(path));
        }

        [Fact]
        public void MissingFileGivesTheFailureCode()
        {
            string path = Path.Combine(dir, "missing.exe");
            NewTask("missing.exe", path).DownloadFile(true, true);

            Assert.True(done.Wait(10000));
            // A missing file ends with (-100, -100), and neither the final file nor a completion
            // call is produced.
            Assert.Equal((-100L, -100), progress[^1]);
            Assert.Null(completedPath);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void AbortAllDownTaskLeavesNoTaskRunning()
        {
            server.SendRate = 10000;
            var task = NewTask(FileName, Path.Combine(dir, FileName));
            task.DownloadFile(true, true);
            Assert.True(firstProgress.Wait(10000));
            Assert.False(FileDownTask.CheckTaskAllDead());

            FileDownTask.AbortAllDownTask();

            // The exit waits at most three seconds for the tasks.
            Assert.True(SpinWait.SpinUntil(FileDownTask.CheckTaskAllDead, 3000));
            Assert.Null(completedPath);
        }

        [Fact]
        public void DownloadListIsKeptBetweenRuns()
        {
            // The first app sets many fields and the second only a few, including the two
            // booleans, so the test checks both set fields and defaults coming back.
            AppInsUtils.SaveTheDownloadApps(new List<AppInfo>
            {
                new AppInfo { appId = 101, appName = "QuickNote", versionNo = "2.1.0", State = 1, upPercent = 40, DownLoadPath = "D:\\Down\\QuickNote_Setup_2.1.0.exe", X64First = true, RealSize = 98427 },
                new AppInfo { appId = 102, appName = "PhotoLite", State = 6, UseArm = true }
            });

            List<AppInfo> back = AppInsUtils.GetTheDownloadAppsFromCache();

            Assert.Equal(2, back.Count);
            Assert.Equal("QuickNote", back[0].appName);
            Assert.Equal(1, back[0].State);
            Assert.Equal(40, back[0].upPercent);
            Assert.Equal("D:\\Down\\QuickNote_Setup_2.1.0.exe", back[0].DownLoadPath);
            Assert.True(back[0].X64First);
            Assert.Equal(98427, back[0].RealSize);
            Assert.Equal(6, back[1].State);
            Assert.True(back[1].UseArm);
        }

        /// <summary>
        /// The parts are compared as numbers, so 10 beats 9. A missing part counts as equal, so 2.9
        /// vs 2.9.0 is true. Text after the numbers, such as " (x64)", does not stop 3.0.5 from
        /// beating 3.0.4. An empty version is never new.
        /// </summary>
        [Theory]
        [InlineData("2.10.0", "2.9.1", true)]
        [InlineData("2.9", "2.9.0", true)]
        [InlineData("3.0.5 (x64)", "3.0.4", true)]
        [InlineData("", "1.0", false)]
        public void CheckVersionNewOrdersDottedNumbers(string version, string other, bool newOrSame)
        {
            Assert.Equal(newOrSame, AppInsUtils.CheckVersionNew(version, other));
        }
    }
}
