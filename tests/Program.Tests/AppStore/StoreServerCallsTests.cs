/*
 * StandInStore starts a store server on demand and can stop it. BlockedContext runs a call on a
 * thread whose synchronization context never runs posted work. The tests call UserNet, PageNet,
 * Apps, UploadNet and UserUtils against the server: registration and login, SMS-code login,
 * password reset and account deletion, head-image upload, store pages and app data, the upgrade
 * check, and behaviour when the server is down. Each account uses its own prefix plus a random
 * number, so tests never reuse one another's accounts on the shared server. The constructor sets
 * the device and model that calls send, and clears any signed-in user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using AppStore.NetWork;
using AppStore.Utils;
using Xunit;

namespace Program.Tests.AppStore
{
    /// <summary>
    /// The stand-in store server shared by the AppStore tests: its port is chosen when the test assembly
    /// loads and APPSTORE_BASE_URL points PubDef (and so NetWorks) at it; it starts on first use.
    /// Tests that stop it run in the "AppStore settings" collection.
    /// </summary>
    internal static class StandInStore
    {
        private static int port;
        private static StoreServer.Server server;

        [ModuleInitializer]
        internal static void Init()
        {
            // Binding to port 0 lets the system pick a free port; the number is kept and the
            // listener released so the server can bind it later.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // A module initializer runs before any test code, so the variable is set before the
            // AppStore reads its base URL.
            Environment.SetEnvironmentVariable("APPSTORE_BASE_URL", "http://127.0.0.1:" + port);
        }

        internal static StoreServer.Server Server
        {
            get
            {
                // The same lock guards Stop, so a start and a stop can never overlap.
                lock (typeof(StandInStore))
                {
                    // The server starts only while the field is null; after Stop, the next read
                    // starts a fresh server on the same port.
                    return server ??= StoreServer.Server.Start(port);
                }
            }
        }

        internal static void Stop()
        {
            lock (typeof(StandInStore))
            {
                server?.Stop();
                server = null;
            }
        }
    }

    /// <summary>
    /// A UI thread that is busy waiting: what is posted to it never runs, as on a WPF dispatcher
    /// blocked in a synchronous call.
    /// </summary>
    internal class BlockedContext : SynchronizationContext
    {
        /// <summary>
        /// Because the callback is dropped, a continuation captured on this context never resumes,
        /// and any call that blocks on such a task from this thread hangs until Run's 30-second
        /// join gives up.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
        }

        internal static void Run(Action action)
        {
            Exception error = null;
            // A dedicated thread is used because SetSynchronizationContext affects only the
            // calling thread, which leaves the test thread's context alone.
            Thread ui = new Thread(() =>
            {
                SetSynchronizationContext(new BlockedContext());
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            // As a background thread, a hung call cannot keep the test process alive after the
            // join fails.
            ui.IsBackground = true;
            ui.Start();
            Assert.True(ui.Join(TimeSpan.FromSeconds(30)), "the call deadlocked on the UI thread");
            if (error != null)
            {
                // The exception caught on the other thread, including a failed assertion, is
                // rethrown here as the inner exception so the test fails with it.
                throw new Exception("failed on the UI thread", error);
            }
        }
    }

    [Collection("AppStore settings")]
    public class StoreServerCallsTests
    {
        private readonly StoreServer.Server server = StandInStore.Server;

        public StoreServerCallsTests()
        {
            // The signed h-info carries the device id and model; a stored valid device id keeps WMI out.
            SettingUtils.TheSettings = new SettingUtils.Setting { Device = "SN0000000006", DownloadPath = Path.GetTempPath() };
            Bios.Model = "STANDIN-BOOK-14";
            // Clearing UserInfo stops a signed-in user from one test leaking into the next.
            UserUtils.UserInfo = null;
        }

        private UserInfo RegisterNew(string mobile, string password)
        {
            UserNet.SendSms(mobile, 0);
            // SmsCodeOf reads back the code the server issued to that number in SendSms.
            return UserNet.Register(mobile, server.SmsCodeOf(mobile), password);
        }

        [Fact]
        public void NewAccountRegistersLogsInBySaveAndLogsOut()
        {
            // The prefix plus eight random digits gives an 11-digit mobile; each test has its own
            // prefix, and the random part keeps repeated runs from colliding.
            string mobile = "139" + Random.Shared.Next(10000000, 99999999);
            UserInfo registered = null;
            // Registration runs on the blocked thread, so it must finish without ever needing that
            // thread to run posted work.
            BlockedContext.Run(() => registered = RegisterNew(mobile, "pass-1"));
            Assert.Equal(mobile, registered.mobile);

            // Auto-login (LoginSet 2) signs in again from the saved mobile and password.
            UserUtils.SaveLogginInfoByCache(new LogginInfo { mobile = mobile, password = "pass-1", LoginSet = 2 });
            UserUtils.LogginInfoSet = null;
            UserUtils.UserInfo = null;
            UserInfo user = UserUtils.LoginBySave();
            Assert.Equal(mobile, user.mobile);
            Assert.False(string.IsNullOrEmpty(user.userToken));

            Assert.NotNull(UserNet.Logout(mobile));
            UserUtils.UserInfo = null;
        }

        [Fact]
        public void WrongPasswordGivesNoUser()
        {
            string mobile = "137" + Random.Shared.Next(10000000, 99999999);
            RegisterNew(mobile, "right");
            UserUtils.SaveLogginInfoByCache(new LogginInfo { mobile = mobile, password = "wrong", LoginSet = 2 });
            UserUtils.LogginInfoSet = null;
            UserUtils.UserInfo = null;

            // A rejected password returns null, and UserInfo stays null.
            Assert.Null(UserUtils.LoginBySave());
            Assert.Null(UserUtils.UserInfo);
        }

        [Fact]
        public void CodeLoginSignsInWithTheIssuedCode()
        {
            string mobile = "134" + Random.Shared.Next(10000000, 99999999);
            RegisterNew(mobile, "pw");
            // A second code is requested for the login, and SmsCodeOf is read afterwards, so it
            // returns the newer code.
            UserNet.SendSms(mobile, 0);

            UserInfo user = UserNet.LoginBySms(mobile, server.SmsCodeOf(mobile), false);
            Assert.Equal(mobile, user.mobile);
            Assert.False(string.IsNullOrEmpty(user.userToken));
        }

        [Fact]
        public void PasswordResetThenAccountDeletion()
        {
            string mobile = "135" + Random.Shared.Next(10000000, 99999999);
            RegisterNew(mobile, "old");
            UserNet.SendSms(mobile, 0);
            Assert.NotNull(UserNet.ForgetPwd(mobile, server.SmsCodeOf(mobile), "new"));
            UserUtils.UserInfo = UserNet.LoginByPassword(mobile, "new", false);

            UserUtils.SaveLogginInfoByCache(new LogginInfo { mobile = mobile, password = "new", LoginSet = 2 });
            UserNet.SendSms(mobile, 0);
            // The assertions after this show that DeleteUser also clears the signed-in user and
            // the saved login info.
            Assert.True(UserUtils.DeleteUser(mobile, server.SmsCodeOf(mobile)));
            Assert.Null(UserUtils.UserInfo);
            Assert.Null(UserUtils.GetLogginInfoSet().info);
        }

        [Fact]
        public void HeadImageUploadsAndIsSavedWithTheNickname()
        {
            UserUtils.UserInfo = RegisterNew("136" + Random.Shared.Next(10000000, 99999999), "pw");
            string image = Path.Combine(AppContext.BaseDirectory, "StoreServerData", "files", "icons", "quicknote.png");
            string url = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // Upload returns before the file is sent; the URL arrives through the callback,
                // which is waited for up to 20 seconds.
                new UploadNet("head", (tag, u) =>
                {
                    url = u;
                    done.Set();
                }).Upload(image, "", "");
                Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            }

            UserInfo info = UserNet.UpdateInfo(url, "Nick");
            Assert.Equal(url, info.headImg);
            Assert.Equal("Nick", info.nickName);
            // The image is fetched from the returned URL, and its bytes must equal the uploaded
            // file.
            Assert.Equal(File.ReadAllBytes(image), new HttpClient().GetByteArrayAsync(new Uri(url, UriKind.Absolute)).Result);
            UserUtils.UserInfo = null;
        }

        [Fact]
        public void StoreDataComesBackWithoutBlockingTheUiThread()
        {
            BlockedContext.Run(() =>
            {
                List<PageInfo> tabs = PageNet.GetTabPages();
                Assert.Equal(new[] { "推荐", "游戏" }, tabs.ConvertAll(t => t.name));
                Assert.Equal(server.BaseUrl + "/files/icons/tab_home.png", tabs[0].logo);
                Assert.Equal(1, tabs[1].showTip);

                Assert.Equal(new[] { "QuickNote" }, PageNet.GetHotWords("note"));

                AppInfo found = Assert.Single(Apps.SearchAppBy("photo"));
                Assert.Equal(102, found.appId);

                AppInfo detail = Apps.GetTheAppDetail(101);
                Assert.Equal("QuickNote", detail.appName);
                Assert.Equal("2.1.0", detail.versionNo);
                Assert.Equal(65581, detail.armSize);

                AppDownloadRes down = Apps.GetTheAppDownInfo(101);
                Assert.Equal("QuickNote_Setup_2.1.0.exe", down.fileName);
                Assert.Equal(server.BaseUrl + "/files/QuickNote_Setup_2.1.0.exe", down.downloadUrl);

                // Reports without data still succeed: the server counts them.
                int before = server.CountOf(101, "download");
                Apps.ReportDownload(101, false, false);
                Assert.Equal(before + 1, server.CountOf(101, "download"));

                // A model the server knows is answered with 1; with the server down the same call
                // gives 2.
                Assert.Equal(1, UserNet.CheckDeviceInList(Bios.Model));
            });
        }

        [Fact]
        public void CheckUpgradeFindsTheNewerVersion()
        {
            // The current version comes from ResUtils, and the server is expected to offer 1.1.0
            // as newer.
            UpdateInfo update = Apps.CheckUpgrade("", ResUtils.GetVersion(), false);
            Assert.Equal("1.1.0", update.versionName);
            Assert.Equal(server.BaseUrl + "/files/MelvoTo_Setup_1.1.0.exe", update.downloadUrl);
        }

        [Fact]
        public void ServerDownGivesTheNetworkFailurePath()
        {
            StandInStore.Stop();
            try
            {
                // With nothing listening, these calls return null instead of throwing.
                Assert.Null(UserNet.LoginByPassword("13000000000", "x", false));
                Assert.Null(PageNet.GetTabPages());
                // No answer gives the "not known" device answer (2).
                Assert.Equal(2, UserNet.CheckDeviceInList(Bios.Model));
            }
            finally
            {
                // Reading Server in finally restarts the server, so later tests find it running
                // even when an assertion here fails.
                _ = StandInStore.Server;
            }
        }
    }
}
