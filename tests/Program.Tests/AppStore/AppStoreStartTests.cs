/*
 * A module initializer sends the AppStore's app-data folders to a temporary folder, and the tests
 * then check that settings, the login cache and the download cache survive a round trip through
 * Settings.Default and the cache files. Assigning SettingUtils.TheSettings writes through to
 * Settings.Default.SetData, and ClearAllCache makes the next read come from SetData again. Login
 * records are stored encrypted, with one entry per mobile. All of this state is static and shared
 * with the other AppStore test classes, so the tests run serially in the "AppStore settings"
 * collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using AppStore.Properties;
using AppStore.Utils;
using Xunit;

namespace Program.Tests.AppStore
{
    internal static class AppStoreTestPaths
    {
        /// <summary>
        /// The AppStore keeps its files under %APPDATA% and its settings under the local app data:
        /// point both at a temporary folder before any test touches them.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            // The folder name is fixed, not per process, so every run reuses the same folder, and
            // CreateDirectory does nothing when the folder already exists.
            string root = Path.Combine(Path.GetTempPath(), "program-tests-appstore");
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("APPDATA", root);
            // On Linux and macOS, .NET looks up the local application data folder through
            // XDG_DATA_HOME, so that path lands in the same root.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
        }
    }

    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these tests never race the
    /// other classes that share SettingUtils and Settings.Default.
    /// </summary>
    [Collection("AppStore settings")]
    public class AppStoreStartTests
    {
        [Fact]
        public void SettingsAreSavedThroughPropertiesSettings()
        {
            SettingUtils.TheSettings = new SettingUtils.Setting
            {
                DownloadPath = "D:\\Apps",
                AutoUpdate = 0,
                PackageDel = 2,
                ClosePathX = 1,
                Device = "SN1234567890",
                HasChangeDir = 1
            };

            // Reload throws away the in-memory values and reads the saved ones, so the checks
            // below pass only if the setter actually saved.
            Settings.Default.Reload();
            // JsonToObject returns object, which is why the result is cast.
            var saved = (SettingUtils.Setting)NetWorks.JsonToObject(Settings.Default.SetData, new SettingUtils.Setting());

            Assert.Equal("D:\\Apps", saved.DownloadPath);
            Assert.Equal(2, saved.PackageDel);
            Assert.Equal(1, saved.ClosePathX);
            Assert.Equal("SN1234567890", saved.Device);
        }

        [Fact]
        public void ClearedCacheReadsTheStoredSettingsAgain()
        {
            SettingUtils.TheSettings = new SettingUtils.Setting { DownloadPath = "D:\\Apps", Device = "SN1234567890" };

            // The cache is cleared before SetData is written directly, so the getter has to go
            // back to the store; a cached copy would still report D:\Apps.
            SettingUtils.ClearAllCache();
            Settings.Default.SetData = NetWorks.ObjectToJson(new SettingUtils.Setting { DownloadPath = "E:\\Other", Device = "SN1234567890" });

            Assert.Equal("E:\\Other", SettingUtils.TheSettings.DownloadPath);
        }

        [Fact]
        public void LoginCacheIsEncryptedKeptPerMobileAndReadBackWithoutServer()
        {
            // Both the stored string and the cached set are emptied, so only the three saves below
            // count.
            Settings.Default.LogginInfo = "";
            UserUtils.LogginInfoSet = null;
            UserUtils.SaveLogginInfoByCache(new LogginInfo { mobile = "13800000000", password = "first-pass", LoginSet = 1 });
            UserUtils.SaveLogginInfoByCache(new LogginInfo { mobile = "13900000000", password = "other-pass", LoginSet = 1 });
            // The saves leave two entries, and the repeated mobile moves to the end:
            // [13800000000], then [13800000000, 13900000000], then [13900000000, 13800000000 with
            // second-pass].
            UserUtils.SaveLogginInfoByCache(new LogginInfo { mobile = "13800000000", password = "second-pass", LoginSet = 1 });

            Settings.Default.Reload();
            // Because the saved password does not appear in the stored text, the record must be
            // encoded.
            Assert.DoesNotContain("second-pass", Settings.Default.LogginInfo);

            // LoginSet 1 means no auto-login: the cache is read back and no server call is made.
            UserUtils.LogginInfoSet = null;
            // UserInfo is cleared, so a non-null result could only come from a fresh login.
            UserUtils.UserInfo = null;
            Assert.Null(UserUtils.LoginBySave());
            LogginInfoSet set = UserUtils.GetLogginInfoSet();
            Assert.Equal("13800000000", set.info.mobile);
            Assert.Equal("second-pass", set.info.password);
            Assert.Equal(2, set.list.Count);
            Assert.Equal("13800000000", set.list[1].mobile);
        }

        [Fact]
        public void DownloadCacheIsEncodedAndReadBack()
        {
            var list = new List<FileCache>
            {
                new FileCache { Path = "C:\\Down\\setup.exe", Size = 1234, Hash = "0A-1B", Version = "2.1" }
            };
            Files.SaveTheDownloadFiles(list);

            // The file name does not appear in the saved file, so the record is encoded rather
            // than plain text.
            Assert.DoesNotContain("setup.exe", File.ReadAllText(Files.FILE_DOWNLOAD_SAVE_PATH));
            // Assert.Single fails unless exactly one record comes back, and it returns that
            // record.
            FileCache back = Assert.Single(Files.GetTheDownloadFilesFromCache());
            Assert.Equal("C:\\Down\\setup.exe", back.Path);
            Assert.Equal(1234, back.Size);
            Assert.Equal("0A-1B", back.Hash);
            Assert.Equal("2.1", back.Version);

            // A damaged record reads as an empty list.
            File.WriteAllText(Files.FILE_DOWNLOAD_SAVE_PATH, "not encoded");
            Assert.Empty(Files.GetTheDownloadFilesFromCache());
        }
    }
}
