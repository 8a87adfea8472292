/*
 * Drives the migration helpers on the local disk and over loopback sockets. Scripts are generated
 * into a store folder and exported, then imported under a different HOME, with checks on counts,
 * progress, clearing and abort. HOME and MigrationExecHelper.aborted are process-wide, so each
 * test gets its own temporary root and Dispose restores both. The socket tests put a connected
 * socket into ioChannel.TcpClient's static field. They then feed it frames made of an 8-byte
 * big-endian length and the payload, some cut off and some split.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using PCMigrater;
using PCMigrater.Helpers;
using Xunit;

namespace Program.Tests.PCMigrater
{
    /// <summary>
    /// Tests in this collection never run at the same time as one another, since each of them swaps
    /// HOME.
    /// </summary>
    [CollectionDefinition("UserProfile", DisableParallelization = true)]
    public class UserProfileCollection
    {
    }

    /// <summary>
    /// Known folders are found from HOME here, so the tests that move it run alone.
    /// </summary>
    [Collection("UserProfile")]
    public class MigrationHelpersTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh folder, and
        /// Dispose removes it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "pcmigrater-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds HOME as it was before the test, so that Dispose can put it back and later tests
        /// see the real profile.
        /// </summary>
        private readonly string home = Environment.GetEnvironmentVariable("HOME");

        public void Dispose()
        {
            // The next test's run begins with the flag cleared, as each migrating page does.
            MigrationExecHelper.aborted = false;
            Environment.SetEnvironmentVariable("HOME", home);
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        private static void Write(string file, string text)
        {
            // Creates the parent folders first, because File.WriteAllText does not create them.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        [Fact]
        public void DoExport_DoImport_RestoreTheStoreInTheKnownPlacesOfAnotherUser()
        {
            string oldHome = Path.Combine(root, "old"), newHome = Path.Combine(root, "new");
            string outside = Path.Combine(root, "outside"), store = Path.Combine(root, "store");
            Write(Path.Combine(oldHome, "Desktop", "note.txt"), "desk");
            Write(Path.Combine(oldHome, "Projects", "src", "a.cs"), "code");
            Write(Path.Combine(outside, "b.dat"), "data");
            // The export finds Desktop against this HOME.
            Environment.SetEnvironmentVariable("HOME", oldHome);
            MigrateInfo info = new MigrateInfo();
            info.dirInfo.Desktop = true;
            info.dirInfo.ExtDirs.Add(Path.Combine(oldHome, "Projects"));
            info.dirInfo.ExtDirs.Add(outside);

            // Every test here generates the scripts into the store before calling DoExport.
            ScriptTemplateHelper.generateScipts(info, store);
            MigrationExecHelper.DoExport(info, store, true);
            Assert.Equal("100", MigrationExecHelper.GetExportProgress(store));

            // The outside folder is removed and HOME is moved, so the import can succeed only by
            // copying from the store. Folders under the home land under the new HOME by their
            // relative path, and the outside folder returns to its absolute path.
            Directory.Delete(outside, true);
            Environment.SetEnvironmentVariable("HOME", newHome);
            MigrationExecHelper.DoImport(null, store);

            // Three folders were exported: Desktop and the two extra ones. No settings were
            // chosen.
            Assert.Equal(3, ScriptTemplateHelper.GetExportDirNumber(store));
            Assert.Equal(0, ScriptTemplateHelper.GetExportSettingNumber(store));
            Assert.Equal("desk", File.ReadAllText(Path.Combine(newHome, "Desktop", "note.txt")));
            Assert.Equal("code", File.ReadAllText(Path.Combine(newHome, "Projects", "src", "a.cs")));
            Assert.Equal("data", File.ReadAllText(Path.Combine(outside, "b.dat")));
            Assert.Equal("100", MigrationExecHelper.GetImportProgress(store));
        }

        [Fact]
        public void GenerateScipts_CountsTheChosenSettings()
        {
            string store = Path.Combine(root, "store");
            MigrateInfo info = new MigrateInfo();
            info.settingInfo.ThemesSettings = true;
            info.settingInfo.FavoriteSettings = true;

            // With no folders picked, only the two chosen settings are counted.
            ScriptTemplateHelper.generateScipts(info, store);

            Assert.Equal(0, ScriptTemplateHelper.GetExportDirNumber(store));
            Assert.Equal(2, ScriptTemplateHelper.GetExportSettingNumber(store));
        }

        [Fact]
        public void GenerateScipts_DropsTheLastMigration_DoClearStore_DeletesTheStore()
        {
            string store = Path.Combine(root, "store");
            Write(Path.Combine(root, "Desktop", "note.txt"), "desk");
            Environment.SetEnvironmentVariable("HOME", root);
            MigrateInfo info = new MigrateInfo();
            info.dirInfo.Desktop = true;
            ScriptTemplateHelper.generateScipts(info, store);
            MigrationExecHelper.DoExport(info, store, true);

            // Generating again with nothing chosen must discard the files that the previous export
            // left in the store.
            ScriptTemplateHelper.generateScipts(new MigrateInfo(), store);
            Assert.Empty(Directory.GetFiles(store, "note.txt", SearchOption.AllDirectories));

            MigrationExecHelper.DoClearStore(store);
            Assert.False(Directory.Exists(store));
            // The finish pages read the counts even after an abort cleared the store.
            Assert.Equal(0, ScriptTemplateHelper.GetExportDirNumber(store));
        }

        /// <summary>
        /// On Windows the action installs the programs this PC lacks, which reaches the network.
        /// </summary>
        public sealed class NotOnWindowsFactAttribute : FactAttribute
        {
            /// <summary>
            /// Setting Skip in the constructor makes xUnit report every test marked this way as
            /// skipped on Windows, without running it.
            /// </summary>
            public NotOnWindowsFactAttribute()
            {
                if (OperatingSystem.IsWindows())
                    Skip = "installs programs on Windows";
            }
        }

        [NotOnWindowsFact]
        public void DoInstallableApplicationsAction_ReadsBackTheSavedList()
        {
            string store = Path.Combine(root, "store");
            // With no saved list in the store, the action finds no programs.
            Assert.Equal(0, ApplicationsHelper.doInstallableApplicationsAction(store));

            MigrateInfo info = new MigrateInfo();
            info.appInfo.ApplicationList.Add("Google Chrome");
            info.appInfo.ApplicationList.Add("微信");
            // Two names are saved and two are read back. One name is non-ASCII, so the saved list
            // must keep the text as written.
            ApplicationsHelper.saveSelectedApplications(info, store);

            Assert.Equal(2, ApplicationsHelper.doInstallableApplicationsAction(store));
        }

        [NotOnWindowsFact]
        public void AnAbortDuringTheInstallStep_LeavesTheRestoreNothingToCopy()
        {
            string oldHome = Path.Combine(root, "old"), newHome = Path.Combine(root, "new"), store = Path.Combine(root, "store");
            Write(Path.Combine(oldHome, "Desktop", "note.txt"), "desk");
            Environment.SetEnvironmentVariable("HOME", oldHome);
            MigrateInfo info = new MigrateInfo();
            info.dirInfo.Desktop = true;
            info.appInfo.ApplicationList.Add("Google Chrome");
            ScriptTemplateHelper.generateScipts(info, store);
            ApplicationsHelper.saveSelectedApplications(info, store);
            MigrationExecHelper.DoExport(info, store, true);

            // The new PC's run: the abort page lands while the programs install, then the restore runs.
            Environment.SetEnvironmentVariable("HOME", newHome);
            // DoAbort sets the shared abort flag, and nothing clears it before the import, so the
            // restore copies no file. Dispose clears the flag for the next test.
            MigrationExecHelper.DoAbort();
            ApplicationsHelper.doInstallableApplicationsAction(store);
            MigrationExecHelper.DoImport(null, store);

            Assert.False(File.Exists(Path.Combine(newHome, "Desktop", "note.txt")));
        }

        /// <summary>
        /// Puts a socket connected to a listener on 127.0.0.1 where a pairing leaves the client's, and returns
        /// the sender's end.
        /// </summary>
        private static Socket PairClient(TcpListener listener)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect((IPEndPoint)listener.LocalEndpoint);
            // After Connect the connection already waits in the listener's backlog, so
            // AcceptSocket returns at once. The client's end goes into the private static field
            // that the clients built below read from, whatever address they are given.
            typeof(ioChannel.TcpClient).GetField("m_clientSocket", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, socket);
            return listener.AcceptSocket();
        }

        [Fact]
        public void ReadFile_EndsWithAnError_WhenThePeerClosesMidFile()
        {
            using (TcpListener listener = new TcpListener(IPAddress.Loopback, 0))
            {
                listener.Start();
                using (Socket peer = PairClient(listener))
                {
                    // The header announces 100 bytes, but only 10 are sent before the using block
                    // closes the peer.
                    peer.Send(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(100L)));
                    peer.Send(new byte[10]);
                }
                Directory.CreateDirectory(root);

                ioChannel.TcpClient client = new ioChannel.TcpClient("0.0.0.0", 0, "");
                Task read = Task.Run(() => client.ReadFile(Path.Combine(root, "part")));

                // Waiting on the handle rather than on the task avoids throwing the fault here. A
                // reader that kept looping on the short stream would miss the five-second limit.
                Assert.True(((IAsyncResult)read).AsyncWaitHandle.WaitOne(5000), "still reading after the peer closed");
                // A faulted task wraps its error in an AggregateException, so the IOException is
                // its inner exception.
                Assert.IsType<IOException>(read.Exception.InnerException);
                client.Close();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task ReadFile_Read_ReadALengthThatArrivesInTwoPieces(bool viaRead)
        {
            using (TcpListener listener = new TcpListener(IPAddress.Loopback, 0))
            {
                listener.Start();
                using (Socket peer = PairClient(listener))
                {
                    ioChannel.TcpClient client = new ioChannel.TcpClient("0.0.0.0", 0, "");
                    Task<byte[]> read = Task.Run(() => viaRead ? client.Read() : client.ReadFile());
                    byte[] length = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(3L));
                    // The first 3 of the 8 length bytes arrive alone and the other 5 arrive 200 ms
                    // later, so one receive sees only part of the header. Both Read and ReadFile
                    // must keep reading until all 8 bytes are in before they take the 3-byte
                    // payload.
                    peer.Send(length, 0, 3, SocketFlags.None);
                    await Task.Delay(200);
                    peer.Send(length, 3, 5, SocketFlags.None);
                    peer.Send(new byte[] { 7, 8, 9 });

                    Assert.Equal(new byte[] { 7, 8, 9 }, await read);
                    client.Close();
                }
            }
        }

        [Fact]
        public void FileChannle_OpenedAsClient_ReadsTheFileItFinds()
        {
            string file = Path.Combine(root, "channel");
            Write(file, "data");

            // In client mode the channel opens the existing file, and Read returns its whole
            // content.
            ioChannel.FileChannle channel = new ioChannel.FileChannle(ioChannel.ChannelModeEnum.Client);
            channel.Open(file);
            byte[] read = channel.Read();
            channel.Close();

            Assert.Equal("data", System.Text.Encoding.UTF8.GetString(read));
        }
    }
}
