/*
 * Runs the app store's download queue and the install step that follows each finished download,
 * inside a WPF card that lists the tracked apps. Clicks arrive through DealWebBtnClick or the
 * card's buttons. CheckAndSetDownloadList picks a state and a slot, GetAppInfoAndStartTask fills
 * in app details on a background thread, and CreateAndStartDownloadTask reuses or creates one
 * Utils.FileDownTask per app name. Each task reports back through DownloadProgress and
 * DownloadComplete: progress is mapped onto AppInfo.State and pushed to the registered
 * DownloadUpdate listeners, while completion frees the slot, starts the next waiting app and hands
 * the file to an install thread. At most three apps download at once and the rest wait in
 * WaitinglAppList; the UI thread and many background threads share these lists, and lockTaskList
 * guards only the queue changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using AppStore.Utils;

namespace AppStore.Control
{
    /// <summary>
    /// DownloadCard.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadCard : UserControl
    {
        /// <summary>
        /// Cache records of files already on disk, each with path, size, hash and version.
        /// CheckFileCache compares against them to skip a re-download, and AddDownFileIf keeps at
        /// most 1000 of them.
        /// </summary>
        public List<FileCache> DownloadFiles;
        /// <summary>
        /// Display copy bound to DownAppListBox by InitTheCard; UpdateAppsShow refills it from
        /// DownloadAppList through AppListInfo.ResetShowAppList rather than editing it item by
        /// item.
        /// </summary>
        private BindingList<NetWork.AppListInfo> DownloadShowAppList = new BindingList<NetWork.AppListInfo>();
        /// <summary>
        /// Every tracked app whose download has not finished, matched by appName almost everywhere.
        /// UpdateSaves writes this list out and InitTheCard reads it back on the next start;
        /// DownloadComplete removes an app before its install begins.
        /// </summary>
        private List<NetWork.AppInfo> DownloadAppList;
        /// <summary>
        /// Apps whose install is running. Removals build a new list and swap the reference instead
        /// of editing in place, so a list returned earlier by GetInstallApps can go stale.
        /// </summary>
        private List<NetWork.AppInfo> InstallingAppList = new List<NetWork.AppInfo>();
        /// <summary>
        /// Queue of apps in state 6 waiting for a free download slot; DelTheTaskAndStartNextByLock
        /// takes them in list order.
        /// </summary>
        private readonly List<NetWork.AppInfo> WaitinglAppList = new List<NetWork.AppInfo>();
        /// <summary>
        /// Apps holding one of the three download slots; CheckAndSetDownloadList, StartLastDownload
        /// and DelTheTaskAndStartNextByLock add to it only while it holds fewer than 3.
        /// </summary>
        private readonly List<NetWork.AppInfo> DownloadingAppList = new List<NetWork.AppInfo>();
        /// <summary>
        /// One download task per app name, which is the task tag; CreateAndStartDownloadTask reuses
        /// a matching task and resets its URL and path instead of creating a second one.
        /// </summary>
        private readonly List<Utils.FileDownTask> FileDownAllTaskList = new List<Utils.FileDownTask>();
        /// <summary>
        /// Listeners that UpdateCallback calls synchronously, in registration order, on whatever
        /// thread raised the update.
        /// </summary>
        public List<DownloadUpdate> DownloadUpdateCallBackList = new List<DownloadUpdate>();

        public delegate void DownloadCountUp(int count);
        /// <summary>
        /// State values sent through this delegate here: 0 failed or cancelled, 1 downloading, 2
        /// paused, 3 installer launched, 4 installed, 6 waiting; precent runs from 0 to 100.
        /// </summary>
        public delegate void DownloadUpdate(string name, int state, int precent, bool canceled);
        /// <summary>
        /// Receives DownloadAppList.Count on the UI thread after each list refresh; InitTheCard
        /// stores it.
        /// </summary>
        public DownloadCountUp DownloadCountUpCallback;
        /// <summary>
        /// Last percent delivered per app name, used by CheckNotShowTime to drop updates that do
        /// not advance; an entry goes away when a non-downloading state is reported or the download
        /// completes.
        /// </summary>
        private Dictionary<string, int> ProcessDic = new Dictionary<string, int>();
        /// <summary>
        /// Install check threads. StartCheckThread's poll loop keeps going only while its own
        /// thread is in this list, so removing it through RemoveInstallThread stops the loop.
        /// </summary>
        private List<System.Threading.Thread> CheckInsThreads = new List<System.Threading.Thread>();
        /// <summary>
        /// Install threads started by DealDownloadComplete and named after their app;
        /// InstallNormalApp's follow-up wait runs only while its own thread is still listed.
        /// </summary>
        private List<System.Threading.Thread> InstallThreadList = new List<System.Threading.Thread>();

        public DownloadCard()
        {
            this.InitializeComponent();
        }
        public void RefreshDownList()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
            }));
        }

        /// <summary>
        /// Binds the list box, then restores saved downloads on a background thread. Entries that
        /// were downloading (1 or 11) are resumed first and waiting ones (6) after, so earlier
        /// active downloads get the free slots first; Android entries (appType 3) are set to paused
        /// instead. StartLastDownload sleeps one second per app, which is why the restore runs off
        /// the calling thread.
        /// </summary>
        public void InitTheCard(DownloadCountUp cb)
        {
            DownloadShowAppList.Clear();
            // Binding happens on the calling thread before the worker starts, so the list box
            // shows the same BindingList that UpdateAppsShow refills later.
            this.DownAppListBox.ItemsSource = DownloadShowAppList;
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                // Stored before the final UpdateAppsShow below, which invokes it.
                DownloadCountUpCallback = cb;
                DownloadAppList = Utils.AppInsUtils.GetTheDownloadAppsFromCache();
                DownloadFiles = Utils.Files.GetTheDownloadFilesFromCache();
                // A PackageDel of 2 keeps old installer files; any other value lets
                // DeleteTheExeFilesByTime prune them and returns the records that remain.
                if (Utils.SettingUtils.TheSettings.PackageDel != 2)
                    DownloadFiles = Utils.Files.DeleteTheExeFilesByTime(DownloadFiles);
                // The loops walk a copy because tasks started by StartLastDownload can finish and
                // remove entries from DownloadAppList while the loops are still running.
                List<NetWork.AppInfo> downList = new List<NetWork.AppInfo>();
                foreach (NetWork.AppInfo app in DownloadAppList)
                {
                    downList.Add(app);
                }
                foreach (NetWork.AppInfo app in downList)
                {
                    // Example: saved apps A (State 1, appType 0) and B (State 11, appType 3): A
                    // goes through StartLastDownload and takes a slot as state 11, B becomes
                    // paused (2) and waits for the user.
                    if (app.State == 1 || app.State == 11)
                    {
                        if (app.appType == 3)//安卓应用
                        {
                            app.State = 2;
                        }
                        else
                        {
                            StartLastDownload(app);
                        }
                    }
                }
                foreach (NetWork.AppInfo app in downList)
                {
                    // An app the first loop has just put in the waiting list is already queued.
                    if (app.State == 6 && !WaitinglAppList.Contains(app))
                    {
                        if (app.appType == 3)
                        {
                            app.State = 2;
                        }
                        else
                        {
                            StartLastDownload(app);
                        }
                    }
                }
                // Unthrottled refresh, so the restored list and count appear even while the card
                // is hidden.
                UpdateAppsShow(false);
            }))
            { IsBackground = true }.Start();
        }
        /// <summary>
        /// Duplicates are not checked, so a listener added twice is called twice per update.
        /// </summary>
        public void AddTheCallBack(DownloadUpdate callbakc)
        {
            DownloadUpdateCallBackList.Add(callbakc);
        }
        /// <summary>
        /// With process true the refresh is throttled and skipped while the card is hidden; with
        /// false it always runs unless the application is exiting.
        /// </summary>
        private void UpdateAppsShow(bool process)
        {
            if (process)
            {
                // 15,000,000 ticks is 1.5 seconds (a tick is 100 ns), so progress-driven refreshes
                // happen at most about every 1.5 s.
                if (DateTime.Now.Ticks - LastUpDateTicks < 15000000L || this.Visibility != Visibility.Visible)
                    return;
            }
            // App.ExitFlag stops refreshes once the application is shutting down.
            if (System.Windows.Application.Current == null || ((App)System.Windows.Application.Current).ExitFlag)
                return;
            NetWork.AppListInfo.ResetShowAppList(DownloadShowAppList, DownloadAppList);
            // Every refresh sets the stamp, forced or not, so a forced refresh also delays the
            // next progress-driven one.
            LastUpDateTicks = DateTime.Now.Ticks;
            // The count is posted to the dispatcher because this method is called from download
            // and worker threads.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                DownloadCountUpCallback(DownloadAppList.Count);
            }));
        }

        /// <summary>
        /// Looks up by numeric appId, unlike most lookups here, which go by appName; returns null
        /// when the id is not tracked.
        /// </summary>
        public NetWork.AppInfo GetTheDownInfoIf(int id)
        {
            foreach (var app in DownloadAppList)
            {
                if (app.appId.Equals(id))
                    return app;
            }
            return null;
        }

        private bool hasDealProcess = false;
        private long LastUpDateTicks = 0;
        private long LastTalkDateTicks = 0;
        bool AppClosing = false;

        private int LastDealApp = 0;
        long LastDealTick = 0;
        /// <summary>
        /// Treats a second click on the same app within the same whole second as a double click.
        /// Integer division truncates: clicks 0.9 s apart give 9,000,000 / 10,000,000 = 0, so true;
        /// 1.2 s apart give 1, so false. A rejected click leaves LastDealTick alone, so the window
        /// counts from the last accepted click.
        /// </summary>
        public bool CheckDoubleClick(int appId)
        {
            Console.WriteLine("CheckAndDoTask===>");
            if (LastDealApp == appId)
            {
                long seconds = (DateTime.Now.Ticks - LastDealTick) / TimeSpan.TicksPerSecond;
                Console.WriteLine("CheckAndDoTask===>" + seconds.ToString());
                if (seconds == 0)
                {
                    return true;
                }
            }
            LastDealTick = DateTime.Now.Ticks;
            LastDealApp = appId;
            return false;
        }
        public void CheckAndDoTask(NetWork.AppInfo app)
        {
            StartDownloadTask(app);
        }

        /// <summary>
        /// Refreshes the download URLs from the server before starting; a null response or an empty
        /// URL keeps the stored value. Returns CreateAndStartDownloadTask's result, which is false
        /// when the file was already complete or no path could be built. The exposure report goes
        /// out on its own thread whatever the result.
        /// </summary>
        private bool StartDownloadTask(NetWork.AppInfo app)
        {
            Console.WriteLine("StartDownloadTask 1===>" + app.appName);
            NetWork.AppDownloadRes res = NetWork.Apps.GetTheAppDownInfo(app.appId);
            if (res != null)
            {
                if (!string.IsNullOrEmpty(res.downloadUrl))
                    app.downloadUrl = res.downloadUrl;
                if (!string.IsNullOrEmpty(res.armDownloadUrl))
                    app.armDownloadUrl = res.armDownloadUrl;
            }

            bool start = CreateAndStartDownloadTask(app, res);
            Console.WriteLine("StartDownloadTask 3===>" + app.appName);
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                NetWork.Apps.AppExposure(app.appId);
            }))
            { Name = "AppExposure=>" + app.appId.ToString(), IsBackground = true }.Start();
            return start;
        }
        private string CreateFilePath(NetWork.AppInfo app)
        {
            string ext = "exe";
            string[] parts = app.downloadUrl.Split('.');
            if (parts.Length > 1 && parts[parts.Length - 1].Length < 4)
            {
                ext = parts[parts.Length - 1];
            }
            else
            {
                ext = Utils.FileDownTask.GetTheTargetRealType(app.downloadUrl);
            }
            // Colons are dropped because Windows file names cannot hold ':'; the result looks like
            // DownloadPath + "/Foo1.2.exe" for app "Foo", version "1.2".
            string version = app.versionNo.Replace(":", "");
            return Utils.SettingUtils.TheSettings.DownloadPath + "/" + app.appName + version + "." + ext;
        }
        /// <summary>
        /// Derives a file name from the URL's last path segment and falls back to the real name
        /// reported by Utils.FileDownTask.GetTheTargetRealName, retrying with that URL. Returns
        /// null for a null or empty URL and when no usable name turns up.
        /// </summary>
        public static string GetFileNameFromUrl(string url, int count, bool apkIs = false)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            string fileName = "";
            string[] parts = url.Split('/');
            // The last segment must be longer than 5 characters: ".../a.exe" (5) is rejected,
            // ".../ab.exe?v=2" gives "ab.exe" once the query after '?' is cut.
            if (parts.Length > 1 && parts[parts.Length - 1].Length > 5)
            {
                fileName = parts[parts.Length - 1].Split('?')[0];
            }
            string[] nameParts = fileName.Split('.');
            // Names with no dot or with an extension of 4 or more characters are rejected. For APK
            // downloads the text after the last dot is returned at once with ".apk" added, so
            // "pkg.download" gives "download.apk" and an empty name gives just ".apk".
            if (nameParts.Length <= 1 || nameParts[nameParts.Length - 1].Length >= 4)
            {
                if (apkIs)
                    return nameParts[nameParts.Length - 1] + ".apk";
                fileName = "";
            }

            // Names of 5 characters or fewer trigger a retry with the real name's URL; retries use
            // the default apkIs of false. The first call has count 0, so a sixth failed attempt,
            // at count 5, returns null.
            if (fileName.Length <= 5)
            {
                string realUrl = Utils.FileDownTask.GetTheTargetRealName(url);
                if (count >= 5)
                    return null;
                count++;
                return GetFileNameFromUrl(realUrl, count);
            }
            return fileName;
        }
        /// <summary>
        /// Keeps only what follows the last '/' or '\\', so "dir/sub\\setup.exe" becomes
        /// "setup.exe" and the name joined under DownloadPath is a single file name; null stays
        /// null.
        /// </summary>
        private static string GetLeafName(string name)
        {
            if (name == null)
                return null;
            int index = name.LastIndexOfAny(new[] { '/', '\\' });
            return index < 0 ? name : name.Substring(index + 1);
        }
        /// <summary>
        /// APK files go into an "apks" subfolder of DownloadPath, created on demand; all other
        /// files go directly into DownloadPath. Returns null when no name could be derived.
        /// </summary>
        public static string GetFilePathFromUrl(string url, int count, bool apkIs = false)
        {
            string fileName = GetLeafName(GetFileNameFromUrl(url, count, apkIs));
            if (fileName == null)
                return null;
            if (apkIs)
            {
                if (!System.IO.Directory.Exists(Utils.SettingUtils.TheSettings.DownloadPath + "/apks"))
                    System.IO.Directory.CreateDirectory(Utils.SettingUtils.TheSettings.DownloadPath + "/apks");
                return Utils.SettingUtils.TheSettings.DownloadPath + "/apks/" + fileName;
            }

            return Utils.SettingUtils.TheSettings.DownloadPath + "/" + fileName;
        }
        /// <summary>
        /// Starts from the URL-derived path, then lets a non-empty res.fileName or res.armFileName
        /// replace it, placed directly in DownloadPath even for APKs. A server name also supplies a
        /// path when the URL gave null; with res null the URL result, possibly null, is returned.
        /// </summary>
        private string GetDownloadFilePath(NetWork.AppInfo app, NetWork.AppDownloadRes res, bool useArm)
        {
            string filePath;
            if (useArm)
                filePath = GetFilePathFromUrl(app.armDownloadUrl, 0, app.appType == 3);
            else
                filePath = GetFilePathFromUrl(app.downloadUrl, 0, app.appType == 3);
            if (res == null)
            {
                return filePath;
            }
            if (res != null)
            {
                if (useArm)
                {
                    if (!string.IsNullOrEmpty(res.armFileName))
                    {
                        filePath = Utils.SettingUtils.TheSettings.DownloadPath + "/" + GetLeafName(res.armFileName);
                    }
                }
                else if (!string.IsNullOrEmpty(res.fileName))
                {
                    filePath = Utils.SettingUtils.TheSettings.DownloadPath + "/" + GetLeafName(res.fileName);
                }
            }
            return filePath;
        }

        /// <summary>
        /// Returns 0 when a recorded entry for the path has the same size, hash and version, and 1
        /// when the path is not recorded or differs. It returns 2 when GetTheFileCache yields null
        /// for the file, which CreateAndStartDownloadTask treats as the file being in use. Only the
        /// first record for the path is compared.
        /// </summary>
        private int CheckFileCache(string path, string version)
        {
            FileCache fileCache = Utils.Files.GetTheFileCache(path, version);
            if (fileCache == null)
                return 2;
            foreach (var fileOld in DownloadFiles)
            {
                if (string.IsNullOrEmpty(fileOld.Path) == false
                    && fileOld.Path.Equals(fileCache.Path))
                {
                    if (fileOld.Size == fileCache.Size
                        && fileOld.Hash == fileCache.Hash
                        && fileOld.Version != null
                        && fileOld.Version.Equals(version))
                        return 0;
                    return 1;
                }
            }
            return 1;
        }
        /// <summary>
        /// Linear search by tag; the returned task may belong to an earlier attempt for the same
        /// app name.
        /// </summary>
        private Utils.FileDownTask GetTaskFromList(string appName)
        {
            foreach (var client in FileDownAllTaskList)
            {
                if (client.GetTheTaskTag().Equals(appName))
                {
                    return client;
                }
            }
            return null;
        }
        private bool CheckNeedCreateTask(string appName)
        {
            foreach (var client in FileDownAllTaskList)
            {
                if (client.GetTheTaskTag().Equals(appName))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Guards the queue lists and FileDownAllTaskList during task creation, queue changes and
        /// lookups; Monitor locks are reentrant, so a thread already holding it can take it again.
        /// </summary>
        private object lockTaskList = new object();
        /// <summary>
        /// Under lockTaskList it picks the package and path, checks for a complete file and finds
        /// or creates the task, then starts the transfer after the lock is released. Returns false
        /// when no path can be built, the file is in use, or the file is already complete; in that
        /// last case DownloadComplete runs on this thread while it still holds the lock, which the
        /// reentrant lock allows.
        /// </summary>
        private bool CreateAndStartDownloadTask(NetWork.AppInfo app, NetWork.AppDownloadRes res)
        {
            bool needDownload = true;
            bool needCreateTask = false;
            Utils.FileDownTask client = null;
            lock (lockTaskList)
            {
                bool useArm = false;
                if (PubDef.ARM)
                {
                    // The ARM package is used only on ARM builds, when x64 is not preferred and
                    // both ARM URL and ARM version exist.
                    useArm = !app.X64First && !string.IsNullOrEmpty(app.armDownloadUrl)
                        && !string.IsNullOrEmpty(app.armVersionNo);
                }
                // Recorded on the app so ReportDownload and ReportInstalled can tell which package
                // was fetched.
                app.UseArm = useArm;
                // A path kept from an earlier attempt is reused, so a resumed download writes to
                // the same file.
                string realPath = app.DownLoadPath;
                if (string.IsNullOrEmpty(realPath) == true)
                {
                    realPath = GetDownloadFilePath(app, res, useArm);
                    if (realPath == null)
                    {
                        if (System.Windows.Application.Current != null)
                        {
                            // Size and percent of -100 go through DownloadProgress as an error:
                            // the slot is freed, State becomes 2 and ErrCode 3.
                            DownloadProgress(app.appName, -100, -100, -100);
                        }
                        return false;
                    }
                    Console.WriteLine("CreateAndStartDownloadTask 2==>" + app.appName);
                    // "%20" in a URL-derived name becomes a space in the file name.
                    realPath = realPath.Replace("%20", " ");
                }
                if (System.IO.File.Exists(realPath))
                {
                    // The cache is compared with app.versionNo even when the ARM package was
                    // chosen.
                    int cacheResult = CheckFileCache(realPath, app.versionNo);
                    if (cacheResult == 0)//已下载
                    {
                        needDownload = false;
                    }
                    else if (cacheResult == 2)//占用中
                    {
                        Utils.MessageUtils.ShowToast("该应用安装程序正被占用或被其他程序阻止，无法启动安装", false);
                        return false;
                    }
                }
                Console.WriteLine("CreateAndStartDownloadTask 3==>" + app.appName);
                // State 1 is set before the complete-file branch, so a cached file also passes
                // through the downloading state.
                app.State = 1;
                app.DownLoadPath = realPath;
                if (needDownload == false)
                {
                    // The file is already complete, so the completion path starts the install
                    // without a transfer; false tells ResumeTheDownload that nothing needs saving.
                    DownloadComplete(app.appName, realPath);
                    return false;
                }
                Console.WriteLine("CreateAndStartDownloadTask 4==>" + app.appName);
                client = GetTaskFromList(app.appName);
                Console.WriteLine("CreateAndStartDownloadTask 5==>" + app.appName);
                if (client == null)
                {
                    needCreateTask = true;

                    if (useArm)
                    {
                        client = new Utils.FileDownTask(app.appName,
                                   app.armDownloadUrl,
                                    realPath,
                                   new Utils.FileDownTask.DownloadComplete(DownloadComplete),
                                   new Utils.FileDownTask.DownloadProgress(DownloadProgress));
                    }
                    else
                    {
                        client = new Utils.FileDownTask(app.appName,
                                   app.downloadUrl,
                                    realPath,
                                   new Utils.FileDownTask.DownloadComplete(DownloadComplete),
                                   new Utils.FileDownTask.DownloadProgress(DownloadProgress));
                    }
                    FileDownAllTaskList.Add(client);
                }
                else
                {
                    // An existing task is pointed at the current URL and path, which can differ
                    // from when it was created, for example after a switch between the ARM and x64
                    // packages.
                    if (useArm)
                        client.ResetTheDownInfo(app.armDownloadUrl, realPath);
                    else
                        client.ResetTheDownInfo(app.downloadUrl, realPath);
                }
                Console.WriteLine("CreateAndStartDownloadTask 7==>" + app.appName);
                CheckNeedCreateTask(app.appName);
                Console.WriteLine("CreateAndStartDownloadTask 8==>" + app.appName);
            }
            // Only a newly created task gets the size; its return value replaces app.RealSize.
            if (needCreateTask)
            {
                app.RealSize = client.SetFileSizeIf(app.RealSize);
                Console.WriteLine("SetFileSizeIf ==>" + app.appName + DateTime.Now.ToString("HH:mm:ss ffff"));
            }

            // The transfer starts after the lock is released, so other threads can change the
            // queue while it begins.
            client.DownloadFile(true, true);
            app.State = 1;
            Console.WriteLine("CreateAndStartDownloadTask 4==>" + app.appName + DateTime.Now.ToString("HH:mm:ss ffff"));
            return true;
        }

        /// <summary>
        /// Despite its name, matches id against appName and returns the first match or null.
        /// </summary>
        public NetWork.AppListInfo FindAppById(string id, BindingList<NetWork.AppListInfo> apps)
        {
            foreach (var app in apps)
            {
                if (app.appName.Equals(id))
                    return app;
            }
            return null;
        }
        /// <summary>
        /// Same appName match as the overload above, for plain lists.
        /// </summary>
        public NetWork.AppInfo FindAppById(string id, List<NetWork.AppInfo> apps)
        {
            foreach (var app in apps)
            {
                if (app.appName.Equals(id))
                    return app;
            }
            return null;
        }
        /// <summary>
        /// Removes the first thread with this name from each thread list by building a copy and
        /// swapping the reference, so loops checking Contains on the old list are never disturbed
        /// mid-enumeration. Then clears the app's installing entry.
        /// </summary>
        private void RemoveInstallThread(string name, int from)
        {
            var list = new List<System.Threading.Thread>(InstallThreadList);
            foreach (var thread in list)
            {
                if (thread.Name.Equals(name))
                {
                    // Taken off its list, the install wait or check loop ends by itself.
                    list.Remove(thread);
                    break;
                }
            }
            InstallThreadList = list;
            list = new List<System.Threading.Thread>(CheckInsThreads);
            foreach (var thread in list)
            {
                if (thread.Name.Equals(name))
                {
                    // Taken off its list, the install wait or check loop ends by itself.
                    list.Remove(thread);
                    break;
                }
            }
            CheckInsThreads = list;
            RemoveInstallList(name);
        }
        /// <summary>
        /// Same copy-and-swap removal for the installing entry; only the first entry with the name
        /// goes.
        /// </summary>
        private void RemoveInstallList(string name)
        {
            var list = new List<NetWork.AppInfo>(InstallingAppList);
            foreach (var app in list)
            {
                if (app.appName.Equals(name))
                {
                    list.Remove(app);
                    break;
                }
            }
            InstallingAppList = list;
        }
        /// <summary>
        /// AppClosing silences DownloadProgress and UpdateCallback and stops the queue from
        /// advancing; clearing InstallThreadList ends InstallNormalApp's follow-up loops at their
        /// next check. Installers already running and waits already blocked are left as they are.
        /// </summary>
        public void AbortAllInstallThread()
        {
            AppClosing = true;
            InstallThreadList.Clear();
        }
        private void DealDownloadComplete(NetWork.AppInfo app, string filePath)
        {
            // Install work runs on its own background thread so the download callback that called
            // DownloadComplete returns at once.
            var thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                DealDownloadCompleteThread(app, filePath);
            }));
            thread.IsBackground = true;
            // The thread name is the key RemoveInstallThread uses to find it later.
            thread.Name = app.appName;
            // Both lists are updated before Start, so the thread already finds itself in
            // InstallThreadList when its wait loop first checks.
            InstallThreadList.Add(thread);
            InstallingAppList.Add(app);
            thread.Start();
        }
        //处理普通应用安装
        private void InstallNormalApp(NetWork.AppInfo app, string filePath)
        {
            // Launches a Windows installer, waits for it, then checks whether the app now shows as
            // installed. When it does not, it keeps waiting on processes that appeared since the
            // launch for up to 15 minutes. Failure is reported as state 0, success as state 4
            // through CheckAppReal, and the install thread entry is removed at the end.
            try
            {
                // Snapshot taken before launch so Utils.ProcessUrl.CheckProcessRe can later
                // compare against processes that existed beforehand.
                var processPre = Process.GetProcesses().ToList();
                string ext = System.IO.Path.GetExtension(filePath);
                Process p = null;
                // A file with no extension is reported as failed and cleaned up without launching
                // anything.
                if (string.IsNullOrEmpty(ext))
                {
                    UpdateCallback(app.appName, 0, 0, true);
                    RemoveInstallThread(app.appName, 0);
                    return;
                }
                // An .msi file is opened through the shell as is; any other type uses the "runas"
                // verb, which makes the shell ask for elevation.
                if (ext.ToLower().Equals(".msi"))
                {
                    UpdateCallback(app.appName, 100, 3, true);
                    p = Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
                }
                else
                {
                    UpdateCallback(app.appName, 100, 3, true);
                    p = Process.Start(new ProcessStartInfo(filePath) { Verb = "runas", UseShellExecute = true });
                }

                // Topmost is cleared on the UI thread so the installer's windows can come in front
                // of the main window.
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                    {
                        if (System.Windows.Application.Current.MainWindow != null)
                            ((MainWindow)System.Windows.Application.Current.MainWindow).Topmost = false;
                    }));
                }
                UpdateCallback(app.appName, 100, 3, true);
                // Blocks this install thread until the launched process exits.
                p.WaitForExit();

                if (CheckAppReal(app, filePath) == false)
                {
                    var sTime = DateTime.Now.Ticks;
                    // When the first process has exited but the app is not found yet,
                    // CheckProcessRe is given the pre-launch snapshot and may return another
                    // process to wait on; null means there is nothing left to wait for and the
                    // install counts as failed.
                    var newProcess = Utils.ProcessUrl.CheckProcessRe(processPre);
                    if (newProcess == null)
                    {
                        UpdateCallback(app.appName, 100, 0, true);
                    }
                    else
                    {
                        bool suc = false;
                        while (newProcess != null)
                        {
                            // 15 * 60 * 1000 ms is 15 minutes from the first follow-up check. The
                            // limit and the InstallThreadList check are only tested between
                            // rounds, since each WaitForExit blocks until that process ends.
                            if ((DateTime.Now.Ticks - sTime) / TimeSpan.TicksPerMillisecond > 15 * 60 * 1000 || !InstallThreadList.Contains(System.Threading.Thread.CurrentThread))
                            { break; }
                            // A fresh snapshot is taken before each wait so the next
                            // CheckProcessRe looks only for processes that appeared during this
                            // round.
                            var processesBeforeWait = Process.GetProcesses().ToList();
                            Console.WriteLine("CheckAppNotUnistall processesBeforeWait 1Count==>" + processesBeforeWait.Count.ToString());
                            try
                            {
                                // An exception from waiting is ignored, and the install check
                                // below still runs.
                                newProcess.WaitForExit();
                            }
                            catch { }
                            Console.WriteLine("CheckAppNotUnistall processesBeforeWait 2Count==>" + processesBeforeWait.Count.ToString());
                            if (CheckAppReal(app, filePath))
                            {
                                suc = true;
                                break;
                            }

                            newProcess = Utils.ProcessUrl.CheckProcessRe(processesBeforeWait);
                            Console.WriteLine("CheckAppNotUnistall processesBeforeWait 3Count==>" + processesBeforeWait.Count.ToString());
                        }
                        if (suc == false)
                        {
                            UpdateCallback(app.appName, 100, 0, true);
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException te)
            {
                Console.WriteLine(te.ToString());
            }
            catch
            {
                // Any other failure, such as the exception Process.Start throws when the elevation
                // prompt is cancelled, is reported as state 0.
                UpdateCallback(app.appName, 0, 0, true);
            }
            RemoveInstallThread(app.appName, 0);
        }
        /// <summary>
        /// Handed to MainWindow.CheckAndInstallAndroid; installs through Nemu.NemuPlug, and the
        /// result comes back through AppInstallCallback.
        /// </summary>
        public void MumuStartRealCallback(NetWork.AppInfo app, string filePath)
        {
            Nemu.NemuPlug.StartInstallApp(app, filePath, AppInstallCallback);
        }
        //统一处理安装
        private void DealDownloadCompleteThread(NetWork.AppInfo app, string filePath)
        {
            // Runs on the install thread from DealDownloadComplete. It reports the download,
            // checks free disk space, then sends Android packages to the UI thread for the Nemu
            // install and other files to InstallNormalApp on this thread.
            UpdateAppsShow(false);
            bool has = Utils.AppInsUtils.CheckHasInstalled(app.appName);
            // An app that was already installed gets updateFlg 1, so the download and install
            // reports count it as an update.
            if (has)
                app.updateFlg = 1;
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                // Clearing the stored percent lets a later download of the same app report
                // progress from scratch.
                ProcessDic.Remove(app.appName);
                NetWork.Apps.ReportDownload(app.appId, has, app.UseArm);
            }))
            { IsBackground = true }.Start();
            // Saving now persists the removal done in DownloadComplete, so a restart does not
            // resume this app.
            UpdateSaves(true);
            // When CheckDiskEmp(100) reports true, a toast is shown, the app is reported as failed
            // and its install entries are removed.
            if (Utils.Files.CheckDiskEmp(100))
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    var toast = new WinPage.ToastWindow();
                    toast.Show();
                    toast.ShowToastTop("系统盘空间不足，无法正常下载应用");
                }));
                UpdateCallback(app.appName, 0, 0, true);
                RemoveInstallThread(app.appName, 0);
                return;
            }
            if (app.appType == 3)//安卓应用
            {
                UpdateCallback(app.appName, 100, 3, true);
                string icon = app.appName;
                string iconPath = Utils.Files.FILE_NEMU_DATA_DIR_PATH + "\\" + icon + ".png";
                // The icon goes into FILE_NEMU_DATA_DIR_PATH, named after the app, before the
                // install is requested.
                DownloadTabIcon(icon, app.iconImg, iconPath);
                // The Android install is started through MainWindow on the UI thread; the
                // installing entry is cleared later by AppInstallCallback.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    ((MainWindow)System.Windows.Application.Current.MainWindow).CheckAndInstallAndroid(app, filePath, MumuStartRealCallback);
                }));
                return;
            }
            InstallNormalApp(app, filePath);
        }
        /// <summary>
        /// Downloads an icon with a task that has no callbacks, so it never passes through
        /// DownloadProgress or the queue.
        /// </summary>
        private void DownloadTabIcon(string icon, string url, string path)
        {
            Utils.FileDownTask client = new Utils.FileDownTask(icon,
                  url,
                   path,
                  null,
                  null);
            // If the old icon cannot be deleted, it is kept and no download is made.
            if (System.IO.File.Exists(path))
            {
                try
                {
                    System.IO.File.Delete(path);
                }
                catch
                {
                    return;
                }
            }
            // A leftover ".tmp" partial file is removed first, the same suffix RemoveTaskApp
            // deletes for cancelled downloads.
            if (System.IO.File.Exists(path + ".tmp"))
            {
                try
                {
                    System.IO.File.Delete(path + ".tmp");
                }
                catch { }
            }
            client.DownloadFile(true, false);
        }
        private void DealWhenInstallDone()
        {

        }
        /// <summary>
        /// Replaces any record for the path with a fresh one from GetTheFileCache; a file missing
        /// from disk or a null cache result leaves no record.
        /// </summary>
        private void AddDownFileIf(string filePath, string version)
        {
            if (System.IO.File.Exists(filePath) == false)
                return;
            foreach (var file in DownloadFiles)
            {
                if (string.IsNullOrEmpty(file.Path) == false && file.Path.Equals(filePath))
                {
                    DownloadFiles.Remove(file);
                    break;
                }
            }
            FileCache cache = Utils.Files.GetTheFileCache(filePath, version);
            if (cache != null)
            {
                // Once the list holds 1000 records, the oldest at index 0 is dropped before the
                // new one is added, so this method never grows it past 1000.
                if (DownloadFiles.Count == 1000)
                    DownloadFiles.RemoveAt(0);
                DownloadFiles.Add(cache);
            }
        }
        /// <summary>
        /// Drops the record for a path that is still on disk; null, empty or absent paths leave the
        /// list as it is.
        /// </summary>
        private void RemoveDownFileIf(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || System.IO.File.Exists(filePath) == false)
                return;
            foreach (var file in DownloadFiles)
            {
                if (string.IsNullOrEmpty(file.Path) == false && file.Path.Equals(filePath))
                {
                    DownloadFiles.Remove(file);
                    return;
                }
            }
        }
        /// <summary>
        /// Public entry that takes lockTaskList; completion, error, pause and cancel all route
        /// through it to free a slot.
        /// </summary>
        public void DelTheTaskAndStartNext(string tag, int reason)
        {
            lock (lockTaskList)
            {
                DelTheTaskAndStartNextByLock(tag, reason);
            }
        }
        /// <summary>
        /// Works on a copy because entries are removed while iterating. Every state 6 entry in the
        /// queue is paused with a forced state 2 update, whatever its appType.
        /// </summary>
        public void PauseAndroidWaiting()
        {
            lock (lockTaskList)
            {
                var waitingList = new List<NetWork.AppInfo>(WaitinglAppList);
                foreach (var app in waitingList)
                {
                    if (app.State == 6)
                    {
                        app.State = 2;
                        WaitinglAppList.Remove(app);
                        UpdateCallback(app.appName, 0, 2, true);
                    }
                }
            }
        }
        /// <summary>
        /// Frees the slot held by tag and applies reason to its task: 0 pauses it, 1 deletes its
        /// download, while 2 (error) and 3 (completion) leave the task alone. Then it fills free
        /// slots from the waiting queue. Callers hold lockTaskList.
        /// </summary>
        private void DelTheTaskAndStartNextByLock(string tag, int reason)
        {
            Console.WriteLine("DelTheTaskAndStartNextByLock ==>" + tag + " === reason " + reason.ToString());
            Console.WriteLine("DelTheTaskAndStartNextByLock FileWaitingList==>" + WaitinglAppList.Count.ToString());
            if (AppClosing)
                return;
            // With all three slots busy and no tag, there is nothing to free or start.
            if (DownloadingAppList.Count >= 3 && string.IsNullOrEmpty(tag))
                return;
            // Each removal is followed by break because changing a List during foreach throws on
            // the next step.
            foreach (var app in DownloadingAppList)
            {
                if (app.appName.Equals(tag))
                {
                    DownloadingAppList.Remove(app);
                    break;
                }
            }
            foreach (var app in WaitinglAppList)
            {
                if (app.appName.Equals(tag))
                {
                    WaitinglAppList.Remove(app);
                    break;
                }
            }
            foreach (var task in FileDownAllTaskList)
            {
                if (task.tag.Equals(tag))
                {
                    if (reason == 0)
                    {
                        task.PauseDownload();
                    }
                    else if (reason == 1)
                    {
                        task.DeleteDownload();
                    }
                    break;
                }
            }
            //启动后面的任务
            while (DownloadingAppList.Count < 3 && WaitinglAppList.Count > 0)
            {
                // Fills slots in queue order, skipping Android entries unless the Nemu state is
                // STARTSUC. Example: 2 downloading, queue [Android A, B], Nemu not started: A is
                // skipped, B takes the third slot and the loop ends.
                NetWork.AppInfo appNext = null;
                foreach (var app in WaitinglAppList)
                {
                    if (app.appType != 3 || Nemu.NemuPlug.GetMumuState() == Nemu.MumuSate.STARTSUC)
                    {
                        appNext = app;
                        break;
                    }
                }
                // No eligible entry is left, so the loop stops instead of spinning.
                if (appNext == null)
                    break;
                WaitinglAppList.Remove(appNext);
                DownloadingAppList.Add(appNext);
                // The -99 report sets State 11 and shows the entry as starting; it is sent after
                // the app joins DownloadingAppList so CheckTaskHasClosed lets it through.
                DownloadProgress(appNext.appName, -99, 0, -100);
                // Non-ARM builds always prefer the x64 package.
                if (PubDef.ARM)
                    GetAppInfoAndStartTask(appNext.appId, appNext.appName, true, appNext.X64First);
                else
                    GetAppInfoAndStartTask(appNext.appId, appNext.appName, true, true);
            }
        }
        /// <summary>
        /// Called by Nemu.NemuPlug when an Android install finishes. On success the package may be
        /// deleted and the install is reported in the background; the listeners get a forced state
        /// 4, or 0 on failure.
        /// </summary>
        public void AppInstallCallback(string name, string path, long appId, bool suc)
        {
            RemoveInstallList(name);
            if (suc)
            {
                if (Utils.SettingUtils.TheSettings.PackageDel == 0)
                {
                    try
                    {
                        // The app is closed through NemuPlug.CloseApp before the package file is
                        // deleted; any failure is ignored.
                        Nemu.NemuPlug.CloseApp("com.mumu.store");
                    }
                    catch { }
                    // With wait true, each delete attempt comes after a 5-second pause.
                    StartDelFileThread(path, true);
                }
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    NetWork.Apps.ReportInstalled((int)appId, false, false);
                }))
                { IsBackground = true }.Start();
            }
            UpdateCallback(name, 100, suc ? 4 : 0, true);
        }
        /// <summary>
        /// Called by a FileDownTask on completion and directly by CreateAndStartDownloadTask for an
        /// already complete file.
        /// </summary>
        public void DownloadComplete(string tag, string filePath)
        {
            // The slot is freed with reason 3, leaving the task alone, so the next waiting app
            // starts before this one installs.
            DelTheTaskAndStartNext(tag, 3);

            // The app leaves DownloadAppList before the install thread starts, so progress still
            // arriving for this tag finds no tracked app.
            for (int i = 0; i < DownloadAppList.Count; i++)
            {
                var app = DownloadAppList[i];
                if (app.appName.Equals(tag))
                {
                    AddDownFileIf(filePath, app.versionNo);
                    DownloadAppList.Remove(app);
                    DealDownloadComplete(app, filePath);
                    return;
                }
            }
            // No tracked app has this tag, so the file is recorded with version "0", which only
            // matches a later check for that exact version.
            AddDownFileIf(filePath, "0");
        }

        /// <summary>
        /// Returns true when an installed entry's packageName equals or starts with the trimmed app
        /// name and CheckVersionNew accepts its version; a null or empty installed list gives
        /// false.
        /// </summary>
        private bool CheckAppInstalled(NetWork.AppInfo app)
        {
            // One app name is checked by a separate routine instead of the installed-apps list.
            if (app.appName.Equals("Skype"))
                return Utils.AppInsUtils.CheckForSpeAppByInstall(app.appName);
            List<NetWork.AppInfoRes> ress = Utils.AppInsUtils.GetTheAppsFromRes();
            if (ress == null || ress.Count == 0)
                return false;
            foreach (var appIns in ress)
            {
                // A prefix match counts: app "Foo" matches packages "Foo" and "Foo Helper".
                if (appIns.packageName.Equals(app.appName.Trim())
                    || appIns.packageName.StartsWith(app.appName.Trim()))
                {
                    if (Utils.AppInsUtils.CheckVersionNew(appIns.versionNo, app.versionNo) == true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Each true result refreshes the start menu list, sends a forced state 4, reports the
        /// install and, with PackageDel 0, starts deleting the installer, so callers stop checking
        /// after the first true.
        /// </summary>
        private bool CheckAppReal(NetWork.AppInfo app, string filePath)
        {
            bool has = CheckAppInstalled(app);
            if (has)
            {
                Utils.AppInsUtils.RefreshTheStartMenuList();
                UpdateCallback(app.appName, 100, 4, true);
                NetWork.Apps.ReportInstalled(app.appId, app.updateFlg == 1, app.UseArm);
                if (Utils.SettingUtils.TheSettings.PackageDel == 0)
                {
                    StartDelFileThread(filePath);
                }
            }
            return has;
        }

        /// <summary>
        /// Deletes the file on a background thread, retrying until File.Delete stops throwing or
        /// the application shuts down. File.Delete does not throw for a missing file, so an already
        /// removed file ends the loop at once.
        /// </summary>
        private void StartDelFileThread(string filePath, bool wait = false)
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                bool isExit = true;
                while (isExit && Application.Current != null)
                {
                    try
                    {
                        // With wait true the 5-second pause precedes every attempt, so each failed
                        // round takes about 15 seconds with the retry pause below.
                        if (wait)
                            System.Threading.Thread.Sleep(5000);
                        isExit = System.IO.File.Exists(filePath);
                        System.IO.File.Delete(filePath);
                        isExit = false;
                        RemoveDownFileIf(filePath);
                    }
                    catch
                    {
                        // After a failure it pauses 10 × 1 second, checking each second whether
                        // the application is gone.
                        for (int i = 0; i < 10; i++)
                        {
                            try
                            {
                                System.Threading.Thread.Sleep(1000);
                            }
                            catch { }
                            if (Application.Current == null)
                                break;
                        }
                    }
                }
            }))
            { IsBackground = true, Name = "删除安装文件" }.Start();
        }
        /// <summary>
        /// Polls CheckAppReal about once a second for 5 seconds and reports state 0 if the app
        /// never shows as installed.
        /// </summary>
        private void StartCheckThread(NetWork.AppInfo app, string filePath)
        {
            var thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                var sTime = DateTime.Now.Ticks;
                while ((DateTime.Now.Ticks - sTime) / TimeSpan.TicksPerMillisecond < 5000 && Application.Current != null)
                {
                    // A thread taken off CheckInsThreads returns without sending the failure
                    // update.
                    if (Application.Current == null || !CheckInsThreads.Contains(System.Threading.Thread.CurrentThread))
                        return;
                    if (CheckAppReal(app, filePath))
                        return;
                    try
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    catch { }
                }
                UpdateCallback(app.appName, 100, 0, true);
            }));
            thread.Name = app.appName;
            thread.IsBackground = true;
            CheckInsThreads.Add(thread);
            thread.Start();
        }


        //回调错误
        private void DealDownloadError(string tag)
        {
            // The slot is freed with reason 2, which leaves the task's partial file for a later
            // resume, and the waiting queue advances.
            DelTheTaskAndStartNext(tag, 2);
            for (int i = 0; i < DownloadAppList.Count; i++)
            {
                var app = DownloadAppList[i];
                if (app.appName.Equals(tag))
                {
                    // State 2 shows the errored app as paused so the user can restart it.
                    app.State = 2;
                    break;
                }
            }
        }
        //下载的回调
        private bool CheckTaskHasClosed(string tag, long size)
        {
            // Returns true when a progress report belongs to a download that should no longer run;
            // only size -99 and positive sizes are checked, and status sentinels always pass.
            if (size == -99 || size > 0)
            {
                //排除已关闭文件的进度
                foreach (var app in new List<NetWork.AppInfo>(DownloadingAppList))
                {
                    // An app holding a slot is live; a null entry also ends the search with false.
                    if (app == null || app.appName.Equals(tag))
                    {
                        return false;
                    }
                }
                foreach (var app in DownloadAppList)
                {
                    if (app.appName.Equals(tag))
                    {
                        Console.WriteLine("DownloadAppList app ====="+app.appName+"===== STATE "+app.State.ToString());
                        // For a paused app, late progress pauses its task again and sends a paused
                        // update at the stored percent.
                        if (app.State == 2)
                        {
                            UpdateCallback(tag, app.upPercent, 2, true, true);
                            foreach (var client in new List<Utils.FileDownTask>(FileDownAllTaskList))
                            {
                                Console.WriteLine("FileDownAllTaskList task ====="+client.tag);
                                if (client.tag.Equals(tag))
                                {
                                    client.PauseDownload();
                                    break;
                                }
                            }
                            return true;
                        }
                        return false;
                    }
                }
                // An app tracked nowhere has been removed, so its task's download is deleted and a
                // cancelled update at 0 is sent.
                foreach (var client in new List<Utils.FileDownTask>(FileDownAllTaskList))
                {
                    Console.WriteLine("FileDownAllTaskList task =====" + client.tag);
                    if (client.tag.Equals(tag))
                    {
                        client.DeleteDownload();
                        UpdateCallback(tag, 0, 0, true, true);
                        break;
                    }
                }
                return true;
            }
            return false;
        }
        //下载进度回调
        public void DownloadProgress(string tag, long size, int precent, long peace)
        {
            // Entry for task progress and for status reports sent inside this class. Size above 0
            // is normal progress; -55 waiting, -99 starting, -98 downloading with ErrCode 1, -77
            // paused, and -100 error. peace is the speed, with -100 marking a status report.
            if (size < 0)
            {
                Console.WriteLine("DownloadProgress 1 =====" + tag + "=====" + " size " + size.ToString());
            }
            if (AppClosing)
                return;
            if (CheckTaskHasClosed(tag, size))
                return;
            // A positive-size report that arrives while an earlier one is still being handled is
            // dropped; status reports (size 0 or less) always pass.
            if (hasDealProcess && size > 0)
                return;
            hasDealProcess = true;
            // A -100 size with a negative percent frees the slot through DealDownloadError before
            // the state update below.
            if (size == -100 && precent < 0)
            {
                DealDownloadError(tag);
            }
            int per = UpdateDownloadData(tag, size, precent, peace == -100 ? 0 : peace);
            // Plain progress below 100 uses the throttled refresh; status reports and completion
            // refresh at once.
            UpdateAppsShow(per != 100 && peace != -100);
            // A negative result only comes from an untracked tag reporting a negative percent, and
            // then no listener is called.
            if (per >= 0)
            {
                int state = 1;
                if (size == -100)
                    state = 2;
                else if (size == -55)
                    state = 6;
                else if (size == -77)
                    state = 2;
                // Status reports (peace -100) are forced past the time and percent filters in
                // CheckNotShowTime.
                UpdateCallback(tag, per, state % 10, peace == -100);
            }
            if (AppClosing == false)
                UpdateSaves(per == 100 || size == -100);
            hasDealProcess = false;
        }
        /// <summary>
        /// Applies a report to the tracked app with this tag and returns its stored upPercent, or
        /// the incoming percent when no app matches. Status sizes set State, ErrCode and the
        /// PeaceStr text, while plain progress stores the percent and speed.
        /// </summary>
        private int UpdateDownloadData(string tag, long size, int precent, long peace)
        {
            for (int i = 0; i < DownloadAppList.Count; i++)
            {
                var app = DownloadAppList[i];
                if (app.appName.Equals(tag))
                {
                    if (size == -55)
                    {
                        app.State = 6;
                        app.ErrCode = 0;
                        app.PeaceStr = "等待中...";
                    }
                    else if (size == -100)
                    {
                        app.State = 2;
                        // ErrCode 3 when the percent is also -100, as CreateAndStartDownloadTask
                        // sends when no file path can be built; 4 for other -100 reports.
                        app.ErrCode = precent == -100 ? 3 : 4;
                        app.PeaceStr = "0M/s";
                    }
                    else if (size == -99)
                    {
                        app.State = 11;
                        app.ErrCode = 0;
                        app.PeaceStr = "0M/s";
                    }
                    else if (size == -98)
                    {
                        app.State = 1;
                        app.ErrCode = 1;
                        app.PeaceStr = "0M/s";
                    }
                    else if (size == -77)
                    {
                        app.State = 2;
                        app.ErrCode = 0;
                        app.PeaceStr = "暂停中";
                    }
                    else
                    {
                        app.ErrCode = 0;
                        app.State = 1;
                        // Percent is capped at 100, so a report of 103 is stored and shown as 100.
                        if (precent >= 100)
                            precent = 100;
                        app.upPercent = precent;
                        // The speed divided by 1024 with two decimals: 3072 gives "3.00M/s", 512
                        // gives "0.50M/s".
                        app.PeaceStr = string.Format("{0:F2}", peace / 1024.0) + "M/s";
                    }
                    return app.upPercent;
                }
            }
            return precent;
        }
        private void UpdateSaves(bool force)
        {
            // Writes the whole DownloadAppList every time; InitTheCard reads it back through
            // GetTheDownloadAppsFromCache.
            Utils.AppInsUtils.SaveTheDownloadApps(DownloadAppList);
        }

        //下载程序的回调
        private bool CheckNotShowTime(string tag, int process, int state, bool force, bool canceled)
        {
            // Returns true to suppress an update. Updates below 100 within one second of the last
            // delivered one, for any app, are dropped unless forced.
            if (process != 100 && (DateTime.Now.Ticks - LastTalkDateTicks) / TimeSpan.TicksPerSecond < 1)
            {
                if (force == false)
                    return true;
            }
            if (state == 1)
            {
                int lastProcess = 0;
                try
                {
                    // On a tag's first update the indexer throws, the tag is added with the
                    // current percent and lastProcess becomes -100, so the update passes.
                    lastProcess = ProcessDic[tag];
                }
                catch
                {
                    try
                    {
                        ProcessDic.Add(tag, process);
                    }
                    catch { }
                    lastProcess = -100;
                }
                // Example: last delivered 40%; a new 40% gives 40 - 40 = 0 < 1 and is dropped,
                // while 41% after more than a second is delivered and stored.
                if (process != 100 && (process - lastProcess) < 1)
                {
                    if (force == false)
                        return true;
                }
                ProcessDic[tag] = process;
            }
            else
            {
                try
                {
                    // Any state other than downloading clears the tag's percent, so a later resume
                    // starts fresh.
                    ProcessDic.Remove(tag);
                }
                catch { }
            }
            // The shared timestamp moves only when an update is actually delivered.
            LastTalkDateTicks = DateTime.Now.Ticks;
            return false;
        }
        /// <summary>
        /// Filters through CheckNotShowTime, then calls every listener in order on the calling
        /// thread; most callers are background threads, so listeners touching the UI must dispatch
        /// themselves.
        /// </summary>
        private void UpdateCallback(string tag, int process, int state, bool force, bool canceled)
        {
            if (canceled || state != 1)
            {
                Console.WriteLine("UpdateCallback X " + tag + state.ToString() + "==" + process.ToString()
                    + "==force==" + force.ToString()
                    + " canceled==" + canceled.ToString());
            }
            if (AppClosing)
                return;
            if (CheckNotShowTime(tag, process, state, force, canceled))
                return;
            if (canceled || state != 1)
            {
                Console.WriteLine("UpdateCallback Z " + tag + state.ToString() + "==" + process.ToString()
                    + " force==" + force.ToString()
                    + " canceled==" + canceled.ToString());
            }
            // Count is read on each pass, so a listener added during the loop also gets this
            // update.
            for (int i = 0; i < DownloadUpdateCallBackList.Count; i++)
            {
                DownloadUpdateCallBackList[i](tag, state, process, canceled);
            }
        }

        private void UpdateCallback(string tag, int process, int state, bool force)
        {
            UpdateCallback(tag, process, state, force, false);
        }

        //下载操作
        private void ResumeTheDownload(string name)
        {
            // Restarts a tracked app through StartDownloadTask and saves only when a transfer
            // actually began.
            NetWork.AppInfo curApp = null;
            bool start = false;
            foreach (var app in DownloadAppList)
            {
                if (app.appName.Equals(name))
                {
                    curApp = app;
                    break;
                }
            }
            if (curApp != null)
            {
                start = StartDownloadTask(curApp);
            }
            if (start)
                UpdateSaves(true);
        }
        private void PauseTheDownload(string name)
        {
            // Reason 0 pauses the task and frees its slot, so the next waiting app can start.
            DelTheTaskAndStartNext(name, 0);
            // 100 is reported when the app is no longer tracked, for example after it completed.
            int per = 100;
            for (int i = 0; i < DownloadAppList.Count; i++)
            {
                if (DownloadAppList[i].appName.Equals(name))
                {
                    per = DownloadAppList[i].upPercent;
                    DownloadAppList[i].State = 2;
                    DownloadAppList[i].PeaceStr = "暂停中";
                    break;
                }
            }
            UpdateAppsShow(false);
            UpdateCallback(name, per, 2, true);
            UpdateSaves(true);
        }
        /// <summary>
        /// Cancels a tracked app on a background thread. Android entries with checkMumu first look
        /// at the Nemu state and may ask for confirmation; others lose their partial file and their
        /// entry. In both cases the task's download is then deleted, the slot freed and a cancelled
        /// update sent.
        /// </summary>
        private void RemoveTaskApp(string name, bool checkMumu)
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                foreach (var app in DownloadAppList)
                {
                    if (app.appName.Equals(name))
                    {
                        if (app.appType == 3 && checkMumu)//安卓应用
                        {
                            var stat = Nemu.NemuPlug.GetMumuState();
                            if (Nemu.MumuSate.DOWNING != stat)//未下载，直接删除
                            {
                                // Not in DOWNING state: the removal is rerun with checkMumu false
                                // on a new thread, and this thread ends.
                                RemoveTaskApp(name, false);
                                return;
                            }
                            else
                            {
                                if (System.Windows.Application.Current != null)
                                {
                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                                    {
                                        string msg = "正在为您准备运行此应用所必须的模拟器环境，若中断将无法使用任何按安卓应用。";
                                        // The dialog runs on the UI thread; when it returns true,
                                        // the Nemu download is cancelled, waiting entries are
                                        // paused and the app is removed. Otherwise nothing
                                        // changes.
                                        bool yes = Dialog.DialogUtils.ShowTipDialog(System.Windows.Application.Current.MainWindow,
                                        "", "提示", "再等等", "确认中断", msg, true);
                                        if (yes)
                                        {
                                            ((MainWindow)System.Windows.Application.Current.MainWindow).CancelMumuDownload();
                                            this.PauseAndroidWaiting();
                                            RemoveTaskApp(name, false);
                                        }
                                    }));
                                }
                                return;
                            }
                        }
                        else
                        {
                            // The partial file is DownLoadPath plus ".tmp"; a failed delete is
                            // ignored.
                            string tmp = app.DownLoadPath + ".tmp";
                            try
                            {
                                System.IO.File.Delete(tmp);
                            }
                            catch { }
                            DownloadAppList.Remove(app);
                        }
                        break;
                    }
                }
                // Reason 1 deletes the task's download and frees the slot; this runs even when no
                // tracked app had the name.
                DelTheTaskAndStartNext(name, 1);
                UpdateAppsShow(false);
                UpdateCallback(name, 0, 0, true, true);
                UpdateSaves(true);
            }))
            { IsBackground = true }.Start();
        }

        public List<NetWork.AppInfo> GetInstallApps()
        {
            // Returns the live list; removals swap in a new list, so a held reference can go
            // stale.
            return InstallingAppList;
        }
        public List<NetWork.AppInfo> GetDownloadApps()
        {
            // Returns the same live instance the card changes from its worker threads.
            return DownloadAppList;
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops the click from bubbling to parent elements.
            e.Handled = true;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Handles a download button press: rejects double clicks, lets CheckAndSetDownloadList
        /// choose the new state, shows it at once, then acts on a background thread. State 12
        /// pauses, 11 fetches details and starts, 6 only waits; any other returned state, such as 5
        /// for installing, does nothing more.
        /// </summary>
        public void DealWebBtnClick(int appId, string name,
            bool pauseEnable = true, bool checkMumu = false, bool isApk = false, bool searchOnly = false, bool X64First = true)
        {
            Console.WriteLine("DealWebBtnClick 1===>" + name);
            if (CheckDoubleClick(appId))
                return;
            NetWork.AppInfo appInfoPre = CheckAndSetDownloadList(appId,
                name, pauseEnable, checkMumu, isApk, searchOnly, X64First);
            // Null means the press is ignored: a start or pause is already pending, pausing is
            // disabled, or searchOnly found nothing.
            if (appInfoPre == null)
            {
                Console.WriteLine("DealWebBtnClick == " + name + " == appInfoPre == null");
                return;
            }
            int preState = appInfoPre.State;
            Console.WriteLine("DealWebBtnClick == " + name + " == State " + preState.ToString());
            // The status is shown on the calling thread before the worker starts, so the button
            // reacts at once.
            if (preState == 6)
            {
                DownloadProgress(name, -55, 0, -100);
            }
            else if (preState == 1 || preState == 11)
            {
                DownloadProgress(name, -99, 0, -100);
            }
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                Console.WriteLine("StartDownloadApp===>" + name + ";" + appId.ToString());

                if (preState == 12)//暂停应用
                    this.PauseTheDownload(name);
                else if (preState == 6)
                    return;
                else
                {
                    if (preState == 11)//开始应用
                        GetAppInfoAndStartTask(appInfoPre.appId, appInfoPre.appName, true, X64First);
                }
            }))
            { Name = "StartDownloadApp=>" + appId.ToString(), IsBackground = true }.Start();
        }
        private void StartLastDownload(NetWork.AppInfo appNext)
        {
            // Runs on InitTheCard's worker; the one-second sleep spaces out the resumed apps.
            // Example: four saved downloads with no busy slots give three in state 11 that start
            // and one waiting in state 6.
            System.Threading.Thread.Sleep(1000);
            if (DownloadingAppList.Count < 3)
            {
                appNext.State = 11;
                DownloadingAppList.Add(appNext);
            }
            else
            {
                appNext.State = 6;
                WaitinglAppList.Add(appNext);
            }
            if (appNext.State == 11)
            {
                GetAppInfoAndStartTask(appNext.appId, appNext.appName, true, appNext.X64First);
            }
        }

        /// <summary>
        /// Fetches app details on a background thread when the tracked entry lacks its icon, size
        /// text or download URL, copies them onto the entry, and then starts the download when
        /// start is true.
        /// </summary>
        private void GetAppInfoAndStartTask(int appId, string name, bool start, bool x64First)
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                bool getFromJson = true;
                NetWork.AppInfo curApp = null;
                foreach (var app in DownloadAppList)
                {
                    if (app.appName.Equals(name))
                    {
                        curApp = app;
                        // A fetch is needed when the icon, size text or download URL is empty; an
                        // untracked name also leaves getFromJson true.
                        getFromJson = string.IsNullOrEmpty(app.iconImg)
                            || string.IsNullOrEmpty(app.sizeStr)
                            || string.IsNullOrEmpty(app.downloadUrl);
                        break;
                    }
                }
                if (getFromJson)
                {
                    var cApp = NetWork.Apps.GetTheAppDetail(appId);
                    // When no details come back, a toast is shown and the task is removed.
                    if (cApp == null)
                    {
                        Utils.MessageUtils.ShowToast("未获取到应用信息", false);
                        RemoveTaskApp(name, false);
                        return;
                    }
                    Console.WriteLine("StartDownloadApp===>" + cApp.appName);
                    if (PubDef.ARM)
                        cApp.X64First = x64First;
                    else
                        cApp.X64First = true;
                    // Fields are copied onto the existing object so the same AppInfo held in the
                    // slot and queue lists sees them.
                    foreach (var app in DownloadAppList)
                    {
                        if (app.appName.Equals(name))
                        {
                            app.appType = cApp.appType;
                            app.iconImg = cApp.iconImg;
                            app.downloadUrl = cApp.downloadUrl;
                            app.versionNo = cApp.versionNo;
                            app.updateFlg = cApp.updateFlg;
                            app.sizeStr = cApp.sizeStr;
                            app.appSubtitle = cApp.appSubtitle;
                            app.X64First = cApp.X64First;
                            app.armDownloadUrl = cApp.armDownloadUrl;
                            app.armVersionNo = cApp.armVersionNo;
                            app.armSize = cApp.armSize;
                            app.armSizeStr = cApp.armSizeStr;
                            curApp = app;
                            break;
                        }
                    }
                }
                UpdateAppsShow(false);
                // With start false only the details are refreshed; CheckAndSetDownloadList uses
                // this for new entries, and DealWebBtnClick starts them.
                if (start && curApp != null)
                {
                    CheckAndDoTask(curApp);
                }
            }))
            { IsBackground = true }.Start();
        }

        public NetWork.AppInfo GetHasTask(string appName)
        {
            // Searches under lockTaskList in the order tracked, downloading, waiting, installing,
            // returning the first entry with the name or null.
            lock (lockTaskList)
            {
                foreach (var app in DownloadAppList)
                {
                    if (app.appName.Equals(appName))
                    {
                        return app;
                    }
                }
                foreach (var app in DownloadingAppList)
                {
                    if (app.appName.Equals(appName))
                    {
                        return app;
                    }
                }
                foreach (var app in WaitinglAppList)
                {
                    if (app.appName.Equals(appName))
                    {
                        return app;
                    }
                }
                foreach (var app in InstallingAppList)
                {
                    if (app.appName.Equals(appName))
                    {
                        return app;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Looks the app up in each list in turn and sets the state DealWebBtnClick acts on; new or
        /// stopped apps are queued for a slot. Returns null when the press should be ignored.
        /// </summary>
        public NetWork.AppInfo CheckAndSetDownloadList(int appId, string appName, bool pauseEnable, bool waitMumu, bool isApk, bool searchFromTask, bool x64First)
        {
            Console.WriteLine("CheckAndSetDownloadList S== " + appName);
            lock (lockTaskList)
            {
                NetWork.AppInfo st = null;
                foreach (var app in DownloadAppList)
                {
                    if (app.appName.Equals(appName))//是否是下载的应用
                    {
                        // State above 10 (11 starting or 12 pause pending) ignores the press;
                        // state 1 becomes 12 when pausing is allowed; state 2 or 0 is queued again
                        // below; any other state comes back unchanged.
                        if (app.State > 10)
                        {
                            Console.WriteLine("CheckAndSetDownloadList E== " + appName);
                            return null;
                        }
                        else if (app.State == 1)
                        {
                            if (pauseEnable)
                            {
                                app.State = 12;
                                Console.WriteLine("CheckAndSetDownloadList E== " + appName);
                                return app;
                            }
                            Console.WriteLine("CheckAndSetDownloadList E== " + appName);
                            return null;
                        }
                        else if (app.State == 2 || app.State == 0)
                        {
                            // A stopped app keeps its entry and falls through to get a slot or a
                            // place in the queue.
                            st = app;
                            Console.WriteLine("CheckAndSetDownloadList E== " + appName);
                            break;
                        }
                        else
                            return app;
                    }
                }
                // An app in a slot becomes 11 again, so DealWebBtnClick restarts it.
                foreach (var app in DownloadingAppList)
                {
                    if (app.appName.Equals(appName))//是否是下载的应用
                    {
                        app.State = 11;
                        Console.WriteLine("CheckAndSetDownloadList E== " + appName);
                        return app;
                    }
                }
                foreach (var app in WaitinglAppList)
                {
                    if (app.appName.Equals(appName))//是否是下载的应用
                    {
                        app.State = 6;
                        Console.WriteLine("CheckAndSetDownloadList E== " + appName);
                        return app;
                    }
                }
                // An app still installing is returned as 5, which DealWebBtnClick takes no action
                // on.
                foreach (var app in InstallingAppList)
                {
                    if (app.appName.Equals(appName))//是否是下载的应用
                    {
                        app.State = 5;
                        Console.WriteLine("CheckAndSetDownloadList E== " + appName);
                        return app;
                    }
                }
                if (st == null)
                {
                    // searchFromTask only looks up existing entries and never creates one.
                    if (searchFromTask)
                        return null;
                    st = new NetWork.AppInfo();
                    if (appId != 0)
                        st.appId = appId;
                    st.appName = appName;
                    // An APK press creates an Android entry (appType 3), which uses the APK file
                    // rules and the Nemu install path.
                    st.appType = isApk ? 3 : 0;
                    st.X64First = x64First;
                    DownloadAppList.Add(st);
                    // Details are fetched without starting; DealWebBtnClick starts the app once it
                    // sees state 11.
                    GetAppInfoAndStartTask(appId, appName, false, x64First);
                }
                // Example: with 2 apps downloading a new app gets state 11 and the third slot;
                // with 3 downloading, or when waitMumu is set, it joins the queue as state 6.
                if (DownloadingAppList.Count < 3 && waitMumu == false)
                {
                    st.State = 11;
                    DownloadingAppList.Add(st);
                    Console.WriteLine("CheckAndSetDownloadList E== " + appName);
                    return st;
                }
                else
                {
                    st.State = 6;
                    WaitinglAppList.Add(st);
                }
                Console.WriteLine("CheckAndSetDownloadList E== " + appName);
                return st;
            }
        }
        public void CloseAllTask()
        {
            // Pauses every task without touching the queue lists or states.
            foreach (var client in FileDownAllTaskList)
            {
                client.PauseDownload();
            }
        }

        public bool IsHadDownloadTask()
        {
            // True only when some app holds a slot and the displayed list is not empty.
            return DownloadingAppList.Count > 0 && DownloadShowAppList.Count > 0;
        }

        private void PlayIcon_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // The button's Tag holds the app name.
            string name = (string)((Button)sender).Tag;
            var task = GetHasTask(name);
            if (task != null)
                ((MainWindow)System.Windows.Application.Current.MainWindow).StartDownload(task.appType, task.appId, task.appName, task.X64First);
        }

        private void PauseIcon_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            string name = (string)((Button)sender).Tag;
            this.PauseTheDownload(name);
        }

        private void CancelIcon_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            string name = (string)((Button)sender).Tag;
            // Asks for the Nemu confirmation only while NemuPlug.MumuDownloading is set.
            this.RemoveTaskApp(name, Nemu.NemuPlug.MumuDownloading);
        }

        private void DownloadPathBtn_Click(object sender, RoutedEventArgs e)
        {
            string path = Utils.SettingUtils.TheSettings.DownloadPath;
            // An empty result means the folder exists or was created; any other text is shown as a
            // toast.
            string result = Utils.Files.CheckOrCreateDir(path);
            if (string.IsNullOrEmpty(result))
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            else
            {
                Utils.MessageUtils.ShowToast(result, false);
            }
        }
    }
}
