/*
 * Gathers the installed programs from the registry's Uninstall keys and matches each one to a
 * Start menu shortcut, caching both for later lookups. RefreshTheStartMenuList must run before a
 * registry read for entries to get a StartUp path, because GetTheAppFromKey uses whatever shortcut
 * list is loaded at that moment. GetTheAppHasData sends the installed names, mapped through the
 * list from GetNameMapping, to the server and caches its answer. The download list is held in
 * memory and written, encoded, to a file under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using AppStore.NetWork;
using Microsoft.Win32;

namespace AppStore.Utils
{
    /// <summary>
    /// The programs installed on this PC (the registry's Uninstall keys and the Start menu's
    /// shortcuts), the store's view of them (my apps, apps of my other devices), the ignored
    /// updates and the download list kept between runs.
    /// </summary>
    internal class AppInsUtils
    {
        /// <summary>
        /// This key is read under each hive and view; every subkey is one installed program.
        /// </summary>
        private const string UNINSTALL_KEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

        private static readonly string FILE_DOWNLOAD_APPS_PATH = Files.FILE_DIR_PATH + "\\downapps";

        /// <summary>
        /// Guards TheDownloadApps and the file write. Monitor locks are re-entrant, so
        /// SaveTheDownloadApps can call SaveheDownloadAppsSetting while holding it.
        /// </summary>
        private static readonly object lockDownloadApps = new object();

        /// <summary>
        /// Holds the caller's list itself, not a copy. SaveheDownloadAppsSetting copies it only at
        /// write time.
        /// </summary>
        private static List<AppInfo> TheDownloadApps;

        /// <summary>
        /// Replaced on every uncached GetTheAppsFromRes call; null until the first one.
        /// </summary>
        private static List<AppInfoRes> TheAppInfoResList;

        /// <summary>
        /// Null until RefreshTheStartMenuList runs. While it is null, no program gets a shortcut
        /// and HasGetMenu is false.
        /// </summary>
        private static List<StartMenuData> TheStartMenuList;

        /// <summary>
        /// Maps a shortcut's file path to its target. The value is null when the target could not
        /// be read.
        /// </summary>
        private static Dictionary<string, string> TheStartMenuTargets = new Dictionary<string, string>();

        /// <summary>
        /// Read once, when the class is first used.
        /// </summary>
        public static List<AppInfoIgno> TheAppInfoIgonList = Files.GetTheIgnoreAppList();

        public static List<AppInfoMap> TheAppInfoMaps = new List<AppInfoMap>();

        public static AppHasData TheAppHasData = new AppHasData();

        /// <summary>True when version is the same as or newer than other (dotted numbers).</summary>
        public static bool CheckVersionNew(string version, string other)
        {
            // An empty other counts as satisfied, even when version is empty too.
            if (string.IsNullOrEmpty(other))
                return true;
            if (string.IsNullOrEmpty(version))
                return false;
            string[] parts = version.Split('.');
            string[] otherParts = other.Split('.');
            // Compares part by part up to the longer list. "1.2.10" against "1.2.9" gives 10 > 9,
            // so true. "1.2" against "1.2.0" pads the missing part with 0, all parts are equal, so
            // true.
            for (int i = 0; i < Math.Max(parts.Length, otherParts.Length); i++)
            {
                long one = GetVersionPart(parts, i);
                long two = GetVersionPart(otherParts, i);
                if (one != two)
                    return one > two;
            }
            return true;
        }

        private static long GetVersionPart(string[] parts, int index)
        {
            if (index >= parts.Length)
                return 0;
            // Only the leading digits count, after trimming: "3b" gives 3 and "v3" gives 0. More
            // than 18 digits are cut to the first 18, which always fits in a long.
            string digits = new string(parts[index].Trim().TakeWhile(char.IsDigit).ToArray());
            return digits.Length == 0 ? 0 : long.Parse(digits.Length > 18 ? digits.Substring(0, 18) : digits);
        }

        /// <summary>
        /// The installed programs from the Uninstall keys (machine and user, 64 and 32 bit); cached
        /// gives the last list read when there is one.
        /// </summary>
        public static List<AppInfoRes> GetTheAppsFromRes(bool cached = false)
        {
            // The cache is used only when asked for and a list exists. Otherwise the registry is
            // read again and the cache is replaced.
            if (cached && TheAppInfoResList != null)
                return TheAppInfoResList;
            var list = new List<AppInfoRes>();
            foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
            {
                foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
                {
                    // The user's Software key is one key in both views: it is read once.
                    if (hive == RegistryHive.CurrentUser && view == RegistryView.Registry32)
                        continue;
                    try
                    {
                        using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
                        using (var key = baseKey.OpenSubKey(UNINSTALL_KEY))
                        {
                            if (key == null)
                                continue;
                            foreach (var name in key.GetSubKeyNames())
                            {
                                using (var sub = key.OpenSubKey(name))
                                {
                                    var app = GetTheAppFromKey(sub);
                                    // Entries are keyed by trimmed DisplayName and the first one
                                    // seen wins. The machine's 64-bit view therefore takes
                                    // precedence, then its 32-bit view, then the user's entries.
                                    if (app != null && !list.Any(one => one.packageName.Equals(app.packageName)))
                                        list.Add(app);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("GetTheAppsFromRes " + ex.Message);
                    }
                }
            }
            TheAppInfoResList = list;
            return list;
        }

        private static AppInfoRes GetTheAppFromKey(RegistryKey key)
        {
            string name = key?.GetValue("DisplayName") as string;
            // Skips entries with no display name, entries that name a ParentKeyName, and entries
            // marked SystemComponent 1.
            if (string.IsNullOrWhiteSpace(name) || key.GetValue("ParentKeyName") != null
                || (key.GetValue("SystemComponent") is int system && system == 1))
                return null;
            // Keeps only the file part of DisplayIcon. "\"C:\A\a.exe\",0" splits at the comma and
            // then loses spaces and quotes, leaving C:\A\a.exe.
            string icon = (key.GetValue("DisplayIcon") as string ?? "").Split(',')[0].Trim().Trim('"');
            // HasGetMenu records whether shortcuts were loaded when this entry was built.
            var app = new AppInfoRes
            {
                packageName = name.Trim(),
                versionNo = key.GetValue("DisplayVersion") as string,
                UnstallPath = key.GetValue("UninstallString") as string,
                iconPath = GetTheIconPath(icon, name.Trim()),
                HasGetMenu = TheStartMenuList != null
            };
            // InstallLocation and the icon's file are the keys used to match a shortcut's target.
            var menu = FindStartMenu(app.packageName, key.GetValue("InstallLocation") as string, icon);
            if (menu != null)
            {
                app.StartUp = menu.path;
                app.IsArm = menu.arm;
            }
            return app;
        }

        /// <summary>An image file for the program's DisplayIcon file (an exe's icon is saved as png).</summary>
        private static string GetTheIconPath(string path, string name)
        {
            // A missing file gives null; .ico and .png files are used where they are.
            if (!File.Exists(path))
                return null;
            string ext = Path.GetExtension(path).ToLower();
            if (ext == ".ico" || ext == ".png")
                return path;
            // The png is named after the program with invalid file-name characters removed, so
            // "A/B: C" gives "AB C.png". An existing png is reused without extracting again, and
            // any extraction or save error gives null.
            string png = Path.Combine(Files.FILE_IMG_DIR_PATH, string.Concat(name.Split(Path.GetInvalidFileNameChars())) + ".png");
            try
            {
                if (!File.Exists(png))
                {
                    using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(path))
                    using (var bitmap = icon.ToBitmap())
                        bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                }
                return png;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>The Start menu shortcut of a program: same name, inside its folder, or its name's start.</summary>
        private static StartMenuData FindStartMenu(string name, string location, string exe)
        {
            var menus = TheStartMenuList;
            if (menus == null)
                return null;
            // Up to three passes, each only if the one before found nothing. First, an exact name
            // ignoring case. Second, a shortcut whose target lies in InstallLocation or equals the
            // icon's file. Third, a shortcut name that the program's name starts with, e.g.
            // program "Foo 2.1 (x64)" and shortcut "Foo".
            var menu = menus.FirstOrDefault(one => one.name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (menu == null)
            {
                menu = menus.FirstOrDefault(one => TheStartMenuTargets.TryGetValue(one.path, out string target) && target != null
                    && ((!string.IsNullOrEmpty(location) && target.StartsWith(location.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase))
                    || target.Equals(exe, StringComparison.OrdinalIgnoreCase)));
            }
            if (menu == null)
                menu = menus.FirstOrDefault(one => name.StartsWith(one.name, StringComparison.OrdinalIgnoreCase));
            return menu;
        }

        /// <summary>Reads the shortcuts of the Start menu (all users and this user) and their targets.</summary>
        public static void RefreshTheStartMenuList()
        {
            var list = new List<StartMenuData>();
            var targets = new Dictionary<string, string>();
            foreach (var folder in new[] { Environment.SpecialFolder.CommonStartMenu, Environment.SpecialFolder.StartMenu })
            {
                try
                {
                    // The all-users folder is read first, then this user's, so when names are
                    // equal FirstOrDefault finds the all-users shortcut.
                    foreach (var file in Directory.GetFiles(Environment.GetFolderPath(folder), "*.lnk", SearchOption.AllDirectories))
                    {
                        string name = Path.GetFileNameWithoutExtension(file);
                        // Skips shortcuts whose name holds the Chinese or English word for
                        // uninstall.
                        if (name.Contains("卸载") || name.IndexOf("uninstall", StringComparison.OrdinalIgnoreCase) >= 0)
                            continue;
                        string target = GetReakPathFromTarget(file);
                        targets[file] = target;
                        list.Add(new StartMenuData
                        {
                            name = name,
                            path = file,
                            arm = PubDef.ARM && target != null && Files.DetectExeArchitecture(target).Equals("ARM")
                        });
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("RefreshTheStartMenuList " + ex.Message);
                }
            }
            // New collections are built and then swapped in, so readers never see a half-filled
            // list.
            TheStartMenuTargets = targets;
            TheStartMenuList = list;
        }

        /// <summary>How to start an installed program: its Start menu shortcut, or null.</summary>
        public static string GetTheStartUpPath(string name)
        {
            // Shortcuts are loaded on first use. The cached program list may have been read before
            // them, leaving StartUp null; in that case the last line matches a shortcut by name
            // directly.
            if (TheStartMenuList == null)
                RefreshTheStartMenuList();
            // An exact name is tried first, then a program whose name starts with name.
            var app = GetTheAppsFromRes(true).FirstOrDefault(one => one.packageName.Equals(name) && one.StartUp != null)
                ?? GetTheAppsFromRes(true).FirstOrDefault(one => one.packageName.StartsWith(name) && one.StartUp != null);
            if (app != null)
                return app.StartUp;
            return TheStartMenuList.FirstOrDefault(one => one.name.Equals(name, StringComparison.OrdinalIgnoreCase))?.path;
        }

        /// <summary>The target of a shortcut (.lnk), or null.</summary>
        public static string GetReakPathFromTarget(string lnk)
        {
            try
            {
                // Late-bound COM through dynamic, with a new shell object on every call. Any
                // failure, including a missing ProgID, is logged and gives null, as does an empty
                // target.
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                dynamic link = shell.CreateShortcut(lnk);
                string target = link.TargetPath;
                return string.IsNullOrEmpty(target) ? null : target;
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetReakPathFromTarget " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The store's view of the installed programs: my apps (with updateFlg 1 where the store
        /// has a newer version) and the apps of my other devices. On a network failure the last
        /// data is kept with fromServer false.
        /// </summary>
        public static AppHasData GetTheAppHasData(bool refresh)
        {
            // Without refresh, a server answer is reused. After a failure, the next call asks the
            // server again.
            if (!refresh && TheAppHasData.fromServer)
                return TheAppHasData;
            var apps = new List<string>();
            foreach (var app in GetTheAppsFromRes(false))
            {
                // An installed name is replaced by the store's name when TheAppInfoMaps has an
                // exactly matching localName.
                string name = TheAppInfoMaps?.FirstOrDefault(map => map.localName.Equals(app.packageName))?.packageName ?? app.packageName;
                // Each entry is built by hand, with ObjectToJson quoting the strings, e.g.
                // {"appName":"Foo","versionNo":"1.0"}. A missing version is sent as "".
                apps.Add("{\"appName\":" + NetWorks.ObjectToJson(name) + ",\"versionNo\":" + NetWorks.ObjectToJson(app.versionNo ?? "") + "}");
            }
            string body = "{\"apps\":[" + string.Join(",", apps) + "]}";
            var data = UserNet.Wait(() => NetWorks.CreateTheNetTask<AppHasData>("app/mine", body, false));
            if (data == null)
            {
                // The previous data is kept and only marked as not from the server.
                TheAppHasData.fromServer = false;
                return TheAppHasData;
            }
            data.fromServer = true;
            // Counts myApps entries with updateFlg 1, or 0 when there is no list.
            data.needUpCount = data.myApps == null ? 0 : data.myApps.Count(app => app.updateFlg == 1);
            TheAppHasData = data;
            return data;
        }

        public static bool CheckHasInstalled(string name)
        {
            // A store entry with the exact appName decides first. Otherwise the registry is read
            // afresh and the trimmed name is matched exactly or as a prefix.
            if (TheAppHasData.myApps != null && TheAppHasData.myApps.Any(app => name.Equals(app.appName)))
                return true;
            return GetTheAppsFromRes(false).Any(app => app.packageName.Equals(name.Trim()) || app.packageName.StartsWith(name.Trim()));
        }

        /// <summary>Loads the map from installed programs' names to the store's names (NetWorks.MapUrl).</summary>
        public static void GetNameMapping()
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                // Waits up to ten seconds. There is no catch here, so request or parse errors
                // reach the caller.
                string json = client.GetStringAsync(NetWorks.MapUrl + "mapping.json").GetAwaiter().GetResult();
                var maps = (List<AppInfoMap>)NetWorks.JsonToObject(json, new List<AppInfoMap>());
                // A null result keeps the previous map. Entries missing either name are dropped.
                if (maps != null)
                    TheAppInfoMaps = maps.Where(map => map.localName != null && map.packageName != null).ToList();
            }
        }

        /// <summary>Saves the last download list given to SaveTheDownloadApps (encoded, like downsave).</summary>
        public static void SaveheDownloadAppsSetting()
        {
            lock (lockDownloadApps)
            {
                // Nothing is written until SaveTheDownloadApps has supplied a list.
                if (TheDownloadApps == null)
                    return;
                try
                {
                    Directory.CreateDirectory(Files.FILE_DIR_PATH);
                    // The list is copied under the lock, then serialized, encoded with
                    // Strings.Encode and written whole, replacing the file. Write errors are only
                    // logged.
                    File.WriteAllText(FILE_DOWNLOAD_APPS_PATH, Strings.Encode(NetWorks.ObjectToJson(new List<AppInfo>(TheDownloadApps))));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("SaveheDownloadAppsSetting " + ex.Message);
                }
            }
        }

        /// <summary>The download list saved by the last run; an empty list when there is none.</summary>
        public static List<AppInfo> GetTheDownloadAppsFromCache()
        {
            List<AppInfo> result = null;
            try
            {
                // A missing file, or any read or decode error, gives an empty list rather than
                // null.
                if (File.Exists(FILE_DOWNLOAD_APPS_PATH))
                    result = (List<AppInfo>)NetWorks.JsonToObject(Strings.Decode(File.ReadAllText(FILE_DOWNLOAD_APPS_PATH)), new List<AppInfo>());
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetTheDownloadAppsFromCache " + ex.Message);
            }
            return result ?? new List<AppInfo>();
        }

        public static void SaveTheDownloadApps(List<AppInfo> apps)
        {
            lock (lockDownloadApps)
            {
                // The list is saved at once. A null list is stored but not written, so the file
                // keeps the last list written.
                TheDownloadApps = apps;
                SaveheDownloadAppsSetting();
            }
        }

        /// <summary>Apps whose installed name carries more than the store's name (e.g. "Skype 版本 8.x").</summary>
        public static bool CheckForSpeAppByInstall(string name)
        {
            // A case-insensitive prefix match against a fresh registry read.
            return GetTheAppsFromRes(false).Any(app => app.packageName.StartsWith(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The uninstall command of an installed program split into {exe, args}; args is null when there are none.</summary>
        public static string[] GetTheUninstallPath(string name)
        {
            // Among programs that have an uninstall command, an exact name is tried first, then a
            // prefix; the result is null when none match.
            var apps = GetTheAppsFromRes(false);
            var app = apps.FirstOrDefault(one => one.packageName.Equals(name) && one.UnstallPath != null)
                ?? apps.FirstOrDefault(one => one.packageName.StartsWith(name) && one.UnstallPath != null);
            if (app == null)
                return null;
            string command = app.UnstallPath.Trim();
            int end;
            if (command.StartsWith("\""))
            {
                end = command.IndexOf('"', 1);
                if (end < 0)
                    return new[] { command.Trim('"'), null };
                string args = command.Substring(end + 1).Trim();
                return new[] { command.Substring(1, end - 1), args.Length == 0 ? null : args };
            }
            end = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            if (end < 0 || end + 4 == command.Length)
                return new[] { command, null };
            string rest = command.Substring(end + 4).Trim();
            return new[] { command.Substring(0, end + 4), rest.Length == 0 ? null : rest };
        }
    }
}
