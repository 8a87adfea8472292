/*
 * Shows the user's apps in four bound lists: apps with a pending update (filtered by an ignore
 * list), apps from the account's device list, local programs and emulator apps that can be
 * uninstalled, and the Android apps reported by NemuPlug. StartTheAppShowThread fetches an
 * AppHasData snapshot on a background thread, rebuilds the plain AppInfo lists from it, then posts
 * to the dispatcher to copy them into the BindingLists through AppListInfo.ResetShowAppList and
 * publish counts to PageDataContext. DownloadCard callbacks feed DownloadUpdate, which either
 * reloads everything or patches one entry's state and percent. Uninstalls run elevated on a worker
 * thread, poll until the program disappears, then call RemoveTheUnAppAndCheck to rebuild the
 * lists. SetMainWindow must run before the handlers that use the MainWindow field; TheAppHasData
 * and the plain lists are written by worker threads and read by the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Policy;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using AppStore.Dialog;
using AppStore.Nemu;
using AppStore.NetWork;
using AppStore.Utils;
using AppStore.WinPage;

namespace AppStore.Pages {
    /// <summary>
    /// PageMine.xaml 的交互逻辑
    /// </summary>
    public partial class PageMine : UserControl {
        /// <summary>
        /// Latest snapshot from AppInsUtils.GetTheAppHasData; replaced by each reload and by
        /// ResetUpAndNoAppList, and its myApps list is the source for the update list, the
        /// info-page lookup and the ignore action.
        /// </summary>
        private AppHasData TheAppHasData;
        /// <summary>
        /// Not readonly because ResetUnAppList builds a new list and swaps it in at the end,
        /// instead of clearing this one.
        /// </summary>
        private List<AppInfo> TheUnAppList = new List<AppInfo>();
        /// <summary>
        /// The update and device lists are cleared and refilled in place, so they keep the same
        /// list object.
        /// </summary>
        private readonly List<AppInfo> TheUpAppList = new List<AppInfo>();
        private readonly List<AppInfo> TheNoAppList = new List<AppInfo>();

        /// <summary>
        /// Bound to the list boxes in SetMainWindow; they are filled only through
        /// AppListInfo.ResetShowAppList, Clear and Add, so their ItemsSource never has to be
        /// reassigned.
        /// </summary>
        private readonly BindingList<AppListInfo> TheUpAppShowList = new BindingList<AppListInfo>();
        private readonly BindingList<AppListInfo> TheUnAppShowList = new BindingList<AppListInfo>();
        private readonly BindingList<AppListInfo> TheNoAppShowList = new BindingList<AppListInfo>();
        private readonly BindingList<AppListInfo> TheAnAppShowList = new BindingList<AppListInfo>();

        /// <summary>
        /// Null until SetMainWindow runs; StartDownload, GoInfoPage and the reload buttons go
        /// through it.
        /// </summary>
        private MainWindow MainWindow;

        private int PreStartAppCount;
        private Thread RefreshListThread;
        private Thread ResetUpAppListThread;

        /// <summary>
        /// Android app held while the emulator is being started; MumuCardCallBack consumes it and
        /// UninstallAndroidAppReal clears it.
        /// </summary>
        private AppInfo WaitingUninstallAppInfo;
        /// <summary>
        /// Held for the whole body of PopTip_MouseLeftButtonUp while the ignore list is edited.
        /// </summary>
        private object lockTaskList = new object();

        public PageMine() {
            InitializeComponent();
            // Binds the page to the object returned by PageDataContext.GetThePageDataContext,
            // which also receives the counts and tab state set below.
            DataContext = PageDataContext.GetThePageDataContext();
        }

        /// <summary>
        /// Registers DownloadUpdate with the download card and attaches the four BindingLists.
        /// Later changes to those lists then reach the list boxes without any further rebinding.
        /// </summary>
        public void SetMainWindow(MainWindow window) {
            MainWindow = window;
            MainWindow.DownloadCard.AddTheCallBack(DownloadUpdate);
            UpAppListBox.ItemsSource = TheUpAppShowList;
            UnAppListBox.ItemsSource = TheUnAppShowList;
            NoAppListBox.ItemsSource = TheNoAppShowList;
            AnAppListBox.ItemsSource = TheAnAppShowList;
        }

        private void LoadingStart() {
            // Net-error state 2 is set while loading; LoadingEnd sets 0 and LoadingError sets 1.
            PageDataContext.SetNetError(2);
            // PubDef.THESET picks which animation plays; any value other than 1 or 2 shows none.
            if (PubDef.THESET == 1) {
                BriveriaLoading.Visibility = Visibility.Visible;
                BriveriaLoading.Play();
            }
            else if (PubDef.THESET == 2) {
                DorsalinLoading.Visibility = Visibility.Visible;
                DorsalinLoading.Play();
            }
        }

        private void StopLoading() {
            // Only pauses the animation; its Visibility is left as LoadingStart set it.
            if (PubDef.THESET == 1)
                BriveriaLoading.Pause();
            else if (PubDef.THESET == 2)
                DorsalinLoading.Pause();
        }

        private void LoadingEnd() {
            PageDataContext.SetNetError(0);
            StopLoading();
        }
        private void LoadingError() {
            PageDataContext.SetNetError(1);
            StopLoading();
        }

        public void SetTheMinePageNoNet() {
            PageDataContext.SetNetError(1);
        }

        /// <summary>
        /// Returns at once; the reload runs on a background thread, and LoadingEnd or LoadingError
        /// ends the spinner from the dispatcher.
        /// </summary>
        public void SetTheMinePage(bool refresh = true) {
            PageDataContext.SetNetError(0);
            if (refresh) LoadingStart();
            StartTheAppShowThread(null, true);
        }

        /// <summary>
        /// Has three cases. A null or empty list clears the show list on the dispatcher. State 4
        /// rebuilds the whole show list from apps. Any other state patches the first app whose name
        /// matches, or apps[0] when name is null, then rebuilds. Example: state 3 with 40 percent
        /// for "A" stores State 5 and upPercent 40 on "A".
        /// </summary>
        private void RefreshMyApps(List<AppInfo> apps, BindingList<AppListInfo> appListInfos, string name, int state, int precent) {
            if (apps == null || (apps.Count == 0 && App.Current != null)) {
                App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => { appListInfos.Clear(); }));
            }
            else if (state == 4) {
                AppListInfo.ResetShowAppList(appListInfos, apps);
            }
            else {
                for (var i = 0; i < apps.Count; i++)
                    if (name == null || apps[i].appName.Equals(name)) {
                        // Download state 3 is stored as 5, the same value StartTheAppShowThread
                        // gives to apps the download card is installing.
                        apps[i].State = state == 3 ? 5 : state;
                        apps[i].upPercent = precent;
                        // Once the application object is gone, the field update is kept but the
                        // bound list is not rebuilt.
                        if (App.Current == null) break;
                        AppListInfo.ResetShowAppList(appListInfos, apps);
                        break;
                    }
            }
        }

        /// <summary>
        /// With checkVisibel set, a hidden page keeps its old data and skips the fetch.
        /// TheAppHasData is assigned first because both list rebuilds read it.
        /// </summary>
        private void ResetUpAndNoAppList(bool refresh, bool checkVisibel) {
            if (Visibility != Visibility.Visible && checkVisibel) return;
            TheAppHasData = AppInsUtils.GetTheAppHasData(refresh);
            ResetUpAppList();
            ResetNoAppList();
        }

        /// <summary>
        /// Keeps myApps entries with updateFlg 1 that no ignore entry matches. An entry matches on
        /// equal names when the app has no version or the entry says "所有版本", or else when the
        /// versions are equal. Example: ignoring {A, "1.2"} hides A 1.2 but still lists A 1.3.
        /// </summary>
        private void ResetUpAppList() {
            TheUpAppList.Clear();
            if (TheAppHasData.myApps == null || TheAppHasData.myApps.Count == 0) return;
            foreach (var myApp in TheAppHasData.myApps) {
                if (myApp.updateFlg == 1) {
                    var matchIgno = false;
                    if (AppInsUtils.TheAppInfoIgonList != null && AppInsUtils.TheAppInfoIgonList.Count != 0) {
                        foreach (var appIgno in AppInsUtils.TheAppInfoIgonList) {
                            if (!string.IsNullOrEmpty(myApp.appName)
                            && !string.IsNullOrEmpty(appIgno.appName)
                            && myApp.appName.Equals(appIgno.appName)) {
                                if (string.IsNullOrEmpty(myApp.versionNo) || "所有版本".Equals(appIgno.versionNo)) {
                                    matchIgno = true;
                                    break;
                                }
                                else if (!string.IsNullOrEmpty(appIgno.versionNo)
                                && myApp.versionNo.Equals(appIgno.versionNo)) {
                                    matchIgno = true;
                                    break;
                                }
                                else
                                    matchIgno = false;
                            }
                        }
                    }

                    // The same AppInfo objects are shared with myApps, so State changes made on
                    // myApps later also show here.
                    if (!matchIgno)
                        TheUpAppList.Add(myApp);
                }
            }
        }

        private void ResetNoAppList() {
            TheNoAppList.Clear();
            if (TheAppHasData.deviceApps == null || TheAppHasData.deviceApps.Count == 0) return;
            // Copies the device apps unfiltered; a null or empty deviceApps leaves the list empty.
            TheNoAppList.AddRange(TheAppHasData.deviceApps);
        }

        /// <summary>
        /// Callback from the download card. A Collapsed page ignores it, while Hidden still
        /// processes it. State 4, or state 0 that was not a cancel, triggers a full reload. Any
        /// other state patches the named entry in the update and device lists on a new thread.
        /// </summary>
        public void DownloadUpdate(string name, int state, int precent, bool canceled) {
            Console.WriteLine("DownloadUpdate==>" + name + " === state " + state);
            if (Visibility == Visibility.Collapsed) return;
            if (state == 4 || (state == 0 && !canceled))
                StartTheAppShowThread(null, false);
            else {
                new Thread(() => {
                    RefreshMyApps(TheUpAppList, TheUpAppShowList, name, state, precent);
                    RefreshMyApps(TheNoAppList, TheNoAppShowList, name, state, precent);
                }).Start();
            }
        }

        /// <summary>
        /// Called after an uninstall finishes, from the uninstall worker or from the dispatcher.
        /// The data fetch and the uninstall-list rebuild are skipped while the page is hidden, but
        /// the show lists are still reset from whatever the plain lists hold.
        /// </summary>
        private void RemoveTheUnAppAndCheck() {
            Console.WriteLine("RemoveTheUnAppAndCheck 1===>");
            ResetUpAndNoAppList(true, true);
            Console.WriteLine("RemoveTheUnAppAndCheck 2===>");

            // With a null name, RefreshMyApps resets apps[0] to state 0 and percent 0 before
            // rebuilding the show list.
            RefreshMyApps(TheUpAppList, TheUpAppShowList, null, 0, 0);
            RefreshMyApps(TheNoAppList, TheNoAppShowList, null, 0, 0);

            ResetUnAppList(true);
            if (App.Current == null) return;
            AppListInfo.ResetShowAppList(TheUnAppShowList, TheUnAppList);
            // The Android show list is mutated on the dispatcher because it is bound to a control.
            App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => {
                ResetAndroidShowAppList();
            }));
        }

        /// <summary>
        /// Deduplicates by exact appName with an ordinal, case-sensitive Equals. With first set, a
        /// new entry goes to the front. Example: adding "B" with first set to [A] gives [B, A];
        /// adding "A" again leaves the list unchanged.
        /// </summary>
        private void AddIfHasNot(List<AppInfo> list, AppInfo info, bool first = false) {
            var hasIt = false;
            foreach (var app in list) {
                if (app.appName.Equals(info.appName)) {
                    hasIt = true;
                    break;
                }
            } 
            if (!hasIt) {
                if (first)
                    list.Insert(0, info);
                else
                    list.Add(info);
            }
        }

        /// <summary>
        /// Builds the uninstall list. NemuPlug apps come first, with appType 3. Installed programs
        /// follow unless their name contains PubDef.AppName or "Microsoft Edge", they lack an
        /// UnstallPath, or they have a null StartUp after a menu lookup. Programs tied to an
        /// account app are moved to the front.
        /// </summary>
        private void ResetUnAppList(bool checkVisibel) {
            if (Visibility != Visibility.Visible && checkVisibel)
                return;

            var androidList = new List<AppInfo>();
            var anroidApps = NemuPlug.GetAndroidAppDataList();
            foreach (var android in anroidApps) {
                var newAppInfo = new AppInfo {
                    appName = android.packageName,
                    versionNo = android.versionNo,
                    iconImg = android.logoPath,
                    appType = 3
                };
                AddIfHasNot(androidList, newAppInfo);
            }

            var appsList = AppInsUtils.GetTheAppsFromRes(false);
            foreach (var onApp in appsList) {
                if (!onApp.packageName.Contains(PubDef.AppName)
                 && !onApp.packageName.Contains("Microsoft Edge")) {
                    if (onApp.UnstallPath != null) {
                        // A program with no menu lookup and a null StartUp passes this test but
                        // fails the HasGetMenu/StartUp test below, so it can only reach the
                        // generic entry at the end.
                        if (onApp.StartUp != null || !onApp.HasGetMenu) {
                            var findApp = false;
                            if (TheAppHasData != null && TheAppHasData.myApps != null) {
                                foreach (var app in TheAppHasData.myApps) {
                                    // A match through TheAppInfoMaps pairs the program's local
                                    // name with an account app name; the direct name comparison
                                    // below is tried only when no map matched.
                                    if (AppInsUtils.TheAppInfoMaps != null && AppInsUtils.TheAppInfoMaps.Count > 0) {
                                        foreach (var map in AppInsUtils.TheAppInfoMaps) {
                                            if (map.localName.Equals(onApp.packageName)
                                                && map.packageName.Equals(app.appName)) {
                                                if (onApp.HasGetMenu || !string.IsNullOrEmpty(onApp.StartUp)) {
                                                    // The account's own AppInfo is reused with appType
                                                    // set to 0, so the uninstall path treats it as a
                                                    // desktop program and not as an Android app.
                                                    app.appType = 0;
                                                    AddIfHasNot(androidList, app, true);
                                                    findApp = true;
                                                    break;
                                                }
                                            }
                                        }
                                        // The map loop's break only leaves the inner loop; this
                                        // one stops scanning the remaining account apps.
                                        if (findApp) break;
                                    }
                                    if (!findApp && app.appName.Equals(onApp.packageName)) {
                                        if (onApp.HasGetMenu || !string.IsNullOrEmpty(onApp.StartUp)) {
                                            app.appType = 0;
                                            AddIfHasNot(androidList, app, true);
                                            findApp = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            // Unmatched programs need an icon, and Visual C++ runtimes are
                            // excluded.
                            if (!findApp && onApp.iconPath != null && !onApp.packageName.StartsWith("Microsoft Visual C++")) {
                                var newAppInfo = new AppInfo {
                                    appName = onApp.packageName,
                                    versionNo = onApp.versionNo,
                                    iconImg = onApp.iconPath,
                                    appType = 0
                                };
                                AddIfHasNot(androidList, newAppInfo);
                            }
                        }
                    }
                }
            }

            // Swapped in only once complete, so a reader sees either the old list or the finished
            // new one.
            TheUnAppList = androidList;
        }

        /// <summary>
        /// Must run on the dispatcher since it mutates a bound list; both callers post it there.
        /// The list is rebuilt from NemuPlug on every call, and the Android count is published at
        /// the end.
        /// </summary>
        private void ResetAndroidShowAppList() {
            TheAnAppShowList.Clear();
            var anroidApps = NemuPlug.GetAndroidAppDataList();
            foreach (var android in anroidApps) {
                var newAppInfo = new AppListInfo {
                    appId = android.appId,
                    appName = android.packageName,
                    versionNo = android.versionNo,
                    iconImg = android.logoPath
                };
                TheAnAppShowList.Add(newAppInfo);
            }

            PageDataContext.SetAnroidAppCount(TheAnAppShowList.Count);
        }

        /// <summary>
        /// Only the latest reload shows its lists: an earlier thread replaced while it fetched stops.
        /// When wlock is given, the worker waits on it only after a successful fetch, and disposes
        /// it on every path.
        /// </summary>
        private void StartTheAppShowThread(string appName, bool resetTip, AutoResetEvent wlock = null) {
            // Each call replaces RefreshListThread, and a worker that finds it is no longer the
            // stored thread drops its result.
            RefreshListThread = new Thread(() => {
                AppHasData data = AppInsUtils.GetTheAppHasData(true);
                if (RefreshListThread != Thread.CurrentThread) {
                    wlock?.Dispose();
                    return;
                }
                TheAppHasData = data;
                if (App.Current == null) return;
                if (TheAppHasData.myApps == null)
                    TheAppHasData.myApps = new List<AppInfo>();
                // When the data did not come from the server, only the local uninstall list is
                // refreshed. The update and device lists keep their previous contents, and the
                // page shows the error state.
                if (TheAppHasData.fromServer == false) {
                    //加载失败
                    if (App.Current == null) {
                        wlock?.Dispose();
                        return;
                    }
                    ResetUnAppList(false);
                    App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => {
                        PageDataContext.SetIgnoCount(AppInsUtils.TheAppInfoIgonList == null ? 0 : AppInsUtils.TheAppInfoIgonList.Count);
                        AppListInfo.ResetShowAppList(TheUnAppShowList, TheUnAppList);
                        LoadingError();
                    }));
                    wlock?.Dispose();
                    return;
                }
                if (wlock != null) {
                    wlock.WaitOne();
                    wlock.Dispose();
                }
                // Fetches again with refresh false and rebuilds the update and device lists. This
                // must run before ResetUnAppList, which reads TheAppHasData.myApps and changes
                // appType on matched apps.
                ResetUpAndNoAppList(false, false);
                ResetUnAppList(false);
                // The dispatcher block first marks apps the download card is installing with State
                // 5. Because TheUpAppList shares those objects, the rebuilt update rows show that
                // state.
                App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => {
                    var mainWindow = (MainWindow)App.Current.MainWindow;
                    var installApps = mainWindow.DownloadCard.GetInstallApps();
                    if (installApps != null && installApps.Count > 0) {
                        foreach (var myApp in TheAppHasData.myApps)
                            foreach (var installApp in installApps)
                                if (myApp.appName.Equals(installApp.appName)) {
                                    myApp.State = 5;
                                    break;
                                }
                    }

                    AppListInfo.ResetShowAppList(TheNoAppShowList, TheNoAppList);

                    AppListInfo.ResetShowAppList(TheUnAppShowList, TheUnAppList);

                    AppListInfo.ResetShowAppList(TheUpAppShowList, TheUpAppList);

                    // The four lists and three counts are published together, before LoadingEnd
                    // clears the loading state.
                    ResetAndroidShowAppList();

                    PageDataContext.SetNoPageAppCount(TheNoAppList.Count);

                    PageDataContext.SetUpPageAppCount(TheUpAppList.Count);

                    PageDataContext.SetIgnoCount(AppInsUtils.TheAppInfoIgonList == null ? 0 : AppInsUtils.TheAppInfoIgonList.Count);

                    LoadingEnd();
                }));
            });
            // As a background thread, the reload does not keep the process alive on exit.
            RefreshListThread.Name = "AppShow";
            RefreshListThread.IsBackground = true;
            RefreshListThread.Start();
        }

        /// <summary>
        /// Returns true while a program with exactly this name is still in the installed list,
        /// meaning the uninstall has not taken effect yet.
        /// </summary>
        private bool CheckAppNotUnistall(AppInfo appInfo) {
            var appsList = AppInsUtils.GetTheAppsFromRes();
            foreach (var onApp in appsList) {
                if (onApp.packageName.Equals(appInfo.appName))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the registry uninstall command elevated on a worker thread, waits for it and for
        /// the processes CheckProcessRe reports, for up to 15 minutes, then rebuilds the lists.
        /// Failures show the error dialog, and a cancelled elevation prompt is ignored.
        /// </summary>
        private void UninstallNormalApp(AppInfo appInfo) {
            new Thread(() => {
                // DateTime ticks are 100 ns; dividing by 10000 below gives milliseconds, so the
                // limit 15*60*1000 is 900000 ms.
                long time = DateTime.Now.Ticks;
                var uns = AppInsUtils.GetTheUninstallPath(appInfo.appName.Trim());
                try {
                    // Clears the main window's always-on-top flag so it no longer stays above
                    // other windows, such as the launched uninstaller.
                    if (App.Current != null)
                        App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => {
                            if (App.Current.MainWindow != null)
                                ((MainWindow)App.Current.MainWindow).Topmost = false;
                        }));
                    var start = new ProcessStartInfo();
                    // The runas verb requests elevation and needs UseShellExecute set to true.
                    start.Verb = "runas";
                    start.UseShellExecute = true;
                    // Process snapshot taken before the launch and handed to
                    // ProcessUrl.CheckProcessRe afterwards.
                    var oleProcessList = Process.GetProcesses().ToList();
                    if (uns == null || uns[0] == null) {
                        ShowErrorWind(appInfo);
                        return;
                    }
                    // For an MSI command, msiexec gets the lowercased arguments with "/i" turned
                    // into "/x". Example: "/I{ABC}" becomes "/x{abc}".
                    if (uns[0].ToLower().StartsWith("msiexec.exe")) {
                        start.FileName = "msiexec";
                        if (string.IsNullOrEmpty(uns[1])) {
                            ShowErrorWind(appInfo);
                            return;
                        }
                        start.Arguments = uns[1].ToLower().Replace("/i", "/x");
                    }
                    else {
                        if (uns[1] == null) {
                            start.FileName = uns[0];
                        }
                        else {
                            if (!string.IsNullOrEmpty(uns[1])) {
                                // A silent switch at the end of the arguments is removed. Example:
                                // "uninst.exe args /S" becomes "uninst.exe args ".
                                if (uns[1].EndsWith("/S"))
                                    uns[1] = uns[1].Replace("/S", "");
                                if (uns[1].EndsWith("/s"))
                                    uns[1] = uns[1].Replace("/s", "");
                                if (uns[1].EndsWith("-s"))
                                    uns[1] = uns[1].Replace("-s", "");
                                if (uns[1].EndsWith("-S"))
                                    uns[1] = uns[1].Replace("-S", "");
                            }
                            start.FileName = uns[0];
                            start.Arguments = uns[1];
                        }
                    }

                    // Blocks the worker until the launched process exits; the main window stays
                    // responsive because this is not the UI thread.
                    Process.Start(start).WaitForExit();
                    var newProcess = ProcessUrl.CheckProcessRe(oleProcessList);
                    Thread.Sleep(1000);
                    if (CheckAppNotUnistall(appInfo)) {
                        // Each pass waits for the reported process, checks twice one second apart
                        // whether the program is gone, and then asks for another process against a
                        // snapshot taken before that wait.
                        while (newProcess != null) {
                            var elapsedMs = (DateTime.Now.Ticks - time) / 10000;
                            if (elapsedMs > 15 * 60 * 1000) {
                                if (CheckAppNotUnistall(appInfo)) break;
                                RemoveTheUnAppAndCheck();
                                break;
                            }
                            var curProcessList = Process.GetProcesses().ToList();
                            try {
                                newProcess.WaitForExit();
                            }
                            catch { }
                            Thread.Sleep(1000);
                            if (!CheckAppNotUnistall(appInfo)) break;
                            Thread.Sleep(1000);
                            if (!CheckAppNotUnistall(appInfo)) break;
                            newProcess = ProcessUrl.CheckProcessRe(curProcessList);
                        }
                    }
                    RemoveTheUnAppAndCheck();
                }
                catch (ThreadAbortException threadAbortException) {
                    Console.WriteLine(threadAbortException.ToString());
                }
                catch (System.ComponentModel.Win32Exception win32Exception) {
                    // Native error 1223 means the elevation prompt was cancelled, so no error
                    // dialog is shown.
                    if (win32Exception.NativeErrorCode != 1223)
                        ShowErrorWind(appInfo);
                }
                catch (SystemException) {
                    ShowErrorWind(appInfo);
                }
                catch (Exception exception) {
                    MessageUtils.ShowToast(exception.Message, false);
                    try {
                        Thread.Sleep(1000);
                    }
                    catch { }
                    if (App.Current == null) return;
                    if (!CheckAppNotUnistall(appInfo))
                        RemoveTheUnAppAndCheck();
                }
            }) { Name = "UninstallApp=>" + appInfo.appName, IsBackground = true }.Start();
        }

        /// <summary>
        /// Registered through StartMumuPlayer. Only STARTSUC acts: it hides the popup, unregisters
        /// itself and uninstalls WaitingUninstallAppInfo, so that field must be set first. Other
        /// states do nothing.
        /// </summary>
        public void MumuCardCallBack(MumuSate state) {
            if (App.Current != null) {
                if (state == MumuSate.STARTSUC) {
                    App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => {
                        var mainWindow = (MainWindow)App.Current.MainWindow;
                        mainWindow.SetMumuPopShow(false);
                        mainWindow.MumuPopCard.RemoveTheCallBack(MumuCardCallBack);
                        UninstallAndroidAppReal(WaitingUninstallAppInfo, true);
                    }));
                }
            }
        }

        /// <summary>
        /// Passes the real flag on to NemuPlug.Uninstall, clears the waiting app, then rebuilds the
        /// lists on the calling thread.
        /// </summary>
        private void UninstallAndroidAppReal(AppInfo appInfo, bool real) {
            NemuPlug.Uninstall(appInfo.appName, real);
            WaitingUninstallAppInfo = null;
            RemoveTheUnAppAndCheck();
        }

        /// <summary>
        /// Depends on CheckMumuInstall. A result of 0 uninstalls at once with real false. Otherwise
        /// StartMumuPlayer returning true uninstalls at once with real true. When it returns false,
        /// the popup is shown and the app waits for MumuCardCallBack.
        /// </summary>
        private void UninstallAndroidApp(AppInfo appInfo) {
            var mainWindow = (MainWindow)App.Current.MainWindow;
            var mumuInstallState = mainWindow.MumuPopCard.CheckMumuInstall();
            if (mumuInstallState == 0) {
                UninstallAndroidAppReal(appInfo, false);
                return;
            }
            else {
                if (mainWindow.MumuPopCard.StartMumuPlayer(MumuCardCallBack)) {
                    UninstallAndroidAppReal(appInfo, true);
                    return;
                }
                else {
                    mainWindow.SetMumuPopShow(true);
                    WaitingUninstallAppInfo = appInfo;
                }
            }
        }

        private void UninstallApp(AppInfo appInfo) {
            if (App.Current.MainWindow != null) {
                ((MainWindow)App.Current.MainWindow).Topmost = false;
                Console.WriteLine("UninstallApp=================>");
            }
            // appType 3 is the value ResetUnAppList gives to NemuPlug entries.
            if (appInfo.appType == 3)
                UninstallAndroidApp(appInfo);
            else
                UninstallNormalApp(appInfo);
        }

        /// <summary>
        /// Shows the failure dialog on the dispatcher and rebuilds the lists only when the dialog
        /// returns true.
        /// </summary>
        private void ShowErrorWind(AppInfo appInfo) {
            if (App.Current != null)
                App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => {
                    var tip = "卸载应用【" + appInfo.appName + "】失败，请到系统添加或删除程序中尝试卸载。";
                    if (DialogUtils.ShowTipDialog(App.Current.MainWindow, tip, "卸载失败", "确定", "", "", false))
                        RemoveTheUnAppAndCheck();
                }));
        }

        private void DealUpAppOP(string name) {
            DealUpBtnClick(name);
        }

        /// <summary>
        /// Starts a download for the first update row with this name. The last argument is false on
        /// ARM builds and true otherwise.
        /// </summary>
        private void DealUpBtnClick(string name) {
            foreach (var theAppInfo in TheUpAppShowList) {
                if (theAppInfo.appName.Equals(name)) {
                    if (PubDef.ARM)
                        MainWindow.StartDownload(theAppInfo.appType, theAppInfo.appId, theAppInfo.appName, false);
                    else
                        MainWindow.StartDownload(theAppInfo.appType, theAppInfo.appId, theAppInfo.appName, true);
                    break;
                }
            }
        }

        /// <summary>
        /// Re-raises the wheel input as a MouseWheel event on the list box itself, so it bubbles
        /// from the list box to its ancestors. The original preview event is not marked handled.
        /// </summary>
        private void UpAppListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            UpAppListBox.RaiseEvent(eventArg);
        }

        /// <summary>
        /// Same forwarding as the update list, for the uninstall list.
        /// </summary>
        private void UnAppListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            UnAppListBox.RaiseEvent(eventArg);
        }

        /// <summary>
        /// Same forwarding as the update list, for the Android list.
        /// </summary>
        private void AnAppListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            AnAppListBox.RaiseEvent(eventArg);
        }

        /// <summary>
        /// Same forwarding as the update list, for the device list.
        /// </summary>
        private void NoAppListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            NoAppListBox.RaiseEvent(eventArg);
        }
        private void UnstallBtn_Click(object sender, RoutedEventArgs e) {
            // Handled stops the click from reaching the row beneath the button. The button's Tag
            // holds the app name, which is looked up in TheUnAppList.
            e.Handled = true;
            var key = (string)((Button)sender).Tag;
            AppInfo appInfo = null;
            foreach (var anApp in TheUnAppList) {
                if (anApp.appName.Equals(key)) {
                    appInfo = anApp;
                    break;
                }
            }
            if (appInfo != null) {
                var uninstallWindow = new UninstallWindow {
                    appInfo = appInfo,
                    Owner = App.Current.MainWindow
                };
                // The uninstall starts only when the confirmation dialog returns true.
                if (uninstallWindow.ShowDialog() == true)
                    UninstallApp(appInfo);
            }
        }

        private void UpBtn_Click(object sender, RoutedEventArgs e) {
            var tag = (string)((Button)sender).Tag;
            DealUpAppOP(tag);
        }

        /// <summary>
        /// Only State 0 apps start; entries already downloading or installing are skipped. X64First
        /// is used here, while DealUpBtnClick uses PubDef.ARM.
        /// </summary>
        private void UpAllBtn_Click(object sender, RoutedEventArgs e) {
            foreach (var dApp in TheUpAppList) {
                if (dApp.State == 0) MainWindow.StartDownload(dApp.appType, dApp.appId, dApp.appName, dApp.X64First);
            }
        }
        /// <summary>
        /// Error-page retry; RefreshBtn_Click makes the same call with true.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            MainWindow.ReloadByErrPage(false);
        }

        /// <summary>
        /// Maps the stored state for the info page. non gives 0. Otherwise State 5 becomes 3, and
        /// State 0 becomes 5 when updateFlg is 1 or 4 when it is not. Any other state passes
        /// through. Example: an idle app with an update opens with 5, the reverse of
        /// RefreshMyApps's 3-to-5 mapping.
        /// </summary>
        private void GoInfoPage(int id, List<AppInfo> list, bool non) {
            if (list == null) return;
            foreach (var app in list) {
                if (app.appId == id) {
                    var state = non ? 0 : app.State == 5 ? 3 :
                    app.State == 0 ? (app.updateFlg == 1 ? 5 : 4) :
                    app.State;
                    MainWindow.GoInfoPage(new JSAppData {
                        appId = app.appId,
                        name = app.appName,
                        precent = app.upPercent,
                        state = state
                    });
                    break;
                }
            }
        }

        private void RefreshBtn_Click(object sender, RoutedEventArgs e) {
            ((MainWindow)App.Current.MainWindow).ReloadByErrPage(true);
        }

        /// <summary>
        /// Refreshes the user info, then reloads the page, with the spinner only when refresh is
        /// true.
        /// </summary>
        public void UpDataUser(bool refresh) {
            PageDataContext.UpdateTheUserInfo();
            SetTheMinePage(refresh);
        }
        /// <summary>
        /// Tab index 0 is the update tab; it also reloads. The tab event is recorded on a
        /// background thread so the click does not wait on the network.
        /// </summary>
        private void UpTabBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            PageDataContext.SetThePageIndex(0);
            SetTheMinePage();
            new Thread(() => {
                PageNet.EventRecord(7, 1, "更新应用");
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Tab 1 shows the uninstall list without reloading it; the error state is cleared.
        /// </summary>
        private void UnTabBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            PageDataContext.SetThePageIndex(1);
            PageDataContext.SetNetError(0);
            new Thread(() => {
                PageNet.EventRecord(7, 1, "卸载应用");
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Tab 2 shows the device list, again without a reload.
        /// </summary>
        private void NoTabBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            PageDataContext.SetThePageIndex(2);
            PageDataContext.SetNetError(0);
            new Thread(() => {
                PageNet.EventRecord(7, 1, "同步应用");
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Ignore-tab highlight states: 1 on hover, 0 on leave, 2 while its window is open.
        /// </summary>
        private void IgnoTabBtn_MouseEnter(object sender, MouseEventArgs e) {
            Console.WriteLine("========IgnoTabBtn_MouseEnter========");
            PageDataContext.SetIgnoTabSel(1, false);
        }

        private void IgnoTabBtn_MouseLeave(object sender, MouseEventArgs e) {
            Console.WriteLine("========IgnoTabBtn_MouseLeave========");
            PageDataContext.SetIgnoTabSel(0, true);
        }

        /// <summary>
        /// After the modal ignore window closes, the page reloads without the spinner, so the
        /// update list is filtered against the current ignore list.
        /// </summary>
        private void IgnoTabBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            Console.WriteLine("========IgnoTabBtn_MouseLeftButtonDown========");
            PageDataContext.SetIgnoTabSel(2, false);
            var ignoWindow = new IgnoAppWindow {
                Owner = App.Current.MainWindow
            };
            ignoWindow.ShowDialog();
            PageDataContext.SetIgnoTabSel(0, false);
            SetTheMinePage(false);
        }

        private void AppIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // The Grid's Tag holds the appId, which is looked up in myApps.
            var id = (int)((Grid)sender).Tag;
            GoInfoPage(id, TheAppHasData.myApps, false);
        }

        /// <summary>
        /// Sets PopState on the first update row with this name: 1 while the row is hovered, 2
        /// while its tip is hovered, 0 on leave.
        /// </summary>
        private void SetThePopState(string name, int state) {
            foreach (var theAppInfo in TheUpAppShowList) {
                if (theAppInfo.appName.Equals(name)) {
                    theAppInfo.PopState = state;
                    break;
                }
            }
        }
        private void AppItem_MouseEnter(object sender, MouseEventArgs e) {
            var name = (string)((StackPanel)sender).Tag;
            SetThePopState(name, 1);
        }

        private void AppItem_MouseLeave(object sender, MouseEventArgs e) {
            var name = (string)((StackPanel)sender).Tag;
            SetThePopState(name, 0);
        }

        private void PopTip_MouseEnter(object sender, MouseEventArgs e) {
            var name = (string)((Grid)sender).Tag;
            SetThePopState(name, 2);
        }

        private void PopTip_MouseLeave(object sender, MouseEventArgs e) {
            var name = (string)((Grid)sender).Tag;
            SetThePopState(name, 0);
        }

        /// <summary>
        /// Adds the clicked app's current version to the ignore list, unless an entry with the same
        /// name and version exists. It then publishes the count, saves the list and rebuilds the
        /// update and device lists, the last two on background threads, and shows a toast.
        /// </summary>
        private void PopTip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            lock (lockTaskList) {
                e.Handled = true;
                var name = ((Grid)sender).Tag as string;
                foreach (var myApp in TheAppHasData.myApps) {
                    if (string.IsNullOrEmpty(myApp.appName) == false
                    && string.IsNullOrEmpty(name) == false
                    && myApp.appName.Equals(name)) {
                        var tempAppInfoIgno = new AppInfoIgno();
                        tempAppInfoIgno.appName = myApp.appName;
                        tempAppInfoIgno.versionNo = myApp.versionNo;
                        tempAppInfoIgno.iconImg = myApp.iconImg;
                        if (AppInsUtils.TheAppInfoIgonList == null) AppInsUtils.TheAppInfoIgonList = new List<AppInfoIgno>();
                        var first = true;
                        if (AppInsUtils.TheAppInfoIgonList != null) {
                            foreach (var matchInfoIgno in AppInsUtils.TheAppInfoIgonList) {
                                if (matchInfoIgno.appName.Equals(tempAppInfoIgno.appName) && matchInfoIgno.versionNo.Equals(tempAppInfoIgno.versionNo)) {
                                    first = false;
                                    break;
                                }
                            }
                        }
                        // A duplicate stops the search without adding; the count, save and rebuild
                        // still run.
                        if (!first) break;
                        AppInsUtils.TheAppInfoIgonList.Add(tempAppInfoIgno);
                        break;
                    }
                }
                PageDataContext.SetIgnoCount(AppInsUtils.TheAppInfoIgonList.Count);
                new Thread(() => {
                    Files.SaveTheIgnoreAppList(AppInsUtils.TheAppInfoIgonList);
                }) { IsBackground = true }.Start();

                new Thread(() => {
                    // Fetches with refresh false and rebuilds the update list so the newly ignored
                    // version drops out.
                    ResetUpAndNoAppList(false, false);
                    if (App.Current == null) return;
                    AppListInfo.ResetShowAppList(TheUpAppShowList, TheUpAppList);

                    AppListInfo.ResetShowAppList(TheNoAppShowList, TheNoAppList);

                    PageDataContext.SetUpPageAppCount(TheUpAppList.Count);
                }) { IsBackground = true }.Start();
                var mainWindow = (MainWindow)App.Current.MainWindow;
                mainWindow.ShowToast("已忽略此版本更新");
            }
        }
        private void LoginBtn_Click(object sender, RoutedEventArgs e) {
            // Opens the login dialog modally, owned by the main window.
            new LoginWindow { Owner = MainWindow }.ShowDialog();
        }

        /// <summary>
        /// The StackPanel's Tag holds the app name passed to GoInfoPageBy.
        /// </summary>
        private void NoInsAppCard_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            var appName = (string)((StackPanel)sender).Tag;
            MainWindow.GoInfoPageBy(appName);
        }

        private void NoInsAppBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            e.Handled = true;
            // The Border's Tag holds the appId; the first device app with that id starts
            // downloading.
            var id = (int)((Border)sender).Tag;
            foreach (var nApp in TheNoAppList) {
                if (nApp.appId.Equals(id)) {
                    MainWindow.StartDownload(nApp.appType, nApp.appId, nApp.appName, nApp.X64First);
                    break;
                }
            }
        }

        /// <summary>
        /// Like UpAllBtn_Click, only State 0 entries start.
        /// </summary>
        private void InstallAllBtn_Click(object sender, RoutedEventArgs e) {
            foreach (var nApp in TheNoAppList) {
                if (nApp.State == 0) MainWindow.StartDownload(nApp.appType, nApp.appId, nApp.appName, nApp.X64First);
            }
        }

        /// <summary>
        /// Tab 3 is the Android list; only the event is recorded, with no reload.
        /// </summary>
        private void AnTabBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            PageDataContext.SetThePageIndex(3);
            new Thread(() => {
                PageNet.EventRecord(7, 1, "安卓应用");
            }) { IsBackground = true }.Start();
        }

        private void OpenBtn_Click(object sender, RoutedEventArgs e) {
            e.Handled = true;
            var appName = (string)((Button)sender).Tag;
            var mainWindow = (MainWindow)App.Current.MainWindow;
            // Passes 3, the same value ResetUnAppList gives to NemuPlug apps.
            mainWindow.OpenTheApp(3, appName);
        }

        private void ProcessBtn_Click(object sender, RoutedEventArgs e) {
            var appName = (string)((Button)sender).Tag;
            DealUpBtnClick(appName);
        }

        /// <summary>
        /// Does the same as IgnoTabBtn_MouseLeftButtonDown.
        /// </summary>
        private void IgnoTabBtn_Click(object sender, RoutedEventArgs e) {
            PageDataContext.SetIgnoTabSel(2, false);
            var ignoWindow = new IgnoAppWindow {
                Owner = App.Current.MainWindow
            };
            ignoWindow.ShowDialog();
            PageDataContext.SetIgnoTabSel(0, false);
            SetTheMinePage(false);
        }
    }
}
