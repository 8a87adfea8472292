/*
 * Runs the main store window: a tab list beside five WebView2 pages (MainWeb, WallWeb, CateWeb,
 * SearchWeb, InfoWeb) that share one static CoreWebView2Environment, plus the native Mine,
 * Setting, PageHS and PageAbort panels. When the window loads, background threads fetch app data
 * and the tab list. GetTabPage waits for both the app data and the browser set-up before
 * ResetTheTabs binds the tabs on the dispatcher. Page script calls back through JavaScriptBridge,
 * exposed as "bridge", and the host pushes download progress to the pages as "downup"-prefixed
 * JSON through PostComand. Shared fields such as TheTabIndex, LoadingWeb and LastPage decide which
 * view becomes visible when loading ends, and Android app actions go through the emulator checks
 * in StartDownloadByAndroidApp, which return codes 0 to 3.
 */
using AppStore.Control;
using AppStore.Dialog;
using AppStore.Nemu;
using AppStore.NetWork;
using AppStore.Pages;
using AppStore.Utils;
using AppStore.WinPage;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace AppStore
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Picks one title and one loading animation by PubDef.THESET: 2 shows the Dorsalin pair,
        /// and every other value shows the Briveria pair. The icon is replaced only for 1 and 3, so
        /// other values keep the icon set in XAML. TheBridge is created here, before Window_Loaded
        /// starts the browsers, so it already exists when SetWebSettings registers it with each
        /// view.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            TheBridge = new JavaScriptBridge(this);
            BriveriaTitle.Visibility = PubDef.THESET != 2 ? Visibility.Visible : Visibility.Collapsed;
            DorsalinTitle.Visibility = PubDef.THESET == 2 ? Visibility.Visible : Visibility.Collapsed;
            BriveriaLoading.Visibility = PubDef.THESET != 2 ? Visibility.Visible : Visibility.Collapsed;
            DorsalinLoading.Visibility = PubDef.THESET == 2 ? Visibility.Visible : Visibility.Collapsed;
            if (PubDef.THESET == 1)
            {
                Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/briveria.ico"));
            }
            else if (PubDef.THESET == 3)
            {
                Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/rog.ico"));

            }
        }

        /// <summary>
        /// Win32 message id that WndProc checks to receive a string and a number sent from another
        /// process.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Static, so it is computed once when the class is first used and later PubDef changes do
        /// not reach any URL. THESET 3 always gives 4, otherwise the sum is used; for example
        /// CORLOR_SET 1 with THESET 2 gives theme 3.
        /// </summary>
        private static int theme = (PubDef.THESET == 3) ? 4 : PubDef.CORLOR_SET + PubDef.THESET;
        private static int arm = PubDef.ARM ? 1 : 0;
        /// <summary>
        /// Query fragment shared by the page URLs; with theme 3 on a non-ARM build it reads
        /// "theme=3&amp;arm=0".
        /// </summary>
        private static readonly string urlTheme = "theme=" + theme + "&arm=" + arm;

        /// <summary>
        /// Ends in "word=" so ShowSearchPage can append the escaped search text directly.
        /// </summary>
        private static readonly string SERACH_URL = NetWorks.BaseUrl + "/as/web/h5/cate/index.html#/search?" + urlTheme + "&word=";

        private static readonly string NONE_URL = NetWorks.BaseUrl + "/as/web/h5/cate/index.html#/none";

        /// <summary>
        /// Ends in "&amp;" because GoInfoPage appends appId, state and pecent parameters.
        /// </summary>
        private static readonly string INFO_URL = NetWorks.BaseUrl + "/as/web/h5/cate/index.html#/info?" + urlTheme + "&";

        /// <summary>
        /// Ends in "&amp;" because ShowPageByTab appends appPageId for the selected server tab; the
        /// path segment comes from PubDef.MainUrlPath.
        /// </summary>
        private static readonly string BR_URL = NetWorks.BaseUrl + "/as/web/" + PubDef.MainUrlPath + "/index.html#/home-page?" + urlTheme + "&";

        private static readonly string CATE_URL = NetWorks.BaseUrl + "/as/web/h5/cate/index.html#/?" + urlTheme;

        /// <summary>
        /// Carries the theme but not the arm flag, unlike the URLs built from urlTheme.
        /// </summary>
        private static readonly string WALL_URL = "https://www.upupoo.com/briveria/index.html#/briveria?theme=" + theme;

        /// <summary>
        /// Chosen by NetWorks.IS_REAL; ShowTheThrPage appends the user token, or "000000" when
        /// nobody is logged in.
        /// </summary>
        private static readonly string THIRD_URL = NetWorks.IS_REAL ? "https://member.example/?channel=memberapply&accesstoken=" : "https://memberq.example/?channel=memberapply&accesstoken=";

        /// <summary>
        /// Index into tabPageInfos of the tab being shown; -1 until the first ChangeInfoZoneBy.
        /// Several methods index tabPageInfos with it directly, so it must stay in range once tabs
        /// are bound.
        /// </summary>
        private int TheTabIndex = -1;
        /// <summary>
        /// Set by TabList_SelectionChanged and cleared on mouse-up. Grid_MouseLeftButtonUp reads it
        /// together with TheTabClick to tell a click on the already selected tab, where no
        /// selection change fired, from a real tab change.
        /// </summary>
        private bool TheTabChanged = false;
        private bool TheTabClick = false;

        /// <summary>
        /// Width the pages are laid out for. Window_SizeChanged and JustTestStr both write it, and
        /// ReloadWebIf divides the reported page width by it to get the zoom.
        /// </summary>
        private static float WEB_PAGE_WIDTH = 1040;

        /// <summary>
        /// Server tabs followed by the fixed local tabs, rebuilt by GetTabPage; with THESET 2 an AI
        /// tab is placed at index 0. TabList is bound to this same object.
        /// </summary>
        private List<PageInfo> tabPageInfos = null;
        /// <summary>
        /// The web view that was visible before the info page opened, restored by GobackReal.
        /// CollapsedTabs clears it, so any loading end that collapses pages also forgets it.
        /// </summary>
        private WebView2 LastPage = null;

        private StackPanel ErrPage = null;
        private UpdateInfo UpdateInfo = null;
        /// <summary>
        /// Created once by StartCheckNetThread and never cleared, so the retry loop can be started
        /// only once per window.
        /// </summary>
        private Thread TheCheckThread = null;
        /// <summary>
        /// True while the tabs come only from the cache; the retry loop keeps refetching until a
        /// fetch succeeds and clears it.
        /// </summary>
        private bool NeedGetTabs = false;
        private Thread IconLoadThread = null;
        /// <summary>
        /// Static so that a replacement MainWindow, StartCardWindow and PriUpWindow reuse the
        /// environment; DealWebView2IniFail sets it to null to force a new one in a new folder.
        /// </summary>
        public static CoreWebView2Environment CoreWebView2Env = null;
        private JavaScriptBridge TheBridge = null;
        /// <summary>
        /// Makes DealWebView2IniFail act only once per window, since InitTheBrowsers and all five
        /// initialization handlers can each report a failure.
        /// </summary>
        private bool WebView2IniFail = false;
        public bool HasUpdateWeb = false;
        /// <summary>
        /// The first successful navigation ends loading at once; later ones go through the 200 ms
        /// burst check in Browser_NavigationCompleted.
        /// </summary>
        private bool NavigatedOnce = false;
        /// <summary>
        /// Set once under lockTimeError by DealTimeErr. After that, navigations end in the error
        /// page, NormalWindow does nothing and GetTabPage stops before binding tabs.
        /// </summary>
        private bool TimeErrorCheck = false;
        private object lockTimeError = new object();
        /// <summary>
        /// Kept in a field so CloseTheWindow removes the same delegate instance that Window_Loaded
        /// added.
        /// </summary>
        private HwndSourceHook TheHwndSourceHook;
        /// <summary>
        /// Whether the emulator popup should be open. Dragging, minimizing and deactivating close
        /// the popup, and the code reopens it from this flag afterwards.
        /// </summary>
        private bool MumuPopShoudShow = false;
        /// <summary>
        /// Result of AiPcPlugs.CheckAiPcShow, set in GetTabPage before the tabs are bound;
        /// ResetTheTabs and StoreBtn_MouseLeftButtonDown switch the store button between AI and
        /// store modes on it.
        /// </summary>
        public bool AiHasSet = false;

        /// <summary>
        /// Only one start card is tracked; StartCardClose clears it, and Window_StateChanged
        /// minimizes and restores it with this window.
        /// </summary>
        private StartCardWindow TheStartCardWindow = null;
        private double? originalMaxHeight;
        private double? originalMaxWidth;
        /// <summary>
        /// Size captured in Window_Loaded after the edge adjustment; ShowStartCardIf restores it
        /// before showing the start card.
        /// </summary>
        private double originalHeight;
        private double originalWidth;
        /// <summary>
        /// Guards AddTheCallBackIf so DownloadUpdate is registered with DownloadCard only once.
        /// </summary>
        private bool hasSet = false;

        /// <summary>
        /// Host object handed to every page as "bridge". AutoDual and ComVisible give WebView2 the
        /// COM dispatch interface it needs, so each public method here can be called from page
        /// script. Most methods only forward to the owning MainWindow, and the few with logic build
        /// JSON for the page or parse the page's JSON.
        /// </summary>
        [ClassInterface(ClassInterfaceType.AutoDual)]
        [ComVisible(true)]
        public class JavaScriptBridge
        {
            private MainWindow MainWindow = null;
            private float TheLastWebWidth = WEB_PAGE_WIDTH;
            /// <summary>
            /// One bridge instance serves all five views, so only the first usable "ASreal:" report
            /// from any page changes the zoom.
            /// </summary>
            private bool ZoomNeed = true;
            public JavaScriptBridge(MainWindow window)
            {
                MainWindow = window;
            }

            public void PageClick()
            {
                MainWindow.PageClick(true);
            }

            public string GetTheHeader()
            {
                return MainWindow.GetTheHeader();
            }

            public string GetTheInfoStr()
            {
                return MainWindow.GetTheInfoStr();
            }

            public string GetAppValue(string key)
            {
                return MainWindow.GetAppValue(key);
            }

            /// <summary>
            /// Adds one installed app unless an entry with the same name is already in jsList.
            /// GetDownloadApps adds active and installing apps first, so their entries win over
            /// these. Entries added here always have state 0 and percent 0, and the reported
            /// version may be raised by matching entries in the ignore list.
            /// </summary>
            private void AddNormalApp(List<JSAppData> jsList, string appVersionNo, string appPackageName, int appType, bool armFirst)
            {
                List<AppInfoIgno> ignoreList = AppInsUtils.TheAppInfoIgonList;
                if (string.IsNullOrEmpty(appVersionNo))
                {
                    // An empty version becomes this high placeholder before any comparison with
                    // the ignore list.
                    appVersionNo = "9999.9999.999";
                }
                // Duplicate check by exact package name; the first entry added for a name is kept.
                bool needadd = true;
                foreach (JSAppData one in jsList)
                {
                    if (one.name.Equals(appPackageName))
                    {
                        needadd = false;
                        break;
                    }
                }
                if (needadd)
                {
                    string flagver = appVersionNo;
                    // Folds every matching ignore entry in turn. The "all versions" literal forces
                    // a placeholder version and stops the loop. Otherwise, whenever
                    // CheckVersionNew(ignoredVersion, current) returns true, the ignored version
                    // replaces the current one, so later entries compare against the value updated
                    // so far.
                    foreach (AppInfoIgno one in ignoreList)
                    {
                        if (!string.IsNullOrEmpty(one.appName) && !string.IsNullOrEmpty(one.versionNo) && one.appName.Equals(appPackageName))
                        {
                            if (one.versionNo.Equals("所有版本"))
                            {
                                flagver = "999999999.99";
                                break;
                            }
                            if (AppInsUtils.CheckVersionNew(one.versionNo, flagver))
                            {
                                flagver = one.versionNo;
                            }
                        }
                    }
                    JSAppData aloneData = new JSAppData
                    {
                        name = appPackageName,
                        state = 0,
                        precent = 0,
                        appType = appType,
                        versionNo = flagver,
                        armFirst = armFirst
                    };
                    jsList.Add(aloneData);
                }
            }

            /// <summary>
            /// Builds the JSON list the page uses for button states, in this order: active
            /// downloads keep their state modulo 10, installing apps are forced to state 3,
            /// installed desktop apps are added as type 0 and Android apps as type 3. The last two
            /// are skipped when a same-named entry already exists. For example an AppInfo with
            /// State 13 is reported as state 3. Only when the three desktop lists are all null does
            /// it return "[]" at once.
            /// </summary>
            public string GetDownloadApps()
            {
                List<AppInfo> appInfos = MainWindow.DownloadCard.GetDownloadApps();
                List<AppInfoRes> appInfosRes = AppInsUtils.GetTheAppsFromRes(false);
                List<AppInfo> setInstallList = MainWindow.DownloadCard.GetInstallApps();
                List<AndroidAppData> androidAppDatas = Nemu.NemuPlug.GetAndroidAppDataList();

                if (appInfos == null && appInfosRes == null && setInstallList == null)
                {
                    return "[]";
                }
                List<JSAppData> jslist = new List<JSAppData>();
                if (appInfos != null)
                {
                    foreach (AppInfo one in appInfos)
                    {
                        // The placeholder is written into the AppInfo object taken from the list,
                        // not into a separate copy made here.
                        if (string.IsNullOrEmpty(one.versionNo)) //假的
                        {
                            one.versionNo = "9999.9999.999";
                        }
                        JSAppData aloneData = new JSAppData
                        {
                            name = one.appName,
                            state = one.State % 10,
                            precent = one.upPercent,
                            versionNo = one.versionNo,
                            armFirst = one.UseArm
                        };
                        jslist.Add(aloneData);
                    }
                }

                foreach (AppInfo one in setInstallList)
                {
                    if (string.IsNullOrEmpty(one.versionNo)) //假的
                    {
                        one.versionNo = "9999.9999.999";
                    }
                    JSAppData aloneData = new JSAppData
                    {
                        name = one.appName,
                        state = 3,
                        precent = one.upPercent,
                        versionNo = one.versionNo,
                        armFirst = one.UseArm
                    };
                    jslist.Add(aloneData);
                }

                if (appInfosRes != null)
                {
                    foreach (AppInfoRes one in appInfosRes)
                    {
                        AddNormalApp(jslist, one.versionNo, one.packageName, 0, one.IsArm);
                    }
                }

                foreach (AndroidAppData one in androidAppDatas)
                {
                    AddNormalApp(jslist, one.versionNo, one.packageName, 3, false);
                }

                return NetWorks.ObjectToJson(jslist);
            }
            /// <summary>
            /// The page sends armFirst and DealWebBtnClick takes X64First, so the flag is inverted
            /// on the way.
            /// </summary>
            public void StartDownload(string theDownAppStr)
            {
                Console.WriteLine("StartDownloadApp theDownAppStr===>" + theDownAppStr);
                JSAppDownData theDownApp = (JSAppDownData)NetWorks.JsonToObject(theDownAppStr, new JSAppDownData());
                MainWindow.StartDownload(theDownApp.appType, theDownApp.appId, theDownApp.appName, !theDownApp.armFirst);
            }

            public void OpenApp(string theDownAppStr)
            {
                JSAppDownData theDownApp = (JSAppDownData)NetWorks.JsonToObject(theDownAppStr, new JSAppDownData());
                MainWindow.OpenTheApp(theDownApp.appType, theDownApp.appName);
            }

            /// <summary>
            /// Reads only messages that start with "ASreal:" and only until ZoomNeed turns false.
            /// For example "ASreal:1300" with WEB_PAGE_WIDTH 1040 calls ReloadWebIf(1300), which
            /// sets a zoom of 1.25, and then stores 1300 as the page width. A width equal to the
            /// current one only turns ZoomNeed off. A parse failure is swallowed before ZoomNeed
            /// changes, so the next report is tried again.
            /// </summary>
            public void JustTestStr(string message)
            {
                if (string.IsNullOrEmpty(message))
                {
                    return;
                }
                Console.WriteLine("JustTestStr===>" + message);

                string prestr = "ASreal:";
                if (message.StartsWith(prestr) && ZoomNeed)
                {
                    try
                    {
                        float width = float.Parse(message.Substring(prestr.Length));
                        if (width == WEB_PAGE_WIDTH)
                        {
                            ZoomNeed = false;
                            return;
                        }
                        MainWindow.ReloadWebIf(width);
                        WEB_PAGE_WIDTH = width;
                        ZoomNeed = false;
                    }
                    catch
                    {

                    }
                }
            }

            /// <summary>
            /// An empty URL shows a "no privacy policy" toast. Only absolute http and https URLs
            /// are opened; anything else returns silently. The URL goes through the shell, so the
            /// system's default handler opens it, and a launch failure is swallowed.
            /// </summary>
            public void OpenUrl(string url)
            {
                if (url == null || url.Length == 0)
                {
                    MainWindow.ShowToast("没有隐私政策");
                    return;
                }
                Uri target;
                if (!Uri.TryCreate(url, UriKind.Absolute, out target)
                    || (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps))
                {
                    return;
                }
                try
                {
                    System.Diagnostics.Process openUrl = new System.Diagnostics.Process();
                    openUrl.StartInfo.FileName = target.AbsoluteUri;
                    openUrl.StartInfo.UseShellExecute = true;
                    openUrl.Start();
                }
                catch
                {

                }
            }

            public void GoDetail(string app)
            {
                JSAppData param = (JSAppData)NetWorks.JsonToObject(app, new JSAppData());
                MainWindow.GoInfoPage(param);
            }

            public void GoBack()
            {
                MainWindow.GobackReal();
            }

            /// <summary>
            /// Refreshes the installed-app data synchronously before looking the wallpaper app up
            /// by its display name, so the answer reflects the current install state.
            /// </summary>
            public bool CheckWallAppInstalled()
            {
                AppInsUtils.GetTheAppHasData(true);
                return AppInsUtils.CheckHasInstalled("UPUPOO动态壁纸");
            }

            public void InstallWallApp()
            {
                MainWindow.GoInfoPageBy("UPUPOO动态壁纸");
            }

            /// <summary>
            /// Opens the app as type 0 when it is installed, otherwise searches the store and opens
            /// its detail page.
            /// </summary>
            public void InstallOrOpenWallApp()
            {
                if (CheckWallAppInstalled())
                {
                    MainWindow.OpenTheApp(0, "UPUPOO动态壁纸");
                }
                else
                {
                    InstallWallApp();
                }
            }
        }



        /// <summary>
        /// Records the desired state as well as applying it, so the handlers that close the popup
        /// can reopen it later.
        /// </summary>
        public void SetMumuPopShow(bool show)
        {
            MumuPopShoudShow = show;
            MumuPop.IsOpen = show;
        }

        /// <summary>
        /// Chosen once in Window_Loaded; LoadingError and CollapsedTabs work on whichever panel
        /// this returns.
        /// </summary>
        private StackPanel GetTheErrPage()
        {
            if (PubDef.THESET == 2)
            {
                return ErrorDorsalinPage;
            }
            return ErrorBriveriaPage;
        }

        /// <summary>
        /// Runs once on the UI thread and starts everything else. The window is pulled in from a
        /// left or top edge under 10 px; in that case it shrinks by 40 and the matching minimum
        /// size is not set. The -32000 position is left alone. The original size is saved before
        /// MaxWidth is raised.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Left < 10 && Left != -32000)
            {
                Left = 10;
                Width -= 40;
            }
            else
            {
                MinWidth = 1245;
            }
            if (Top < 10 && Top != -32000)
            {
                Top = 10;
                Height -= 40;
            }
            else
            {
                MinHeight = 728;
            }

            originalMaxHeight = MaxHeight;
            originalMaxWidth = MaxWidth;
            originalHeight = Height;
            originalWidth = Width;

            // Lifts the width cap; UpdateMaxSize sets MaxWidth and MaxHeight again when the
            // display settings change.
            MaxWidth = 100000;
            Files.LogTitle();

            System.Windows.Application.Current.MainWindow = this;
            // Set once by InitTheBrowsers, on success or failure, and waited on by the GetTabPage
            // thread, so the tabs are bound only after the browsers exist. It must be created
            // before both calls, and InitTheBrowsers returns at its first await, so they run side
            // by side.
            AutoResetEvent block = new AutoResetEvent(false);

            GetTheAppsByThread(block);
            InitTheBrowsers(block);
            ((App)System.Windows.Application.Current).SetNotifyIcon();
            // Listens for the restore message and WM_COPYDATA from other processes; CloseTheWindow
            // removes this same hook.
            TheHwndSourceHook = new HwndSourceHook(WndProc);
            (PresentationSource.FromVisual(this) as HwndSource).AddHook(TheHwndSourceHook);
            Mine.SetMainWindow(this);
            // Needed before any CollapsedTabs or LoadingError runs. Those calls come from
            // dispatcher callbacks and the awaited browser set-up, which run after this handler
            // returns.
            ErrPage = GetTheErrPage();
            // Gives DownloadCard the callback for the badge count shown by DownloadCountUp.
            DownloadCard.InitTheCard(new DownloadCard.DownloadCountUp(DownloadCountUp));

            CheckToastWinByStart();
            AddTheCallBackIf();    
            CheckAndDelWebCache();
        }

        /// <summary>
        /// Both steps start their own background threads, so this returns at once.
        /// </summary>
        private void CheckToastWinByStart()
        {
            LogginBySettings();
            CheckThePriVersion();
        }

        /// <summary>
        /// Deletes old browser cache folders on a background thread. A folder is kept when it is
        /// the current PATH_WEB or when its path starts with the prefix PATH_WEB_DIR + VERSION +
        /// today's month and day; every other folder is deleted. A missing root or a folder that
        /// cannot be deleted is skipped without error.
        /// </summary>
        private void CheckAndDelWebCache()
        {
            new Thread(() =>
            {
                try
                {
                    string[] cacheDirs = Directory.GetDirectories(Files.WEB_CACHE_PATH);
                    if (cacheDirs == null || cacheDirs.Length == 0)
                    {
                        return;
                    }
                    foreach (string dir in cacheDirs)
                    {
                        if (!string.IsNullOrEmpty(dir) && !dir.Equals(Files.PATH_WEB))//not cur
                        {
                            if (!dir.StartsWith(Files.WEB_CACHE_PATH + PubDef.PATH_WEB_DIR + PubDef.VERSION + DateTime.Now.ToString("MMdd"))) //not today cache
                            {
                                try
                                {
                                    Directory.Delete(dir, true);
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }).Start();
        }

        /// <summary>
        /// Starts two background threads joined by wlock. One loads app data and sets wlock; the
        /// other fetches the tabs and waits on wlock, and also on block when it is not null, before
        /// binding. Retry callers pass null for block, so they do not wait for the browsers again.
        /// Each call makes its own wlock, and GetTabPage disposes it after one wait.
        /// </summary>
        private void GetTheAppsByThread(AutoResetEvent block)
        {
            AutoResetEvent wlock = new AutoResetEvent(false);

            new Thread(() =>
            {
                GetTheAppsReal(false, wlock);
            })
            { IsBackground = true }.Start();

            new Thread(() =>
            {
                GetTabPage(true, wlock, block);
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Each step has its own try, so a failing step does not skip the later ones. wlock is
        /// always set at the end, so the GetTabPage thread waiting on it cannot block forever.
        /// </summary>
        private void GetTheAppsReal(bool reload, AutoResetEvent wlock)
        {
            try
            {
                AppInsUtils.GetNameMapping();
            }
            catch
            {

            }
            try
            {
                AppInsUtils.RefreshTheStartMenuList();
            }
            catch
            {

            }
            try
            {
                AppInsUtils.GetTheAppHasData(true);
            }
            catch
            {

            }
            wlock?.Set();
        }

        /// <summary>
        /// Records a page-click event on a background thread, so the UI never waits on the network
        /// call.
        /// </summary>
        private void SendTheClickMsg(string page)
        {
            new Thread(() => { PageNet.EventRecord(1, 1, page); })
            { Name = "ClickMsgRecord=>" + page, IsBackground = true }.Start();
        }

        /// <summary>
        /// Only logs the failure kind, exit code, reason and description; no view is reloaded or
        /// recreated here.
        /// </summary>
        public void WebProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            Files.Log("TEventArgs ProcessFailedKind ProcessFailedKind==>" + e.ProcessFailedKind.ToString());
            Files.Log("TEventArgs ProcessFailedKind ExitCode==>" + e.ExitCode.ToString());
            Files.Log("TEventArgs ProcessFailedKind Reason==>" + e.Reason.ToString());
            Files.Log("TEventArgs ProcessFailedKind ProcessDescription==>" + e.ProcessDescription);

        }

        /// <summary>
        /// async void, so the caller gets control back at the first await. The environment is
        /// created only when the static field is empty, using Files.PATH_WEB as the user data
        /// folder and passing the extra browser argument. Each view is then initialized in turn,
        /// which raises its initialization-completed handler where SetWebSettings runs. block is
        /// set on both paths so GetTabPage never waits forever, and a failure also goes through
        /// DealWebView2IniFail.
        /// </summary>
        private async void InitTheBrowsers(AutoResetEvent block)
        {
            try
            {
                if (CoreWebView2Env == null)
                {
                    CoreWebView2EnvironmentOptions opt = new CoreWebView2EnvironmentOptions(null, null, null, false)
                    {
                        AdditionalBrowserArguments = "--disable-features=RendererCodeIntegrity"
                    };
                    CoreWebView2Env = await CoreWebView2Environment.CreateAsync(null, Files.PATH_WEB, opt);

                }
                await MainWeb.EnsureCoreWebView2Async(CoreWebView2Env);
                await WallWeb.EnsureCoreWebView2Async(CoreWebView2Env);
                await CateWeb.EnsureCoreWebView2Async(CoreWebView2Env);
                await SearchWeb.EnsureCoreWebView2Async(CoreWebView2Env);
                await InfoWeb.EnsureCoreWebView2Async(CoreWebView2Env);
                MainWeb.CoreWebView2.ProcessFailed += WebProcessFailed;
                WallWeb.CoreWebView2.ProcessFailed += WebProcessFailed;
                CateWeb.CoreWebView2.ProcessFailed += WebProcessFailed;
                SearchWeb.CoreWebView2.ProcessFailed += WebProcessFailed;
                InfoWeb.CoreWebView2.ProcessFailed += WebProcessFailed;
                block.Set();

            }
            catch (Exception e)
            {
                Files.Log("InitTheBrowsers e===>" + e.Message);
                DealWebView2IniFail();
                block.Set();
            }
        }

        /// <summary>
        /// ProMsg.msg only brings the window forward. For WM_COPYDATA, lParam points to a
        /// COPYDATASTRUCT: dwData becomes App.msgId and lpData becomes App.msgStr, and DealOutMsg
        /// then acts on them. handled is never set, so WPF still processes every message.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == ProMsg.msg)
            {
                Files.Log("==========WndProc=======================" + msg.ToString());
                try
                {
                    NormalWindow();
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
            }

            if (WM_COPYDATA == msg)
            {
                try
                {
                    Files.Log("==========WndProc WM_COPYDATA=======================");
                    ProMsg.COPYDATASTRUCT cds = (ProMsg.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(ProMsg.COPYDATASTRUCT));
                    Files.Log("=====WndProc WM_COPYDATA===========" + cds.dwData.ToString());
                    Files.Log("=====WndProc WM_COPYDATA===========" + cds.lpData);

                    ((App)System.Windows.Application.Current).msgId = cds.dwData.ToInt32();
                    ((App)System.Windows.Application.Current).msgStr = cds.lpData;

                    DealOutMsg();
                }
                catch
                {
                }
            }
            return hwnd;
        }

        /// <summary>
        /// Waits two seconds on a background thread before logging in from saved credentials.
        /// </summary>
        private void LogginBySettings()
        {
            new Thread(() =>
            {
                System.Threading.Thread.Sleep(2000);
                LoginBySave();
            })
            { Name = "LogginBySettings", IsBackground = true }.Start();
        }

        /// <summary>
        /// Blocking call on the background thread from LogginBySettings. Only the control updates
        /// are sent to the dispatcher. CheckUpdate runs afterwards on the same thread, so the
        /// update check already sees the logged-in user's mobile number.
        /// </summary>
        private void LoginBySave()
        {
            UserInfo userInfo = UserUtils.LoginBySave();
            if (userInfo != null)
            {
                if (System.Windows.Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    if (userInfo != null)
                    {
                        PopEditBtn.Visibility = System.Windows.Visibility.Visible;
                        PopUserName.Text = userInfo.nickName;
                        UserName.Text = userInfo.nickName;
                        PopLoginBtn.Content = "退出登录";
                        if (userInfo.headImg != null)
                        {
                            try
                            {
                                System.Windows.Media.Imaging.BitmapImage TheHeaderImg = new System.Windows.Media.Imaging.BitmapImage(new Uri(userInfo.headImg, UriKind.Absolute));
                                UserHeader.Source = TheHeaderImg;
                                PopUserHeader.Source = TheHeaderImg;
                            }
                            catch
                            {
                            }
                        }
                    }

                    PageAbort.UpDataUser();
                    Mine.UpDataUser(GetIfRefreshMinePage());
                }));
            }
            CheckUpdate(false);
        }

        /// <summary>
        /// True only when the current tab's content is "MINE"; index 0 never counts, and neither
        /// does a missing tab list.
        /// </summary>
        private bool GetIfRefreshMinePage()
        {
            bool refresh = false;
            if (tabPageInfos != null)
            {
                if (TheTabIndex > 0 && TheTabIndex < tabPageInfos.Count)
                {
                    string content = tabPageInfos[TheTabIndex].content;
                    if (content != null && content.Equals("MINE"))
                    {
                        refresh = true;
                    }
                }
            }
            return refresh;
        }

        /// <summary>
        /// Always adds the record to DownloadCard.DownloadFiles; the whole list is written to disk
        /// only when save is true.
        /// </summary>
        public void SaveUpdateCache(string filePath, bool save, string version)
        {
            DownloadCard.DownloadFiles.Add(AppStore.Utils.Files.GetTheFileCache(filePath, version));
            if (save)
            {
                AppStore.Utils.Files.SaveTheDownloadFiles(DownloadCard.DownloadFiles);
            }
        }

        private bool CheckUpFile(string filePath, string version)
        {
            FileCache current = AppStore.Utils.Files.GetTheFileCache(filePath, version);
            if (DownloadCard.DownloadFiles != null)
            {
                foreach (FileCache one in DownloadCard.DownloadFiles)
                {
                    if (one.Path.Equals(filePath))
                    {
                        return one.Size == current.Size && one.Hash == current.Hash && one.Version != null && one.Version.Equals(version);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Both arguments come from the finished download. The dialog is shown modally on the UI
        /// thread with the UpdateInfo stored by the last CheckUpdate.
        /// </summary>
        public void DownloadComplete(string tag, string filePath)
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                new UpAutoWindow() { UpdateInfo = UpdateInfo, Owner = this, FilePath = filePath }.ShowDialog();
            }));
        }

        public void DownloadProgress(string tag, long size, int present, long peace)
        {

        }

        private void SetTheSettingsUpflag(bool set)
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                Setting.SetTheUpFlag(set);
            }));
        }

        /// <summary>
        /// Makes a blocking network call, so it runs on whichever thread calls it, such as the
        /// login thread. No update clears the settings badge. An update sets the badge and opens
        /// UpdateWindow when auto-update is on (1), when the caller asked for feedback, or when the
        /// update is enforced.
        /// </summary>
        public void CheckUpdate(bool showToat)
        {
            string code = UserUtils.UserInfo == null ? "" : UserUtils.UserInfo.mobile;
            string version = ResUtils.GetVersion();
            UpdateInfo = Apps.CheckUpgrade(code, version, showToat);
            if (UpdateInfo == null)
            {
                SetTheSettingsUpflag(false);
                return;
            }
            SetTheSettingsUpflag(true);
            string targetPath = Utils.Files.FILE_DOWNLOAD_DIR_PATH + "/" + FindResource("AppName")?.ToString() + "升级程序" + UpdateInfo.versionName + ".exe";
            if (SettingUtils.TheSettings.AutoUpdate == 1 || showToat || UpdateInfo.isEnforced == 1)
            {

                if (System.Windows.Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    new UpdateWindow() { UpdateInfo = UpdateInfo, Owner = this }.ShowDialog();
                }));
            }
        }

        /// <summary>
        /// Runs on the UI thread; a count of 0 hides the badge and any other value shows it as
        /// text.
        /// </summary>
        public void DownloadCountUp(int count)
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {

                if (count == 0)
                {
                    DownNumberBorder.Visibility = Visibility.Hidden;
                    return;
                }
                DownNumberBorder.Visibility = Visibility.Visible;
                DownNumber.Text = count.ToString();
            }));
        }

        public void AddTheCallBackIf()
        {
            if (!hasSet)
            {
                DownloadCard.AddTheCallBack(new DownloadCard.DownloadUpdate(DownloadUpdate));
                hasSet = true;
            }
        }

        /// <summary>
        /// Sends each progress change from DownloadCard to every page as "downup" followed directly
        /// by the JSON of name, state and percent; canceled is not included.
        /// </summary>
        public void DownloadUpdate(string name, int state, int precent, bool canceled)
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            string jsonStr = NetWorks.ObjectToJson(new JSAppData()
            {
                name = name,
                state = state,
                precent = precent
            });
            string comand = "downup" + jsonStr;
            PostComand(comand);
        }

        /// <summary>
        /// Posts on the UI thread, where WebView2 requires its calls to run. Views whose
        /// CoreWebView2 is not yet created are skipped, and WallWeb never receives these commands.
        /// </summary>
        private void PostComand(string comand)
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                if (MainWeb.CoreWebView2 != null)
                {
                    MainWeb.CoreWebView2.PostWebMessageAsString(comand);
                }
                if (SearchWeb.CoreWebView2 != null)
                {
                    SearchWeb.CoreWebView2.PostWebMessageAsString(comand);
                }
                if (InfoWeb.CoreWebView2 != null)
                {
                    InfoWeb.CoreWebView2.PostWebMessageAsString(comand);
                }
                if (CateWeb.CoreWebView2 != null)
                {
                    CateWeb.CoreWebView2.PostWebMessageAsString(comand);
                }
            }));
        }

        /// <summary>
        /// Loops only while NeedGetTabs is true. Each round starts a new fetch, then waits five
        /// one-second steps and checks after each step whether the application is gone. Because
        /// TheCheckThread is never cleared, a second call does nothing even after the loop has
        /// ended.
        /// </summary>
        private void StartCheckNetThread()
        {
            if (TheCheckThread != null)
            {
                return;
            }

            TheCheckThread = new Thread(() =>
            {
                while (NeedGetTabs)
                {
                    if (System.Windows.Application.Current == null)
                    {
                        return;
                    }
                    GetTheAppsByThread(null);
                    for (int i = 0; i < 5; i++)
                    {
                        try
                        {
                            Thread.Sleep(1000);
                        }
                        catch
                        {
                        }
                        if (System.Windows.Application.Current == null)
                        {
                            return;
                        }
                    }
                }
            });
            TheCheckThread.Name = "检查网络";
            TheCheckThread.IsBackground = true;
            TheCheckThread.Start();

        }

        /// <summary>
        /// Removes the saved icon first and gives up if it cannot be removed, so the old file is
        /// kept. A leftover ".tmp" file is removed on a best-effort basis before the download
        /// starts.
        /// </summary>
        private void DownloadTabIcon(string icon, string url, string path)
        {
            FileDownTask ditask = new FileDownTask(icon, url, path, IconDownloadComplete, null);
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch
                {
                    return;
                }
            }
            if (File.Exists(path + ".tmp"))
            {
                try
                {
                    File.Delete(path + ".tmp");
                }
                catch
                {
                }
            }
            ditask.DownloadFile(true, false);
        }

        public void IconDownloadComplete(string tag, string filePath)
        {

        }

        /// <summary>
        /// Re-entrance flag for GetTabPage. It is set at the start and cleared in three places: the
        /// no-network branch that already has tabs, the early exit when the application is gone,
        /// and the end of ResetTheTabs on the dispatcher.
        /// </summary>
        private bool DealTabPage = false;

        /// <summary>
        /// Runs on a background thread. It remembers the current tab's name and fetches the server
        /// tabs. If the fetch fails it falls back to cached tabs, or only refreshes the Mine page
        /// when tabs are already shown. It then picks icons by variant, appends the local tabs, and
        /// after both waits hands off to ResetTheTabs. Only a successful fetch brings back the
        /// previously selected tab by name.
        /// </summary>
        private void GetTabPage(bool reload, AutoResetEvent wlock, AutoResetEvent block, bool needCheckThread = true)
        {
            if (DealTabPage)
            {
                return;
            }
            DealTabPage = true;
            bool hasSucNet = false;

            string name = null;
            if (tabPageInfos != null && TheTabIndex >= 0 && tabPageInfos.Count > TheTabIndex)
            {
                name = tabPageInfos[TheTabIndex].name;
            }
            // Null means the fetch failed; the method then takes one of the two offline branches
            // below.
            List<PageInfo> Pages = PageNet.GetTabPages();
            int index = 0;
            if (Pages == null)
            {
                if (tabPageInfos == null)
                {
                    NeedGetTabs = true;
                    if (needCheckThread)
                    {
                        // Starts the retry loop only on the first failure with no tabs yet; the
                        // loop's own calls still reach here with needCheckThread true, but
                        // StartCheckNetThread returns early.
                        StartCheckNetThread();
                    }
                    // Cached tabs point their icons at the local files that the icon download
                    // thread in ResetTheTabs writes under FILE_TAB_SAVE_PATH.
                    tabPageInfos = AppStore.Utils.Files.GetTheTabInfoFromCache();
                    foreach (PageInfo one in tabPageInfos)
                    {
                        one.logo = AppStore.Utils.Files.FILE_TAB_SAVE_PATH + "\\" + one.name + "_logo.png";
                        one.unLogo = AppStore.Utils.Files.FILE_TAB_SAVE_PATH + "\\" + one.name + "_unLogo.png";
                    }
                }
                else
                {
                    DealTabPage = false;
                    // With tabs already shown, a failed refresh changes the UI only when the
                    // current tab is the Mine tab, matched by its display name.
                    if (string.IsNullOrEmpty(name) || !name.Equals("我的应用"))
                    {
                        return;
                    }
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        LoadingEnd();
                        Mine.SetTheMinePageNoNet();
                    }));
                    return;
                }
            }
            else
            {
                // Resets the tab to return to after an AI tab, since the indexes may shift in the
                // new list.
                TheTabIndexLast = -1;
                hasSucNet = true;
                try
                {
                    DownloadCard.RefreshDownList();
                }
                catch
                {
                }
                if (tabPageInfos == null)
                {
                    tabPageInfos = new List<PageInfo>();
                }
                else
                {
                    // The same list object is refilled rather than replaced; ResetTheTabs rebinds
                    // TabList to it.
                    tabPageInfos.Clear();
                }
                for (int i = 0, len = Pages.Count; i < len; i++)
                {
                    tabPageInfos.Add(Pages[i]);
                }
                NeedGetTabs = false;

                // The start card is offered only after a successful fetch.
                ShowStartCardIf();
            }

            // Icon fields are chosen in order. ARM builds take armLogo and unArmLogo when set, and
            // an empty unLogo falls back to logo. THESET 2 then takes the dorsalin icons, or the
            // dorsalinAnna pair when CORLOR_SET is 1, and THESET 3 takes the rogLogo pair.
            foreach (PageInfo one in tabPageInfos)
            {
                if (PubDef.ARM)
                {
                    if (!string.IsNullOrEmpty(one.armLogo))
                    {
                        one.logo = one.armLogo;
                    }
                    if (!string.IsNullOrEmpty(one.unArmLogo))
                    {
                        one.unLogo = one.unArmLogo;
                    }
                }
                if (string.IsNullOrEmpty(one.unLogo))
                {
                    one.unLogo = one.logo;

                }
                if (string.IsNullOrEmpty(one.unDorsalinLogo))
                {
                    one.unDorsalinLogo = one.dorsalinLogo;
                }
            }
            if (PubDef.THESET == 2)
            {
                if (PubDef.CORLOR_SET == 1)
                {
                    foreach (PageInfo one in tabPageInfos)
                    {
                        one.logo = one.dorsalinAnnaLogo;
                        one.unLogo = one.unDorsalinAnnaLogo;
                    }
                }
                else
                {
                    foreach (PageInfo one in tabPageInfos)
                    {
                        one.logo = one.dorsalinLogo;
                        one.unLogo = one.unDorsalinLogo;
                    }
                }
            }
            else if (PubDef.THESET == 3)
            {
                foreach (PageInfo one in tabPageInfos)
                {
                    one.logo = one.rogLogo;
                    one.unLogo = one.unRogLogo;
                }
            }

            //AddDefaultTabs

            string pre = PubDef.CORLOR_SET == 0 ? "App" : "Lian";
            PageInfo wallPapers = new PageInfo();
            wallPapers.name = "桌面壁纸";
            wallPapers.content = "WALL";
            wallPapers.unLogo = "pack://application:,,,/MelvoTo;component/Resource/" + pre + "/icon_wall.png";
            wallPapers.logo = "pack://application:,,,/MelvoTo;component/Resource/" + pre + "/icon_wall_s.png";
            tabPageInfos.Add(wallPapers);

            PageInfo cats = new PageInfo();
            cats.name = "分类";
            cats.content = "CAT";
            cats.unLogo = "pack://application:,,,/MelvoTo;component/Resource/" + pre + "/icon_fenlei.png";
            cats.logo = "pack://application:,,,/MelvoTo;component/Resource/" + pre + "/icon_fenlei_s.png";
            tabPageInfos.Add(cats);

            PageInfo mines = new PageInfo();
            mines.name = "我的应用";
            mines.content = "MINE";
            mines.unLogo = "pack://application:,,,/MelvoTo;component/Resource/" + pre + "/icon_mine.png";
            mines.logo = "pack://application:,,,/MelvoTo;component/Resource/" + pre + "/icon_mine_s.png";
            tabPageInfos.Add(mines);
            if (PubDef.THESET == 2)
            {
                PageInfo phs = new PageInfo();
                phs.name = "电脑助手";
                phs.content = "PHS";
                phs.unLogo = "pack://application:,,,/MelvoTo;component/Resource/" + pre + "/icon_help.png";
                phs.logo = "pack://application:,,,/MelvoTo;component/Resource/" + pre + "/icon_help_s.png";
                tabPageInfos.Add(phs);

                PageInfo gpts = new PageInfo();
                gpts.name = "豆叮AI助手";
                gpts.content = "AI";
                gpts.unLogo = "pack://application:,,,/MelvoTo;component/Resource/" + pre + "/icon_ai.png";
                gpts.logo = "pack://application:,,,/MelvoTo;component/Resource/" + pre + "/icon_ai_s.png";
                // The tip stays on until the AI tab has been clicked once and AiClick was saved as
                // 1.
                gpts.showTip = SettingUtils.TheSettings.AiClick == 1 ? 0 : 1;
                tabPageInfos.Insert(0, gpts);
                index++;
            }

            if (System.Windows.Application.Current == null)
            {
                DealTabPage = false;
                return;
            }
            // The old tab is found again by name, only after a successful fetch; otherwise the
            // default index set above is used.
            if (!string.IsNullOrEmpty(name) && hasSucNet)
            {
                for (int i = 0; i < tabPageInfos.Count; i++)
                {
                    if (!string.IsNullOrEmpty(tabPageInfos[i].name) && tabPageInfos[i].name.Equals(name))
                    {
                        index = i;
                        break;
                    }
                }
            }


            // Worked out here on the background thread so the dispatcher code in ResetTheTabs only
            // reads the flag.
            AiHasSet = AppStore.Utils.AiPcPlugs.CheckAiPcShow();
            Console.WriteLine("GetTabPage 3");
            // Waits for app data, and for the browsers when block was given, before any tab is
            // shown. Each handle belongs to this one call and is disposed after its single wait.
            if (wlock != null)
            {
                wlock.WaitOne();
                wlock.Dispose();
            }
            if (block != null)
            {
                block.WaitOne();
                block.Dispose();
            }
            // After a time check failure the tabs are never bound, and DealTabPage stays set.
            if (TimeErrorCheck)
            {
                return;
            }
            // Pages is null on the cached path, so ResetTheTabs saves and downloads icons only for
            // freshly fetched tabs.
            ResetTheTabs(index, reload, Pages);

            // Lets StartGetComThreadIf deliver a pending external message. Its DealOutMsg is
            // queued on the same dispatcher at the same priority after ResetTheTabs, so the tabs
            // are bound first.
            TabPageNotReady = false;
        }

        /// <summary>
        /// Called from the tab-fetch thread, so the window work is queued to the dispatcher. The
        /// card shows when nothing is saved or when HasDownOrNoShowSet is false. The window is
        /// first restored to its original size, and the card's browser uses the shared environment.
        /// Any failure is swallowed.
        /// </summary>
        private void ShowStartCardIf()
        {
            StartCardData card = Files.GetStartSave();
            if (card == null || (!card.HasDownOrNoShowSet))
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        WindowState = WindowState.Normal;
                        Height = originalHeight;
                        Width = originalWidth;
                        TheStartCardWindow = new StartCardWindow { TheStartCardData = card };
                        TheStartCardWindow.InitTheBrowsers(CoreWebView2Env);
                        TheStartCardWindow.Owner = this;
                        TheStartCardWindow.Show();
                    }
                    catch
                    {
                    }
                }));
            }
        }

        public void StartCardClose()
        {
            TheStartCardWindow = null;
        }

        /// <summary>
        /// Queued to the UI thread. It sets up the store button for AI or store mode and rebinds
        /// TabList; setting ItemsSource to null first forces the same list object to be read again.
        /// ChangeInfoZoneBy shows the page before SelectedIndex is set, so the SelectionChanged
        /// that follows finds TheTabIndex equal and returns without reloading. Icons are saved and
        /// downloaded only for fresh lists, and DealTabPage is released at the end.
        /// </summary>
        private void ResetTheTabs(int theStartIndex, bool reload, List<PageInfo> list)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                StoreButtonViewModel vm = new StoreButtonViewModel();
                string pre = PubDef.CORLOR_SET == 0 ? "App" : "Lian";
                // The About page is told whether AI mode is active, every time the tabs are
                // rebound.
                PageAbort.SetThePriPage(AiHasSet);
                if (AiHasSet)
                {
                    if (PubDef.THESET == 2 && PubDef.CORLOR_SET == 1)
                    {
                        StoreTopBtn.Width = 32;
                        StoreTopBtn.Height = 35;
                    }
                    StoreTopBtn.Visibility = Visibility.Visible;
                    vm.BtnSource = new Uri("pack://application:,,,/MelvoTo;component/Resource/" + pre + "/ai_normal.gif", UriKind.Absolute);
                    vm.BtnHoverSource = new Uri("pack://application:,,,/MelvoTo;component/Resource/" + pre + "/ai_hover.gif", UriKind.Absolute);
                }
                else
                {
                    if (PubDef.THESET == 3)
                    {
                        vm.Width = 67;
                        vm.Height = 36;
                        vm.Margin = new Thickness(0, -13, 0, 0);
                        vm.Textv = Visibility.Visible;
                        vm.Text = "ROG商城";
                    }
                    StoreTopBtn.Visibility = Visibility.Hidden;
                    vm.BtnSource = new Uri("pack://application:,,,/MelvoTo;component/Resource/" + pre + "/stroe_normal.png", UriKind.Absolute);
                    vm.BtnHoverSource = new Uri("pack://application:,,,/MelvoTo;component/Resource/" + pre + "/stroe_hover.png", UriKind.Absolute);

                }
                StoreBtn.DataContext = vm;
                TabList.ItemsSource = null;
                TabList.ItemsSource = tabPageInfos;
                ChangeInfoZoneBy(theStartIndex, reload, reload);
                TabList.SelectedIndex = theStartIndex;

                if(list != null)
                {
                    Utils.Files.SaveTheTabInfo(list);
                    // Downloads each server tab's two icons 1.5 s after binding, stopping if the
                    // application goes away. The files land at the same paths the offline branch
                    // of GetTabPage and ResetTabIcon point to.
                    IconLoadThread = new Thread(() =>
                    {
                        Thread.Sleep(1500);
                        foreach (PageInfo one in list)
                        {
                            if (System.Windows.Application.Current == null)
                            {
                                return;
                            }
                            string logoName = one.name + "_logo";

                            string logoPath = AppStore.Utils.Files.FILE_TAB_SAVE_PATH + "\\" + logoName + ".png";
                            DownloadTabIcon(logoName, one.logo, logoPath);

                            string unlogoName = one.name + "_unLogo";
                            string unlogoPath = AppStore.Utils.Files.FILE_TAB_SAVE_PATH + "\\" + unlogoName + ".png";
                            DownloadTabIcon(unlogoName, one.unLogo, unlogoPath);
                        }
                    });
                    IconLoadThread.IsBackground = true;
                    IconLoadThread.Start();
                }
            
                DealTabPage = false;
            }));
        }

        /// <summary>
        /// Hides the error panel always, the tab pages when tabPage is true, and the search and
        /// info views when searchPage is true. It also forgets LastPage, closes the word list and
        /// download popup through PageClick, and hides the process panel. LoadingEnd calls it with
        /// both flags, so a LastPage set by GoInfoPage is cleared once the info page finishes
        /// loading, and GobackReal then reshows the tab.
        /// </summary>
        public void CollapsedTabs(bool tabPage = true, bool searchPage = true)
        {
            ErrPage.Visibility = Visibility.Hidden;
            if (tabPage)
            {
                PageHS.Visibility = Visibility.Hidden;
                Setting.Visibility = Visibility.Hidden;
                Mine.Visibility = Visibility.Hidden;
                CateWeb.Visibility = Visibility.Hidden;
                WallWeb.Visibility = Visibility.Hidden;
                MainWeb.Visibility = Visibility.Hidden;
                PageAbort.Visibility = Visibility.Hidden;
            }
            if (searchPage)
            {
                SearchWeb.Visibility = Visibility.Hidden;
                InfoWeb.Visibility = Visibility.Hidden;
            }
            LastPage = null;
            PageClick();
            HideThePageProcess();
        }

        /// <summary>
        /// Stops with a toast when CheckDiskEmp(100) reports the system disk short on space.
        /// Android apps (type 3) first go through StartDownloadByAndroidApp: 0 means the user
        /// declined and nothing is queued, 3 means the emulator is running, and any other code
        /// queues the app with different flags until the emulator callback arrives. Desktop apps
        /// pass X64First straight on.
        /// </summary>
        public void StartDownload(int appType, int appId, string appName, bool X64First)
        {
            if (Files.CheckDiskEmp(100))
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    ToastWindow win = new ToastWindow();
                    win.Show();
                    win.ShowToastTop("系统盘空间不足，无法正常下载应用");
                }));
                return;
            }
            if (appType == 3)
            {
                int mumustart = StartDownloadByAndroidApp(new MumuCard.MumuCardCallBack(MumuCardByDownCallBack));
                if (mumustart == 0)
                {
                    return;
                }
                else if (mumustart == 3)
                {
                    DownloadCard.DealWebBtnClick(appId, appName, true, false, true, false, true);
                    return;
                }
                DownloadCard.DealWebBtnClick(appId, appName, false, true, true, false, true);
                return;
            }
            DownloadCard.DealWebBtnClick(appId, appName, true, false, false, false, X64First);
        }

        /// <summary>
        /// A missing start path, or one containing "happ.exe", counts as a failure. The path is
        /// started through the shell. A Win32Exception with native code 1223 leaves opened true, so
        /// no dialog appears. Any other SystemException falls back to resolving a ".lnk" target and
        /// starting that. Any other exception shows its message as a toast. Every failure ends in
        /// the same tip dialog.
        /// </summary>
        private void OpenNormalApp(string name)
        {
            bool opened = true;
            string StartPath = AppInsUtils.GetTheStartUpPath(name);
            if (StartPath == null || string.IsNullOrEmpty(StartPath) || StartPath.Contains("happ.exe"))
            {
                opened = false;
            }
            else
            {
                try
                {
                    Process.Start(new ProcessStartInfo(StartPath) { UseShellExecute = true });
                }
                catch (System.SystemException e)
                {
                    Console.WriteLine("OpenTheApp SystemException====" + e);
                    if (e is System.ComponentModel.Win32Exception win32Ex && win32Ex.NativeErrorCode == 1223)
                    {

                    }
                    else
                    {
                        try
                        {
                            if (StartPath.EndsWith(".lnk"))
                            {
                                StartPath = AppInsUtils.GetReakPathFromTarget(StartPath);
                                if (string.IsNullOrEmpty(StartPath))
                                {
                                    opened = false;
                                }
                                else
                                {
                                    Process.Start(StartPath);
                                }
                            }
                            else
                            {
                                opened = false;
                            }
                        }
                        catch
                        {
                            opened = false;
                        }
                    }
                }
                catch (System.Exception ep)
                {
                    ShowToast(ep.Message);
                    opened = false;
                }
            }

            if (!opened)
            {
                string error = "打开应用【" + name + "】失败，请到安装目录尝试打开";
                DialogUtils.ShowTipDialog(System.Windows.Application.Current.MainWindow, error, "打开应用", "确定", "", "", false);
            }
        }

        /// <summary>
        /// Works only for packages present in NemuPlug's Android list; otherwise it shows the same
        /// failure dialog as desktop apps. Starting the app goes through the emulator checks in
        /// CheckAndOpenAndroidApp.
        /// </summary>
        private void OpenAndroidApp(string name)
        {
            AndroidAppData android = null;
            foreach (AndroidAppData one in Nemu.NemuPlug.GetAndroidAppDataList())
            {
                if (one.packageName.Equals(name))
                {
                    android = one;
                    break;
                }
            }
            if (android == null)
            {
                string error = "打开应用【" + name + "】失败，请到安装目录尝试打开";
                DialogUtils.ShowTipDialog(System.Windows.Application.Current.MainWindow, error, "打开应用", "确定", "", "", false);
                return;
            }
            CheckAndOpenAndroidApp(name);

            new Thread(() =>
            {
                AppStore.NetWork.PageNet.EventRecord(6, 3, "打开安卓应用");
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Type 3 marks an Android app; every other type is treated as a desktop app.
        /// </summary>
        public void OpenTheApp(int type, string name)
        {
            if (type == 3)
            {
                OpenAndroidApp(name);
                return;
            }
            OpenNormalApp(name);
        }

        /// <summary>
        /// Only changes the zoom, with no reload. The factor is the reported width over
        /// WEB_PAGE_WIDTH; for example 1300 over 1040 gives 1.25. It is applied to all five views
        /// and skipped when equal to the last factor. The caller updates WEB_PAGE_WIDTH afterwards,
        /// so the division uses the old width.
        /// </summary>
        public void ReloadWebIf(float width)
        {
            double fac = width / WEB_PAGE_WIDTH;
            if (fac == TheLastZoomFactor)
            {
                return;
            }
            TheLastZoomFactor = fac;
            WallWeb.ZoomFactor = TheLastZoomFactor;
            MainWeb.ZoomFactor = TheLastZoomFactor;
            SearchWeb.ZoomFactor = TheLastZoomFactor;
            InfoWeb.ZoomFactor = TheLastZoomFactor;
            CateWeb.ZoomFactor = TheLastZoomFactor;
        }

        /// <summary>
        /// Starts at 1, so a first report equal to the current width changes nothing.
        /// </summary>
        private double TheLastZoomFactor = 1;
        /// <summary>
        /// 日志参数
        /// </summary>
        /// <returns></returns>
        
        public string GetTheInfoStr()
        {
            return NetWorks.GetTheInfoStr();
        }

        /// <summary>
        /// 日志header
        /// </summary>
        /// <returns></returns>
        public string GetTheHeader()
        {
            return NetWorks.GetTheHeader();
        }

        /// <summary>
        /// Matches by substring in order, so any key containing "VERSION" returns the version, even
        /// if it also contains another keyword. "checkAndroid" returns "3" when the emulator is
        /// enabled and "0" when it is not. Unknown keys return null.
        /// </summary>
        public string GetAppValue(string key)
        {
            if (key.Contains("VERSION"))
            {
                return PubDef.VERSION;
            }
            else if (key.Contains("SoftChannel"))
            {
                return PubDef.SoftChannel;
            }
            else if (key.Contains("SoftChannel"))
            {
                return PubDef.SoftChannel;
            }
            if (key.Contains("checkAndroid"))
            {
                if (!PubDef.MumeEnabel)
                {
                    return "0";
                }
                else
                {
                    return "3";
                }
            }
            return null;
        }
        /// <summary>
        /// Runs on the UI thread. From the info page it shows the remembered LastPage and forgets
        /// it, or reshows the current tab when there is none. From anywhere else it reshows the
        /// current tab. The reshow reloads only when the error panel is visible.
        /// </summary>
        public void GobackReal()
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {

                if (InfoWeb.Visibility == Visibility.Visible)
                {
                    if (LastPage != null)
                    {
                        LastPage.Visibility = Visibility.Visible;
                        LastPage = null;
                    }
                    else
                    {
                        ShowPageByTab(TheTabIndex, ErrPage.Visibility == Visibility.Visible);
                    }
                }
                else
                {
                    ShowPageByTab(TheTabIndex, ErrPage.Visibility == Visibility.Visible);
                }
            }));
        }

        /// <summary>
        /// Picks the appId by priority: an exact name match first, then the first name containing a
        /// fixed lowercase keyword, then the first result. No results, or a network failure, shows
        /// a toast and stops.
        /// </summary>
        public void GoInfoPageBy(string appName)
        {
            List<AppInfo> infos = Apps.SearchAppBy(appName);
            if (infos == null || infos.Count == 0)
            {
                ShowToast("网络或其他异常导致无法搜索到应用");
                return;
            }
            int selectId = infos[0].appId;
            foreach (AppInfo one in infos)
            {
                if (one.appName.ToLower().Contains("upupoo"))
                {
                    selectId = one.appId;
                    break;
                }
            }
            foreach (AppInfo one in infos)
            {
                if (one.appName.Equals(appName))
                {
                    selectId = one.appId;
                    break;
                }
            }
            GoInfoPageBy(selectId);
        }

        /// <summary>
        /// Takes the state from the download card when the app is downloading. Otherwise it uses
        /// the installed list, where the AppInfo itself is given state 5 if updateFlg is 1 and 4 if
        /// not. An unknown app is sent with state 0 and version "99999999".
        /// </summary>
        public void GoInfoPageBy(int appId)
        {
            AppInfo info = DownloadCard.GetTheDownInfoIf(appId);
            if (info == null && AppInsUtils.TheAppHasData.myApps != null)
            {
                foreach (AppInfo one in AppInsUtils.TheAppHasData.myApps)
                {
                    if (one.appId.Equals(appId))
                    {
                        info = one;
                        info.State = one.updateFlg == 1 ? 5 : 4;
                        break;
                    }
                }
            }
            JSAppData appData = new JSAppData
            {
                appId = appId,
                state = info == null ? 0 : info.State,
                precent = info == null ? 0 : info.upPercent,
                versionNo = info == null ? "99999999" : info.versionNo
            };
            GoInfoPage(appData);
        }

        /// <summary>
        /// appId 0 is ignored. The caller's state is used only when the download card has no entry,
        /// and the version is left unset.
        /// </summary>
        public void GoInfoPageBy(int appId, int state)
        {
            if (appId == 0)
            {
                return;
            }
            AppInfo info = DownloadCard.GetTheDownInfoIf(appId);
            JSAppData appData = new JSAppData
            {
                appId = appId,
                state = info == null ? state : info.State,
                precent = info == null ? 0 : info.upPercent
            };
            GoInfoPage(appData);
        }

        /// <summary>
        /// Runs on the UI thread. It remembers the first visible view, checked in the order main,
        /// search, cate, wall, so GobackReal can return to it, and then loads the info URL. When
        /// the view already has a host loaded, ReloadIf also runs, so a repeated URL is reloaded
        /// rather than left as it was.
        /// </summary>
        public void GoInfoPage(JSAppData appData)
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                LoadingStart();
                if (MainWeb.Visibility == Visibility.Visible)
                {
                    LastPage = MainWeb;
                }
                else if (SearchWeb.Visibility == Visibility.Visible)
                {
                    LastPage = SearchWeb;
                }
                else if (CateWeb.Visibility == Visibility.Visible)
                {
                    LastPage = CateWeb;
                }
                else if (WallWeb.Visibility == Visibility.Visible)
                {
                    LastPage = WallWeb;
                }

                LoadingWeb = InfoWeb;
                string url = INFO_URL + "appId=" + appData.appId + "&state=" + appData.state + "&pecent=" + appData.precent;

                if (InfoWeb.Source == null || string.IsNullOrEmpty(InfoWeb.Source.IdnHost))
                {
                    InfoWeb.Source = new Uri(url, UriKind.Absolute);
                }
                else
                {
                    InfoWeb.Source = new Uri(url, UriKind.Absolute);
                    ReloadIf(InfoWeb);
                }

            }));
        }

        /// <summary>
        /// Ignores negative indexes, such as the -1 seen while TabList's ItemsSource is briefly
        /// null in ResetTheTabs. The same index without force only clears TheTabChanged. A reload
        /// closes the dialog windows first. AI and AIPC tabs are not stored in TheTabIndexLast,
        /// because they act like buttons and reselect the earlier tab afterwards.
        /// </summary>
        private void ChangeInfoZoneBy(int index, bool reload, bool force)
        {
            if (index < 0)
            {
                return;
            }

            if (TheTabIndex == index && !force)
            {
                TheTabChanged = false;
                return;
            }

            if (reload)
            {
                CloseAllDialogWindow();
            }

            TheTabIndex = index;

            if (!tabPageInfos[index].content.Equals("AI") && !tabPageInfos[index].content.Equals("AIPC"))
            {
                TheTabIndexLast = TheTabIndex;
            }
            if (tabPageInfos.Count > index)
            {
                SendTheClickMsg(tabPageInfos[index].name);
                ShowPageByTab(index, reload);
            }
        }

        /// <summary>
        /// Remembers the view as LastPage and as the view to reveal when loading ends; ReloadIf
        /// runs only when a host was already loaded, as in GoInfoPage.
        /// </summary>
        private void ShowTheSpePage(WebView2 webView, string url)
        {
            LastPage = webView;
            LoadingWeb = webView;
            if (webView.Source == null || string.IsNullOrEmpty(webView.Source.IdnHost))
            {
                webView.Source = new Uri(url, UriKind.Absolute);
            }
            else
            {
                webView.Source = new Uri(url, UriKind.Absolute);
                ReloadIf(webView);
            }
            LoadingStart();

        }

        /// <summary>
        /// Native tabs (MINE, SET, PHS) end loading and hide LoadingWeb, because LoadingEnd still
        /// reveals it when it is the info or search view. AI and AIPC leave the current page
        /// visible, run their action and then reselect TheTabIndexLast. Since TheTabIndex now
        /// points at the AI tab, that selection differs and shows the earlier tab again. Any other
        /// content loads BR_URL with the tab's appPageId in MainWeb.
        /// </summary>
        private void ShowPageByTab(int index, bool reload)
        {
            string content = tabPageInfos[index].content;
            if (!content.Equals("AI") && !content.Equals("AIPC"))
            {
                CollapsedTabs(false, false);
            }

            if (content.Equals("WALL"))
            {
                ShowTheSpePage(WallWeb, WALL_URL);
            }
            else if (content.Equals("CAT"))
            {
                ShowTheSpePage(CateWeb, CATE_URL);
            }
            else if (content.Equals("MINE"))
            {
                LoadingEnd();
                if (LoadingWeb != null)
                {
                    LoadingWeb.Visibility = Visibility.Hidden;
                }
                Mine.Visibility = Visibility.Visible;
                Mine.SetTheMinePage(true);
            }
            else if (content.Equals("SET"))
            {
                LoadingEnd();
                if (LoadingWeb != null)
                {
                    LoadingWeb.Visibility = Visibility.Hidden;
                }
                PageAbort.Visibility = Visibility.Hidden;
                Setting.Visibility = Visibility.Visible;
                Setting.ScrollTop();
            }
            else if (content.Equals("PHS"))
            {
                LoadingEnd();
                if (LoadingWeb != null)
                {
                    LoadingWeb.Visibility = Visibility.Hidden;
                }
                PageHS.Visibility = Visibility.Visible;
            }
            else if (content.Equals("AI"))
            {
                if (Bios.CheckIsDorsalin())
                {
                    AppStore.Utils.AiPLugs.StartAiPlus();
                    tabPageInfos[index].showTip = 0;
                    // Assigning TheSettings to itself runs the property setter with the changed
                    // AiClick value.
                    SettingUtils.TheSettings.AiClick = 1;
                    SettingUtils.TheSettings = SettingUtils.TheSettings;
                }
                else
                {
                    ((MainWindow)System.Windows.Application.Current.MainWindow).ShowToast("此功能目前仅对a豆电脑机型开放使用");
                }
                TabList.SelectedIndex = TheTabIndexLast; //点击ai，设置选中
            }
            else if (content.Equals("AIPC"))
            {
                if (UserUtils.UserInfo == null)
                {
                    new LoginWindow() { Topmost = true, Owner = this, WindowStartupLocation = WindowStartupLocation.CenterScreen, LoginByOut = false }.ShowDialog();
                }
                if (UserUtils.UserInfo == null)
                {
                    ((MainWindow)System.Windows.Application.Current.MainWindow).ShowToast("此功能目前仅对注册用户开放使用");
                }
                else
                {
                    new Thread(() =>
                    {
                        AppStore.Utils.AiPcPlugs.StartPCAI();
                    })
                    { IsBackground = true }.Start();
                }

                TabList.SelectedIndex = TheTabIndexLast; //点击ai，设置选中

            }
            else
            {
                Console.WriteLine("ShowPageByTab 1");
                LoadingWeb = MainWeb;
                LoadingStart();

                // Stored so ReloadIf can check that MainWeb really ended up on this URL.
                TheLastUrl = BR_URL + "appPageId=" + tabPageInfos[index].appPageId.ToString();
                if (MainWeb.Source == null || string.IsNullOrEmpty(MainWeb.Source.IdnHost) || string.IsNullOrEmpty(MainWeb.Source.AbsoluteUri))
                {
                    MainWeb.Source = new Uri(TheLastUrl, UriKind.Absolute);
                }
                else
                {
                    MainWeb.Source = new Uri(TheLastUrl, UriKind.Absolute);
                    ReloadIf(MainWeb);
                }
            }
        }

        /// <summary>
        /// Loads the member page in InfoWeb with the user token, or "000000" when logged out; the
        /// reload parameter is not read.
        /// </summary>
        private void ShowTheThrPage(bool reload)
        {
            TheTabChanged = false;
            LoadingStart();
            InfoWeb.Source = new Uri(THIRD_URL + (UserUtils.UserInfo == null ? "000000" : UserUtils.UserInfo.userToken));
            ReloadIf(InfoWeb);
            LoadingWeb = InfoWeb;
        }

        /// <summary>
        /// Lets the Mine page drive the spinner, but only while the Mine tab is the current one.
        /// </summary>
        public void MineLoadingStart()
        {
            if (tabPageInfos[TheTabIndex].content.Equals("MINE"))
            {
                LoadingStart();
            }
        }

        public void MineLoadingEnd()
        {
            if (tabPageInfos[TheTabIndex].content.Equals("MINE"))
            {
                LoadingEnd();

                if (LoadingWeb != null)
                {
                    LoadingWeb.Visibility = Visibility.Hidden;
                }
                Mine.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Popups are closed before DragMove, which runs until the mouse button is released. Only
        /// the emulator popup is reopened afterwards, from MumuPopShoudShow.
        /// </summary>
        private void DockPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DownloadPop.IsOpen = false;
                HideThePageProcess();
                PostComand("pageclick");
                MumuPop.IsOpen = false;
                DragMove();
                MumuPop.IsOpen = MumuPopShoudShow;
            }
        }

        private void SearchBarInput_LostFocus(object sender, RoutedEventArgs e)
        {
            WordList.Visibility = Visibility.Hidden;
            SearchNoneInput.Visibility = Visibility.Visible;
            SearchHasInput.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows suggestions for the text already in the box as soon as it gets focus.
        /// </summary>
        private void SearchBarInput_GotFocus(object sender, RoutedEventArgs e)
        {
            SearchNoneInput.Visibility = Visibility.Hidden;
            SearchHasInput.Visibility = Visibility.Visible;
            DealSearWordList();
        }

        private void UserHeader_Click(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing once ExitFlag is set, so a second close cannot start a second quit thread.
        /// It closes every other window, unhooks WndProc, stops install threads, and leaves the
        /// final close to StartQuitThread.
        /// </summary>
        public void CloseTheWindow()
        {
            if (System.Windows.Application.Current == null || ((App)System.Windows.Application.Current).ExitFlag)
            {
                return;
            }

            foreach (Window one in System.Windows.Application.Current.Windows)
            {
                if (!(one is MainWindow))
                {
                    try
                    {
                        one.Close();
                    }
                    catch
                    {
                    }
                }
            }
            try
            {
                (PresentationSource.FromVisual(this) as HwndSource)?.RemoveHook(TheHwndSourceHook);
            }
            catch
            {
            }
            DownloadCard.AbortAllInstallThread();
            StartQuitThread();
        }

        /// <summary>
        /// A foreground thread, so the process stays alive until it finishes. It sets ExitFlag,
        /// saves the download settings, and waits for downloads: after each failed check it toasts,
        /// sleeps one second and counts. On the third count it aborts all downloads. CloseReal then
        /// runs on the UI thread.
        /// </summary>
        private void StartQuitThread()
        {
            int waitCount = 0;
            new Thread(() =>
            {
                if (System.Windows.Application.Current != null)
                {
                    ((App)System.Windows.Application.Current).ExitFlag = true;//防止再弹出
                }

                AppInsUtils.SaveheDownloadAppsSetting();
                while (true)
                {
                    if (FileDownTask.CheckTaskAllDead())
                    {
                        break;
                    }
                    else
                    {
                        ShowToast("应用关闭中，请稍候...");
                        try
                        {
                            Thread.Sleep(1000);
                        }
                        catch { }
                        waitCount++;
                        if (waitCount == 3)
                        {
                            FileDownTask.AbortAllDownTask();
                            break;
                        }
                    }
                }

                if (System.Windows.Application.Current != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        ((App)System.Windows.Application.Current).CloseReal();
                    }));
                }
            })
            { Name = "退出线程" }.Start();
        }

        /// <summary>
        /// Self-assignment of TheSettings first runs its property setter; ClosePathX 1 minimizes
        /// and hides from the taskbar, and any other value quits.
        /// </summary>
        private void CloseOrMiniWindow()
        {
            SettingUtils.TheSettings = SettingUtils.TheSettings;
            if (SettingUtils.TheSettings.ClosePathX == 1)
            {
                MiniTheWindow(true);
            }
            else
            {
                CloseTheWindow();
            }
        }

        /// <summary>
        /// ShowInTaskbar is turned on before minimizing and turned off again only when hide is
        /// true.
        /// </summary>
        private void MiniTheWindow(bool hide)
        {
            ShowInTaskbar = true;
            WindowState = WindowState.Minimized;
            if (hide)
            {
                ShowInTaskbar = false;
            }
        }

        /// <summary>
        /// Does nothing after a time check failure. A normal or maximized window is only activated.
        /// A minimized one is set to Normal, put back on the taskbar if it was hidden there, and
        /// then activated.
        /// </summary>
        private void NormalWindow()
        {
            if (TimeErrorCheck)
            {
                return;
            }
            if (Visibility == Visibility.Hidden)
            {
                Show();
            }
            if (WindowState == WindowState.Normal || WindowState == WindowState.Maximized)
            {
                Activate();
                return;
            }
            else
            {
                WindowState = WindowState.Minimized;
            }
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            if (!ShowInTaskbar)
            {
                ShowInTaskbar = true;
            }
            Activate();
        }

        /// <summary>
        /// Emulator callback for downloads, run on the UI thread. On success it closes the popup
        /// and lets DownloadCard start the next queued task. On error it shows a toast and pauses
        /// the waiting Android downloads. A new delegate for the same method and target compares
        /// equal to the registered one, so passing a fresh instance to RemoveTheCallBack still
        /// names this registration.
        /// </summary>
        public void MumuCardByDownCallBack(Nemu.MumuSate state)
        {
            Console.WriteLine("MumuCardByDownCallBack===" + state.ToString());
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    if (state == Nemu.MumuSate.STARTSUC)
                    {
                        SetMumuPopShow(false);
                        DownloadCard.DelTheTaskAndStartNext("", 0);
                        MumuPopCard.RemoveTheCallBack(new MumuCard.MumuCardCallBack(MumuCardByDownCallBack));
                    }
                    else if (state == Nemu.MumuSate.STARTERROR)
                    {
                        SetMumuPopShow(false);
                        ShowToast("Mumu模拟器启动失败");
                        DownloadCard.PauseAndroidWaiting();
                        MumuPopCard.RemoveTheCallBack(new MumuCard.MumuCardCallBack(MumuCardByDownCallBack));
                    }
                }));
            }
        }

        public void CancelMumuDownload()
        {
            SetMumuPopShow(false);
            MumuPopCard.CancelDownload();
        }
        /// <summary>
        /// Return codes: 0 means the user declined installing the emulator. 1 means the popup is
        /// already showing or an install or update has started. 2 means the emulator did not start
        /// at once, so the popup stays open until the callback arrives. 3 means it started now. The
        /// dialogs are modal and run on the caller's thread, and each choice is recorded as an
        /// event on a background thread.
        /// </summary>
        public int StartDownloadByAndroidApp(MumuCard.MumuCardCallBack callBack)
        {
            if (MumuPopShoudShow)
            {
                return 1;
            }
            int needInstall = MumuPopCard.CheckMumuInstall();
            if (needInstall == 0)
            {
                if (DialogUtils.ShowTipDialog(this, "安卓应用运行需要模拟器支持", "提示", "立即安装", "暂不安装", "为确保安卓应用在PC正常运行，我们将为您安装模拟器。是否继续？", false))
                {
                    SetMumuPopShow(true);
                    MumuPopCard.StartDownloadMumu(callBack);
                    new Thread(() =>
                    {
                        AppStore.NetWork.PageNet.EventRecord(6, 3, "模拟器立即安装");
                    })
                    { IsBackground = true }.Start();
                    return 1;
                }
                else
                {
                    new Thread(() =>
                    {
                        AppStore.NetWork.PageNet.EventRecord(6, 3, "模拟器暂不安装");
                    })
                    { IsBackground = true }.Start();
                    return 0;
                }
            }
            if (needInstall == 2)
            {
                if (DialogUtils.ShowTipDialog(this, "安卓模拟器有重要更新", "提示", "立即升级", "暂不升级", "模拟器有新版本可更新，为您提供更好的运行体验，是否立即升级", false))
                {
                    // The running emulator is stopped before the update starts.
                    Nemu.NemuPlug.StopMumuIf();
                    SetMumuPopShow(true);
                    MumuPopCard.StartUpdateMumu(callBack);
                    new Thread(() =>
                    {
                        AppStore.NetWork.PageNet.EventRecord(6, 3, "模拟器立即升级");
                    })
                    { IsBackground = true }.Start();
                    return 1;
                }
                else
                {
                    bool startok = MumuPopCard.StartMumuPlayer(callBack);
                    SetMumuPopShow(!startok);
                    new Thread(() =>
                    {
                        AppStore.NetWork.PageNet.EventRecord(6, 3, "模拟器暂不升级");
                    })
                    { IsBackground = true }.Start();
                    if (!startok)
                    {
                        return 2;
                    }
                    else
                    {
                        return 3;
                    }

                }
            }

            bool startokNor = MumuPopCard.StartMumuPlayer(callBack);
            SetMumuPopShow(!startokNor);
            if (!startokNor)
            {
                return 2;
            }
            return 3;
        }

        /// <summary>
        /// Emulator callback for opening: on success it opens the remembered package on a running
        /// check and clears the name; on error it only closes the popup.
        /// </summary>
        public void MumuCardByOpenCallBack(Nemu.MumuSate state)
        {

            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    if (state == Nemu.MumuSate.STARTSUC)
                    {
                        Console.WriteLine("MumuCardByOpenCallBack 11111");
                        OpenAndroidAppReal(NeedOpenAndroidName, true);
                        NeedOpenAndroidName = "";
                        MumuPopCard.RemoveTheCallBack(new MumuCard.MumuCardCallBack(MumuCardByOpenCallBack));
                    }
                    else if (state == Nemu.MumuSate.STARTERROR)
                    {
                        SetMumuPopShow(false);
                    }
                }));
            }
        }

        /// <summary>
        /// Package name held between CheckAndOpenAndroidApp and the emulator start callback.
        /// </summary>
        private string NeedOpenAndroidName = "";

        private void StopAndroidApp(string name)
        {
            Mutu.NemuApi.closeApp(0, name);
        }

        /// <summary>
        /// Waits on NemuPlug.OpenApp on its own thread. "NONE" leads to an uninstall prompt and
        /// clean-up, "START" shows the player window, and "TIMEOUT" only closes the popup. Any
        /// other result is treated as the package that is already running. If the user agrees, that
        /// app is closed and the open is retried with checkRuning false, which stops the retry from
        /// looping.
        /// </summary>
        private void OpenAndroidAppReal(string name, bool checkRuning)
        {
            new Thread(() =>
            {
                Task<string> task = Nemu.NemuPlug.OpenApp(name, checkRuning);
                task.Wait();
                string result = task.Result;
                if (result.Equals("NONE"))
                {
                    System.Windows.Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        SetMumuPopShow(false);
                        Console.WriteLine("OpenAndroidAppReal 11111");
                        Mutu.NemuApi.showPlayerWindow(0);
                        DialogUtils.ShowTipDialog(System.Windows.Application.Current.MainWindow, "该应用可能已被卸载", "提示", "知道了", "", "", false);
                        Nemu.NemuPlug.Uninstall(name, false);
                    }));
                }
                else if (result.Equals("START"))
                {
                    Mutu.NemuApi.showPlayerWindow(0);
                    System.Windows.Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        Console.WriteLine("OpenAndroidAppReal 222222");
                        SetMumuPopShow(false);
                    }));
                }
                else if (result.Equals("TIMEOUT"))
                {
                    System.Windows.Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        SetMumuPopShow(false);
                    }));
                }
                else
                {
                    System.Windows.Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        string tip = "当前已有打开的应用，若要开启新应用需将上一个应用关闭，是否开启新应用？";
                        if (DialogUtils.ShowTipDialog(System.Windows.Application.Current.MainWindow, "", "提示", "立即开启", "暂不开启", tip, false))
                        {
                            StopAndroidApp(result);
                            SetMumuPopShow(true);
                            OpenAndroidAppReal(name, false);
                        }
                        else
                        {
                            SetMumuPopShow(false);
                        }
                    }));
                }
            })
            { IsBackground = true }.Start();
        }


        /// <summary>
        /// Called with the pending app and file path once the emulator has started, from
        /// MumuCardByInstallCallBack.
        /// </summary>
        public delegate void MumuStartRealCallback(AppInfo app, string filePath);
        private AppInfo TheNeedInstallApp = null;
        private String TheNeedInstallPath = null;
        public void MumuCardByInstallCallBack(Nemu.MumuSate state)
        {
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    if (state == Nemu.MumuSate.STARTSUC)
                    {
                        SetMumuPopShow(false);
                        MumuPopCard.RemoveTheCallBack(new MumuCard.MumuCardCallBack(MumuCardByInstallCallBack));
                        new Thread(() =>
                        {
                            TheMumuStartRealCallback?.Invoke(TheNeedInstallApp, TheNeedInstallPath);
                        })
                        { IsBackground = true }.Start();
                    }
                    else if (state == Nemu.MumuSate.STARTERROR)
                    {
                        SetMumuPopShow(false);
                    }
                }));
            }
        }

        MumuStartRealCallback TheMumuStartRealCallback = null;
        /// <summary>
        /// 0 stops. 3 means the emulator is running, so the install callback runs at once on a
        /// background thread. Any other code stores the app, path and callback for
        /// MumuCardByInstallCallBack, replacing any earlier pending install.
        /// </summary>
        public void CheckAndInstallAndroid(AppInfo app, string path, MumuStartRealCallback callback)
        {
            int stat = StartDownloadByAndroidApp(new MumuCard.MumuCardCallBack(MumuCardByInstallCallBack));
            if (stat == 0)
            {
                return;
            }
            if (stat == 3)
            {
                new Thread(() =>
                {
                    callback(app, path);
                })
                { IsBackground = true }.Start();
                return;
            }
            TheNeedInstallApp = app;
            TheNeedInstallPath = path;
            TheMumuStartRealCallback = callback;

        }

        /// <summary>
        /// With the emulator already running, the popup is shown and the app opened on the UI
        /// thread. Otherwise the name is stored until MumuCardByOpenCallBack reports a start.
        /// </summary>
        public void CheckAndOpenAndroidApp(string name)
        {
            int stat = StartDownloadByAndroidApp(new MumuCard.MumuCardCallBack(MumuCardByOpenCallBack));
            if (stat == 0)
            {
                return;
            }
            if (stat == 3)
            {
                System.Windows.Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    SetMumuPopShow(true);
                    OpenAndroidAppReal(name, true);
                }));
                return;
            }
            SetMumuPopShow(true);
            NeedOpenAndroidName = name;
        }

        private void StartCheckThread()
        {
            Files.ClearFlags();
            new Thread(() =>
            {
                while (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        if (WindowState != WindowState.Minimized && IsActive)
                        {
                            Files.SetTheClearFlag();
                        }
                    }));
                    int flag = Files.GetTheFlagAndClear();
                    if (flag == 1)
                    {
                        break;
                    }
                    else if (flag == 2)
                    {
                        if (System.Windows.Application.Current == null)
                        {
                            return;
                        }
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            NormalWindow();
                        }));
                        return;
                    }
                    Thread.Sleep(1000);
                    if (System.Windows.Application.Current == null)
                    {
                        return;
                    }
                }
            })
            { Name = "CheckFlag", IsBackground = true }.Start();
        }

        /// <summary>
        /// -2 before any tabs are shown; GetTabPage resets it to -1 after each successful fetch,
        /// and AI tabs reselect it.
        /// </summary>
        private int TheTabIndexLast = -2;
        private string TheLastUrl = "";

        /// <summary>
        /// Marks the change first, so Grid_MouseLeftButtonUp does not force a second reload for the
        /// same click.
        /// </summary>
        private void TabList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TheTabChanged = true;
            ChangeInfoZoneBy(((ListBox)sender).SelectedIndex, true, false);
        }
        /// <summary>
        /// Last text seen, so a TextChanged with unchanged text does not fetch suggestions again.
        /// </summary>
        private string preText = "";
        private DateTime LastDateTime = DateTime.MinValue;

        /// <summary>
        /// Suggestions are fetched only when the user is typing in the box. When the caret is at
        /// the end, the box scrolls 2000 px to the right so the end of the text stays visible.
        /// </summary>
        private void SearchBarInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (preText.Equals(SearchBarInput.Text))
            {
                return;
            }
            preText = SearchBarInput.Text;
            if (((TextBox)sender).IsFocused)
            {
                DealSearWordList();
                if (SearchBarInput.CaretIndex == SearchBarInput.Text.Length)
                {
                    SearchBarInput.ScrollToHorizontalOffset(2000);
                }
            }
        }

        private Thread DealSearWordListThread = null;
        /// <summary>
        /// Each call starts a new thread and stores it in the field, so only the newest request can
        /// show its words. The shown hot word is the box text at the moment the words arrive, and
        /// an empty or null result hides the list.
        /// </summary>
        private void DealSearWordList()
        {
            string theStr = SearchBarInput.Text;
            DealSearWordListThread = new Thread(() =>
            {
                List<string> words = PageNet.GetHotWords(theStr);
                // A newer search replaced this thread while it waited: its words are stale.
                if (System.Windows.Application.Current == null || DealSearWordListThread != Thread.CurrentThread)
                {
                    return;
                }
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    WordList.Hotword = SearchBarInput.Text;
                    WordList.ItemsSource = words;
                    if (words == null || words.Count == 0)
                    {
                        WordList.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        WordList.Visibility = Visibility.Visible;
                    }
                }));
            });
            DealSearWordListThread.Name = "Search=>" + theStr;
            DealSearWordListThread.IsBackground = true;
            DealSearWordListThread.Start();
        }

        private void WordList_WordListSelected(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            string word = (string)e.NewValue;
            SearchBarInput.Text = word;
            ShowSearchPage(word);

        }

        /// <summary>
        /// Hides the tab pages and the info view, escapes the query into SEARCH_URL and loads it in
        /// SearchWeb; LoadingWeb is set so LoadingEnd reveals SearchWeb.
        /// </summary>
        private void ShowSearchPage(string str)
        {
            LoadingStart();
            CollapsedTabs(false, false);
            string url = SERACH_URL + Uri.EscapeDataString(str);
            InfoWeb.Visibility = Visibility.Hidden;

            LoadingWeb = SearchWeb;
            if (SearchWeb.Source == null || string.IsNullOrEmpty(SearchWeb.Source.IdnHost))
            {
                SearchWeb.Source = new Uri(url, UriKind.Absolute);
            }
            else
            {
                SearchWeb.Source = new Uri(url, UriKind.Absolute);
                ReloadIf(SearchWeb);
            }
            LoadingWeb = SearchWeb;
        }


        private Thread ReloadThread = null;
        private WebView2 LoadingWeb = null;
        /// <summary>
        /// After a 150 ms wait, only the most recent call runs. MainWeb must be on TheLastUrl;
        /// other views must have CoreWebView2.Source equal to Source. On a mismatch the Source is
        /// set again and one more check is scheduled with retry false, which caps it at one retry.
        /// When they match, the view reloads. Exceptions, such as a CoreWebView2 that does not
        /// exist yet, are swallowed.
        /// </summary>
        private void ReloadIf(WebView2 webView, bool retry = true)
        {
            LoadingWeb = webView;
            Console.WriteLine("ReloadIf==>" + webView.Name);
            ReloadThread = new Thread(() =>
            {
                Console.WriteLine("Thread ReloadIf START");
                Thread.Sleep(150);
                // A later ReloadIf replaced this thread: only the last one reloads.
                if (System.Windows.Application.Current == null || ReloadThread != Thread.CurrentThread)
                {
                    return;
                }
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        if (webView == MainWeb)
                        {
                            if (!webView.CoreWebView2.Source.Equals(TheLastUrl))
                            {
                                Console.WriteLine("ERROR TheLastUrl");
                                webView.Source = new Uri(TheLastUrl, UriKind.Absolute);
                                if (retry)
                                {
                                    ReloadIf(webView, false);
                                }
                                return;
                            }
                        }
                        Console.WriteLine("webView==>" + webView.Source?.ToString());
                        Console.WriteLine("CoreWebView2==>" + webView.CoreWebView2.Source);
                        if (webView.CoreWebView2.Source != webView.Source.AbsoluteUri)
                        {
                            string curUrl = webView.Source.AbsoluteUri;
                            webView.Source = new Uri(curUrl, UriKind.Absolute);
                            if (retry)
                            {
                                ReloadIf(webView, false);
                            }
                            return;
                        }
                        webView.Reload();
                    }
                    catch
                    {
                    }
                    Console.WriteLine("Thread ReloadIf END");
                }));
            });
            ReloadThread.Name = "ReloadIf";
            ReloadThread.IsBackground = true;
            ReloadThread.Start();
        }

        /// <summary>
        /// Enter with a non-empty box starts a search; empty input is ignored.
        /// </summary>
        private void SearchBarInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                string str = SearchBarInput.Text;
                if (str.Length > 0)
                {
                    ShowSearchPage(str);
                    WordList.Visibility = Visibility.Hidden;
                }
            }

        }

        private void ShowDetailOrLoginPage()
        {
            UserPop.IsOpen = false;
            if (UserUtils.UserInfo == null)
            {
                OpenLoginWindow();
            }
            else
            {
                ShowUserInfoWin();
            }
        }

        /// <summary>
        /// A logged-in user goes to the member page; otherwise the login dialog opens.
        /// </summary>
        private void ShowPageOrLoginPage()
        {
            UserPop.IsOpen = false;
            if (UserUtils.UserInfo == null)
            {
                OpenLoginWindow();
            }
            else
            {
                ShowAppStroePage();
            }
        }

        /// <summary>
        /// An existing user info window is shown again instead of opening a second one.
        /// </summary>
        private void ShowUserInfoWin()
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            foreach (Window one in System.Windows.Application.Current.Windows)
            {
                if (one is UserInfoWindow)
                {
                    one.Show();
                    return;
                }
            }
            new UserInfoWindow() { Owner = this }.Show();
        }

        /// <summary>
        /// Keeps the main, update, auto-update, login, start card and privacy windows open and
        /// closes every other window.
        /// </summary>
        private void CloseAllDialogWindow()
        {
            foreach (Window one in System.Windows.Application.Current.Windows)
            {
                if (!(one is MainWindow) && !(one is UpdateWindow) && !(one is UpAutoWindow) && !(one is LoginWindow) && !(one is StartCardWindow) && !(one is AppStore.Dialog.PriUpWindow))
                {
                    try
                    {
                        one.Close();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Opens at most one login dialog. An open register or password reset window is closed
        /// first, and the dialog is modal, so this call returns only after login ends.
        /// </summary>
        public void OpenLoginWindow()
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            RegisterWindow regWin = null;
            PassResetWindow resetWin = null;
            foreach (Window one in System.Windows.Application.Current.Windows)
            {
                if (one is LoginWindow)
                {
                    return;
                }
                else if (one is RegisterWindow)
                {
                    regWin = (RegisterWindow)one;
                }
                else if (one is PassResetWindow)
                {
                    resetWin = (PassResetWindow)one;
                }
            }
            if (regWin != null)
            {
                regWin.Close();
            }
            if (resetWin != null)
            {
                resetWin.Close();
            }
            new LoginWindow() { Owner = this }.ShowDialog();
        }

        public void ResetPasswordSuc()
        {
            ShowToast("密码修改成功，请重新登录");
            OpenLoginWindow();
        }

        /// <summary>
        /// Drops any message containing the access-denied text. On the UI thread it skips the toast
        /// while the window is minimized, and reuses an existing ToastWindow rather than stacking
        /// another.
        /// </summary>
        public void ShowToast(string toast)
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }

            if (toast.Contains("拒绝访问"))
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                if (WindowState == WindowState.Minimized)
                {
                    return;
                }

                ToastWindow twin = null;
                foreach (Window one in System.Windows.Application.Current.Windows)
                {
                    if (one is ToastWindow)
                    {
                        twin = (ToastWindow)one;
                        break;
                    }
                }
                if (twin == null)
                {
                    twin = new ToastWindow();
                    twin.Owner = this;
                    twin.Show();
                    twin.ShowToast(toast);
                }
                else
                {
                    twin.ShowToast(toast);
                }
            }));
        }

        private void UserHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowPageOrLoginPage();
        }

        private void UserName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowPageOrLoginPage();
        }

        private void UpdateUserInfoByLoginOut(UserInfo userinfo)
        {
            UserUtils.UserInfo = userinfo;
            UpdateUserInfo();
        }

        /// <summary>
        /// Logged out: shows the default avatar and texts, and reloads the current tab unless a
        /// selection change is in progress. Logged in: fills in the name and avatar, and reloads
        /// the member page when the current tab's content is "THR". Both paths then refresh the
        /// About and Mine panels.
        /// </summary>
        public void UpdateUserInfo()
        {
            if (UserUtils.UserInfo == null)
            {
                string pre = PubDef.CORLOR_SET == 0 ? "App" : "Lian";
                UserName.Text = "登录领福利！";
                PopUserName.Text = "登录领福利！";
                PopLoginBtn.Content = "立即登录";
                PopEditBtn.Visibility = Visibility.Hidden;
                System.Windows.Media.Imaging.BitmapImage defaultImg = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/" + pre + "/icon_head_default.png", UriKind.Absolute));
                UserHeader.Source = defaultImg;
                PopUserHeader.Source = defaultImg;
                if (!TheTabChanged)
                {
                    ChangeInfoZoneBy(TabList.SelectedIndex, true, true);
                }

            }
            else
            {
                PopEditBtn.Visibility = Visibility.Visible;
                UserName.Text = UserUtils.UserInfo.nickName;
                PopUserName.Text = UserUtils.UserInfo.nickName;
                PopLoginBtn.Content = "退出登录";
                if (UserUtils.UserInfo.headImg != null)
                {
                    try
                    {
                        System.Windows.Media.Imaging.BitmapImage TheHeaderImg = new System.Windows.Media.Imaging.BitmapImage(new Uri(UserUtils.UserInfo.headImg, UriKind.Absolute));
                        UserHeader.Source = TheHeaderImg;
                        PopUserHeader.Source = TheHeaderImg;
                    }
                    catch
                    {
                    }
                }
                if (tabPageInfos[TheTabIndex].content == "THR")
                {
                    ShowTheThrPage(true);
                }
            }
            PageAbort.UpDataUser();
            Mine.UpDataUser(GetIfRefreshMinePage());
            Activate();
        }

        public void ShowAboutPage()
        {
            PageAbort.Visibility = Visibility.Visible;
            Setting.Visibility = Visibility.Hidden;
        }

        public void CloseAboutPage()
        {
            Setting.Visibility = Visibility.Visible;
            PageAbort.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// THESET 1 and 3 share the Briveria animation; any other value opens the popup without
        /// playing an animation.
        /// </summary>
        private void LoadingStart()
        {
            Loading.IsOpen = true;
            if (PubDef.THESET == 1 || PubDef.THESET == 3)
            {
                BriveriaLoading.Play();
            }
            else if (PubDef.THESET == 2)
            {
                DorsalinLoading.Play();
            }
        }

        /// <summary>
        /// Hides every page through CollapsedTabs and then reveals LoadingWeb. That happens on web
        /// tabs, or on native tabs when LoadingWeb is the info or search view. It relies on
        /// TheTabIndex being valid and, on web tabs, on LoadingWeb being set. Pausing the animation
        /// is queued behind the current work.
        /// </summary>
        private void LoadingEnd()
        {
            CollapsedTabs(true, true);
            Loading.IsOpen = false;
            string content = tabPageInfos[TheTabIndex].content;
            if (content != "PHS" && content != "MINE" && content != "SET")
            {
                LoadingWeb.Visibility = Visibility.Visible;
            }
            else if (LoadingWeb == InfoWeb || LoadingWeb == SearchWeb)
            {
                LoadingWeb.Visibility = Visibility.Visible;
            }

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                if (PubDef.THESET == 1)
                {
                    BriveriaLoading.Pause();
                }
                else if (PubDef.THESET == 2)
                {
                    DorsalinLoading.Pause();
                }
                else if (PubDef.THESET == 3)
                {
                    BriveriaLoading.Pause();
                }
            }));
        }

        /// <summary>
        /// Pauses the animation, points the tab icons back at the local files, hides every page and
        /// shows the error panel.
        /// </summary>
        private void LoadingError()
        {
            if (PubDef.THESET == 1)
            {
                BriveriaLoading.Pause();
            }
            else if (PubDef.THESET == 2)
            {
                DorsalinLoading.Pause();
            }
            else if (PubDef.THESET == 3)
            {
                BriveriaLoading.Pause();
            }

            ResetTabIcon();

            CollapsedTabs(true, true);
            Loading.IsOpen = false;

            ErrPage.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Returns when the first tab has no logo or already uses its local file. Otherwise it
        /// rewrites logo and unLogo of the entries from index 1 (THESET 2) or 0 up to Count - 5 to
        /// the files under FILE_TAB_SAVE_PATH. It then rebinds TabList and keeps the selection.
        /// </summary>
        private void ResetTabIcon()
        {

            if (tabPageInfos[0].logo == null || tabPageInfos[0].logo.Equals(AppStore.Utils.Files.FILE_TAB_SAVE_PATH + "\\" + tabPageInfos[0].name + "_logo.png"))
            {
                return;
            }
            if (PubDef.THESET == 2)
            {
                for (int i = 1; i < tabPageInfos.Count - 5; i++)
                {
                    tabPageInfos[i].logo = AppStore.Utils.Files.FILE_TAB_SAVE_PATH + "\\" + tabPageInfos[i].name + "_logo.png";
                    tabPageInfos[i].unLogo = AppStore.Utils.Files.FILE_TAB_SAVE_PATH + "\\" + tabPageInfos[i].name + "_unLogo.png";
                }
            }
            else
            {
                for (int i = 0; i < tabPageInfos.Count - 5; i++)
                {
                    tabPageInfos[i].logo = AppStore.Utils.Files.FILE_TAB_SAVE_PATH + "\\" + tabPageInfos[i].name + "_logo.png";
                    tabPageInfos[i].unLogo = AppStore.Utils.Files.FILE_TAB_SAVE_PATH + "\\" + tabPageInfos[i].name + "_unLogo.png";
                }
            }
            TabList.ItemsSource = null;
            TabList.ItemsSource = tabPageInfos;
            TabList.SelectedIndex = TheTabIndex;

        }


        /// <summary>
        /// The error panel appears only when the Mine tab is current, but the tab icons are reset
        /// either way.
        /// </summary>
        public void ShowErrorPageForMine()
        {
            if (tabPageInfos[TheTabIndex].content.Equals("MINE"))
            {
                ErrPage.Visibility = Visibility.Visible;
            }
            ResetTabIcon();
        }

        /// <summary>
        /// Every navigation in a view wired to this handler reopens the loading popup.
        /// </summary>
        private void Browser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            Console.WriteLine("Browser_NavigationStarting 1");
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                LoadingStart();
            }));
        }

        /// <summary>
        /// Failures with ConnectionAborted are ignored. On success, each completion stamps
        /// LastDateTime, sleeps 200 ms and steps aside if a newer stamp arrived, so only the last
        /// completion of a burst ends loading. For example: completion A at t and completion B at
        /// t+50; A wakes at t+200, before t+250, and returns; B passes at t+250. The very first
        /// completion skips both the sleep and the check. Other failures show the error page.
        /// </summary>
        private void Browser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            Console.WriteLine("Browser_NavigationCompleted 1 NavigationId " + e.NavigationId);
            if (!e.IsSuccess)
            {
                if (e.WebErrorStatus == CoreWebView2WebErrorStatus.ConnectionAborted)
                {
                    return;
                }
            }

            Console.WriteLine("Browser_NavigationCompleted 2 NavigationId " + e.NavigationId);
            if (e.IsSuccess)
            {
                new Thread(() =>
                {
                    LastDateTime = DateTime.Now;
                    if (NavigatedOnce)
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                    if (System.Windows.Application.Current == null)
                    {
                        return;
                    }
                    if (DateTime.Now < LastDateTime.AddMilliseconds(200) && NavigatedOnce)
                    {
                        return;
                    }
                    NavigatedOnce = true;
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        Console.WriteLine("Browser_NavigationCompleted 3 NavigationId " + e.NavigationId);
                        if (TimeErrorCheck)
                        {
                            LoadingError();
                        }
                        else
                        {
                            LoadingEnd();
                        }
                    }));
                })
                { Name = "NgComSuc", IsBackground = true }.Start();
            }
            else
            {
                LastDateTime = DateTime.Now;
                new Thread(() =>
                {
                    if (System.Windows.Application.Current == null)
                    {
                        return;
                    }
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        if (!TimeErrorCheck)
                        {
                            LoadingError();
                        }
                        else
                        {
                            LoadingError();
                        }
                    }));
                })
                { Name = "NgComFail", IsBackground = true }.Start();
            }
        }

        public void ShowOrHidePageProcess()
        {
            PageProcess.Visibility = PageProcess.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
        }

        private void ShowThePageProcess()
        {
            PageProcess.Visibility = Visibility.Visible;
        }

        private void HideThePageProcess()
        {
            PageProcess.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The WPF background colour is stored as scRGB floats from 0 to 1, so each channel is
        /// scaled by 255 for WebView2. The bridge is registered as a host object, and a script run
        /// at each document creation exposes it as the global "bridge". Zoom, accelerator keys, dev
        /// tools, swipe and the default context menu are switched off.
        /// </summary>
        private void SetWebSettings(WebView2 web)
        {
            SolidColorBrush color = (SolidColorBrush)FindResource("WebBgColor");
            System.Drawing.Color theBackColor = System.Drawing.Color.FromArgb((int)(color.Color.ScA * 255), (int)(color.Color.ScR * 255), (int)(color.Color.ScG * 255), (int)(color.Color.ScB * 255));
            web.DefaultBackgroundColor = theBackColor;
            web.CoreWebView2.AddHostObjectToScript("bridge", TheBridge);
            web.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("var bridge= window.chrome.webview.hostObjects.bridge;");
            web.CoreWebView2.Settings.IsZoomControlEnabled = false;
            web.CoreWebView2.Settings.IsPinchZoomEnabled = false;
            web.CoreWebView2.Settings.IsScriptEnabled = true;
            web.CoreWebView2.Settings.IsStatusBarEnabled = false;
            web.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
            web.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            web.CoreWebView2.Settings.AreDevToolsEnabled = false;
            web.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
        }

        /// <summary>
        /// The first failure, when the data folder exists and MAIN_HAS_RUN_COUNT is 0, moves
        /// PATH_WEB to a new folder by appending "1" and opens a fresh MainWindow in place of this
        /// one. After that, a window that has updated the web runtime shows a message and closes;
        /// otherwise a SplashWindow asking for the web runtime replaces it.
        /// </summary>
        private void DealWebView2IniFail()
        {
            if (WebView2IniFail)
            {
                return;
            }
            WebView2IniFail = true;
            Files.Log("DealWebView2IniFail MAIN_HAS_RUN_COUNT ===>" + Files.MAIN_HAS_RUN_COUNT);
            if (Directory.Exists(Files.PATH_WEB) && Files.MAIN_HAS_RUN_COUNT == 0)
            {
                Files.MAIN_HAS_RUN_COUNT++;
                Files.PATH_WEB = Files.PATH_WEB + "1";
                // The environment is made again, in the new folder.
                CoreWebView2Env = null;
                MainWindow win = new MainWindow();
                win.Show();
                Close();
            }
            else
            {
                if (HasUpdateWeb)
                {
                    MessageBox.Show("应用推荐出现异常，请尝试关闭后重新启动");
                    Close();
                }
                else
                {
                    SplashWindow win = new SplashWindow { NeedInsWeb = true };
                    win.Show();
                    Close();
                }
            }
        }

        /// <summary>
        /// Like the other four handlers: a failure goes to DealWebView2IniFail, and success applies
        /// SetWebSettings to that view.
        /// </summary>
        private void MainWeb_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (!e.IsSuccess)
            {
                DealWebView2IniFail();
                return;
            }
            SetWebSettings(MainWeb);
        }

        private void SearchWeb_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (!e.IsSuccess)
            {
                DealWebView2IniFail();
                return;
            }
            SetWebSettings(SearchWeb);
        }

        private void InfoWeb_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (!e.IsSuccess)
            {
                DealWebView2IniFail();
                return;
            }
            SetWebSettings(InfoWeb);
            // Only InfoWeb's set-up clears this flag and starts the wait for pending external
            // messages.
            SearchWebNotReady = false;
            StartGetComThreadIf();
        }

        private void CateWeb_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (!e.IsSuccess)
            {
                DealWebView2IniFail();
                return;
            }
            SetWebSettings(CateWeb);
        }

        private void WallWeb_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (!e.IsSuccess)
            {
                DealWebView2IniFail();
                return;
            }
            SetWebSettings(WallWeb);
        }




        /// <summary>
        /// Every loss of focus closes the popups and saves the download settings and the file cache
        /// list.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            DownloadPop.IsOpen = false;
            MumuPop.IsOpen = false;
            Console.WriteLine("Window_Deactivated 33333");
            HideThePageProcess();
            AppInsUtils.SaveheDownloadAppsSetting();
            Files.SaveTheDownloadFiles(DownloadCard.DownloadFiles);
        }

        /// <summary>
        /// Both must be false before StartGetComThreadIf delivers a pending message.
        /// </summary>
        private bool SearchWebNotReady = true;
        private bool TabPageNotReady = true;

        /// <summary>
        /// Reads msgStr before queuing, then acts on the UI thread. msgId 10087 searches the text,
        /// 10088 does nothing, 10089 applies the JSON user info, and 10090 parses the text as an
        /// appId and opens its detail page. Every branch then resets the fields to 10086 and empty
        /// and brings the window forward.
        /// </summary>
        private void DealOutMsg()
        {
            string searchStr = ((App)System.Windows.Application.Current).msgStr;
            Files.Log("=====StartGetComThreadIf msgId===========" + ((App)System.Windows.Application.Current).msgId.ToString());
            Files.Log("=====StartGetComThreadIf msgStr===========" + searchStr);
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                if (((App)System.Windows.Application.Current).msgId == 10087)
                {
                    ((App)System.Windows.Application.Current).msgId = 10086;
                    ((App)System.Windows.Application.Current).msgStr = "";
                    if (!string.IsNullOrEmpty(searchStr))
                    {
                        ShowSearchPage(searchStr);
                    }
                }
                else if (((App)System.Windows.Application.Current).msgId == 10088)
                {
                }
                else if (((App)System.Windows.Application.Current).msgId == 10089)
                {
                    UserInfo info = (UserInfo)NetWorks.JsonToObject(((App)System.Windows.Application.Current).msgStr, new UserInfo());
                    UpdateUserInfoByLoginOut(info);
                    NormalWindow();
                }
                else if (((App)System.Windows.Application.Current).msgId == 10090)
                {
                    GoInfoPageBy(int.Parse(((App)System.Windows.Application.Current).msgStr));
                }
                ((App)System.Windows.Application.Current).msgId = 10086;
                ((App)System.Windows.Application.Current).msgStr = "";
                NormalWindow();
            }));
        }

        /// <summary>
        /// Polls once a second until InfoWeb is ready and the tabs are bound, then delivers
        /// whatever msgId and msgStr the App holds at that moment, once.
        /// </summary>
        private void StartGetComThreadIf()
        {
            new Thread(() =>
            {
                while (System.Windows.Application.Current != null)
                {
                    if (SearchWebNotReady || TabPageNotReady)
                    {
                        try
                        {
                            Thread.Sleep(1000);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        DealOutMsg();
                        return;
                    }
                }
            })
            { IsBackground = true, Name = "GetCom" }.Start();
        }

        /// <summary>
        /// A click on the already selected tab fires no SelectionChanged, so TheTabChanged stays
        /// false and the tab is reloaded by force; both flags are reset for the next click.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!TheTabChanged && TheTabClick)
            {
                ChangeInfoZoneBy(TabList.SelectedIndex, true, true);
            }
            TheTabChanged = false;
            TheTabClick = false;
        }

        private void SearchBarHint_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            PageClick();
            DealSearWordList();
        }

        public void UpdateTheAutoUpdate()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                if (Setting != null)
                {
                    Setting.UpdateTheAutoUpdate();
                }
            }));
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TheTabClick = true;
        }

        /// <summary>
        /// Set by the download icon's mouse-down. That routed event bubbles to the DockPanel after
        /// this handler, and the flag stops the DockPanel from calling PageClick and closing the
        /// popup that was just toggled open.
        /// </summary>
        private bool IsDownBtnClick = false;
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsDownBtnClick = true;
            DownloadPop.IsOpen = !DownloadPop.IsOpen;
            HideThePageProcess();
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            IsDownBtnClick = false;
        }

        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsDownBtnClick)
            {
                PageClick();
            }
            HideThePageProcess();
        }

        private void Grid_MouseLeftButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            PageClick();
            HideThePageProcess();
        }

        public void SetTheCpuPro(int pro)
        {
            PageProcess.SetProPecent(pro);
        }
        /// <summary>
        /// Switches the max and restore buttons. Minimizing also minimizes the start card and
        /// closes the emulator popup. Any other state restores the card and reopens the popup from
        /// MumuPopShoudShow in a later dispatcher pass.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized || IsFullScreen())
            {
                MaxBtn.Visibility = Visibility.Hidden;
                NormalBtn.Visibility = Visibility.Visible;
            }
            else
            {
                MaxBtn.Visibility = Visibility.Visible;
                NormalBtn.Visibility = Visibility.Hidden;
            }
            if (WindowState == WindowState.Minimized)
            {
                if (TheStartCardWindow != null)
                {
                    TheStartCardWindow.WindowState = WindowState.Minimized;
                }
                MumuPop.IsOpen = false;
            }
            else
            {
                MumuPop.IsOpen = false;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    MumuPop.IsOpen = MumuPopShoudShow;
                }));
                if (TheStartCardWindow != null)
                {
                    TheStartCardWindow.WindowState = WindowState.Normal;
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ReloadByErrPage(true);
        }

        /// <summary>
        /// Restarts the tab and app fetch with no browser wait (block is null); needStart also
        /// opens the loading popup first.
        /// </summary>
        public void ReloadByErrPage(bool needStart)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                if (needStart)
                {
                    LoadingStart();
                }
                new Thread(() =>
                {
                    GetTheAppsByThread(null);
                })
                { Name = "GetTabPage", IsBackground = true }.Start();
            }));
        }

        /// <summary>
        /// The store URL gets the user's mobile number appended when someone is logged in, and is
        /// opened through the shell.
        /// </summary>
        private void StoreBtn_Click(object sender, RoutedEventArgs e)
        {
            string u = NetWorks.StoreUrl;
            if (UserUtils.UserInfo != null)
            {
                u = u + "&mobile=" + UserUtils.UserInfo.mobile;
            }
            Process.Start(new ProcessStartInfo(u) { UseShellExecute = true });
            SendTheClickMsg("华硕商城");
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                if (WindowState != WindowState.Minimized)
                {
                    MumuPop.IsOpen = MumuPopShoudShow;
                }
            }));
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // Window_Closed removes this handler, because the static SystemEvents event would
            // otherwise keep a reference to this window.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(OnDisplaySettingsChanged);

        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            UpdateMaxSize();
        }

        private bool IsFullScreen()
        {
            return WindowStyle == WindowStyle.None && WindowState == WindowState.Maximized;
        }

        /// <summary>
        /// Sets the maximum to the primary screen's maximized size, and both size and minimum to
        /// 1245 x 728 or the screen size if that is smaller. For example a 1200 px wide screen
        /// gives Width and MinWidth of 1200. The window then returns to the normal state.
        /// </summary>
        private void UpdateMaxSize()
        {
            MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            Width = MaxWidth < 1245 ? MaxWidth : 1245;
            Height = MaxHeight < 728 ? MaxHeight : 728;
            MinWidth = MaxWidth < 1245 ? MaxWidth : 1245;
            MinHeight = MaxHeight < 728 ? MaxHeight : 728;

            originalMaxHeight = MaxHeight;
            originalMaxWidth = MaxWidth;
            WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Pages calling through the bridge pass isWeb true, so no "pageclick" command is posted
        /// back to the page that reported the click.
        /// </summary>
        public void PageClick(bool isWeb = false)
        {
            WordList.Visibility = Visibility.Hidden;
            DownloadPop.IsOpen = false;
            FocusBtn.Focus();
            if (!isWeb)
            {
                PostComand("pageclick");
            }
        }

        /// <summary>
        /// Alt combinations report Key.System, so the real key is read from SystemKey before Tab,
        /// Up and Down are swallowed.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key key = (e.Key == Key.System) ? e.SystemKey : e.Key;
            switch (key)
            {

                case Key.Tab:
                case Key.Up:
                case Key.Down:
                    e.Handled = true;
                    break;
            }
        }

        private void SearchBarInput_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Scrolls the search box sideways by a fifth of the wheel delta; one notch of 120
            // moves 24 px.
            SearchBarInput.ScrollToHorizontalOffset(SearchBarInput.HorizontalOffset + e.Delta / 5);
        }

        private int SearchBarInputStart = 0;

        /// <summary>
        /// Scrolls so the end of the selection is visible when it is past the right edge; otherwise
        /// scrolls to its start when that is left of view.
        /// </summary>
        private void SearchBarInput_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (SearchBarInputStart == SearchBarInput.SelectionStart)
            {
                return;
            }

            int endIndex = SearchBarInput.SelectionStart + SearchBarInput.SelectionLength;
            Rect endRect = SearchBarInput.GetRectFromCharacterIndex(endIndex);
            if (endRect.Right > SearchBarInput.ActualWidth)
            {
                SearchBarInput.ScrollToHorizontalOffset(endRect.Right);
                return;
            }
            Rect startRect = SearchBarInput.GetRectFromCharacterIndex(SearchBarInput.SelectionStart);
            if (startRect.Left < 0)
            {
                SearchBarInput.ScrollToHorizontalOffset(startRect.Left);
            }
        }

        /// <summary>
        /// Clearing or replacing this reference cancels a pending close, because the sleeping
        /// thread compares it with itself after waking.
        /// </summary>
        private Thread PartMouseThread = null;

        /// <summary>
        /// Closes the user popup 500 ms after the mouse leaves, unless the mouse enters the header
        /// or the popup again in that time.
        /// </summary>
        private void StartClosePopThread()
        {
            PartMouseThread = new Thread(() =>
            {
                try
                {
                    Thread.Sleep(500);
                }
                catch
                {
                }
                // Cancelled (or replaced) while waiting: the mouse came back, the popup stays.
                if (PartMouseThread != Thread.CurrentThread)
                {
                    return;
                }
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        UserPop.IsOpen = false;
                    }));
                }
            });
            PartMouseThread.Start();
        }


        private void AbortClosePopThread()
        {
            PartMouseThread = null;
        }



        private void UserInfoPart_MouseEnter(object sender, MouseEventArgs e)
        {
            AbortClosePopThread();
            UserPop.IsOpen = true;
        }

        private void UserInfoPart_MouseLeave(object sender, MouseEventArgs e)
        {
            AbortClosePopThread();
            StartClosePopThread();
        }

        private void UserPopRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            AbortClosePopThread();
            UserPop.IsOpen = true;
        }

        private void UserPopRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            AbortClosePopThread();
            StartClosePopThread();
        }

        private void ShowAppStroePage()
        {
            CollapsedTabs(false, false);
            ShowTheThrPage(true);
        }

        private void MyBriveriaCard_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (UserUtils.UserInfo == null)
            {
                OpenLoginWindow();
                if (UserUtils.UserInfo != null)
                {
                    ShowAppStroePage();
                }
            }
            else
            {
                ShowAppStroePage();
            }
        }

        private void PopUserHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowDetailOrLoginPage();
        }

        private void PopUserName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowDetailOrLoginPage();
        }

        /// <summary>
        /// Checked before and again inside the lock, so only one caller shows the dialog and closes
        /// the window, even when several threads report the error at once.
        /// </summary>
        public void DealTimeErr()
        {
            if (TimeErrorCheck)
            {
                return;
            }
            lock (lockTimeError)
            {
                if (TimeErrorCheck)
                {
                    return;
                }
                TimeErrorCheck = true;
                AppStore.Dialog.DialogUtils.ShowTipDialog(this, "云服务访问校验失败，请检查您电脑的日期和时间设定是否准确。", "校验失败", "确定", "", "", false);
                Close();
            }
        }


        /// <summary>
        /// Unsubscribes the static display event and hides the web views while the window closes.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
            SearchWeb.Visibility = Visibility.Hidden;
            InfoWeb.Visibility = Visibility.Hidden;
            CateWeb.Visibility = Visibility.Hidden;
            MainWeb.Visibility = Visibility.Hidden;
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            MiniTheWindow(false);
        }

        private void MaxBtn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
            MaxBtn.Visibility = Visibility.Hidden;
            NormalBtn.Visibility = Visibility.Visible;
        }

        private void NormalBtn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
            MaxBtn.Visibility = Visibility.Visible;
            NormalBtn.Visibility = Visibility.Hidden;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseOrMiniWindow();
        }

        private void DonwBtn_Click(object sender, RoutedEventArgs e)
        {
            DownloadPop.IsOpen = !DownloadPop.IsOpen;
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The pages get the window width minus 205. The default size of 1245 gives 1040, the
        /// initial WEB_PAGE_WIDTH. The loading overlay follows the new size.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            WEB_PAGE_WIDTH = (float)e.NewSize.Width - 205;
            LoadingReal.Width = WEB_PAGE_WIDTH;
            LoadingReal.Height = e.NewSize.Height;
            PageClick();
        }

        /// <summary>
        /// Logged out opens the login dialog. Logged in clears the user only when UserNet.Logout
        /// returns a non-null result.
        /// </summary>
        private void PopLoginBtn_Click(object sender, RoutedEventArgs e)
        {
            if (UserUtils.UserInfo == null)
            {
                new LoginWindow() { Owner = this }.ShowDialog();
            }
            else
            {
                if (UserNet.Logout(UserUtils.UserInfo.mobile) != null)
                {
                    UserUtils.UserInfo = null;
                    UpdateUserInfo();
                }
            }
        }

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DownloadPop.IsOpen = false;
            WordList.Visibility = Visibility.Hidden;
            FocusBtn.Focus();
        }

        /// <summary>
        /// On a background thread, compares the server's privacy and user versions with the stored
        /// ones. An empty stored value takes the server version, sends the acceptance (type 1
        /// privacy, 2 user) and saves. A different stored value opens PriUpWindow after 1.5 s, with
        /// flags for which one changed. That branch does not store the new versions here.
        /// </summary>
        private void CheckThePriVersion()
        {
            new Thread(() =>
            {
                ConfigPriDetail res = UserNet.GetConfigPri();
                if (res != null)
                {
                    string pri = AppStore.Properties.Settings.Default.PriVersion;
                    string usr = AppStore.Properties.Settings.Default.UsrVersion;
                    int setPri = 0;
                    int setUsr = 0;
                    if (string.IsNullOrEmpty(pri))
                    {
                        AppStore.Properties.Settings.Default.PriVersion = res.privacy_version;
                        setPri = 1;
                    }
                    else if (!pri.Equals(res.privacy_version))
                    {
                        setPri = 2;
                    }

                    if (string.IsNullOrEmpty(usr))
                    {
                        AppStore.Properties.Settings.Default.UsrVersion = res.user_version;
                        setUsr = 1;
                    }
                    else if (!usr.Equals(res.user_version))
                    {
                        setUsr = 2;
                    }
                    if (setPri == 1)
                    {
                        new Thread(() =>
                        {
                            UserNet.AddPriv(res.privacy_version, 1);
                        })
                        { IsBackground = true }.Start();
                    }
                    if (setUsr == 1)
                    {
                        new Thread(() =>
                        {
                            UserNet.AddPriv(res.user_version, 2);
                        })
                        { IsBackground = true }.Start();
                    }
                    if (setPri == 1 || setUsr == 1)
                    {
                        AppStore.Properties.Settings.Default.Save();
                    }
                    if (setPri == 2 || setUsr == 2)
                    {
                        Thread.Sleep(1500);
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                PriUpWindow = new AppStore.Dialog.PriUpWindow(res, setPri == 2, setUsr == 2);
                                PriUpWindow.Owner = this;
                                PriUpWindow.InitTheBrowsers(CoreWebView2Env);
                                PriUpWindow.ShowDialog();
                                PriUpWindow = null;
                            }
                            catch
                            {
                            }
                        }));
                    }
                }
            })
            { Name = "CheckThePriVersion", IsBackground = true }.Start();
        }

        private AppStore.Dialog.PriUpWindow PriUpWindow = null;

        /// <summary>
        /// In AI mode the button starts the AI plugin after a login check, the same way as the AIPC
        /// tab. Otherwise it opens the store URL and records the click.
        /// </summary>
        private void StoreBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (AiHasSet)
            {
                SendTheClickMsg(PubDef.THESET == 1 ? "小硕知道" : "豆叮知道");
                if (UserUtils.UserInfo == null)
                {
                    new LoginWindow() { Topmost = true, Owner = this, WindowStartupLocation = WindowStartupLocation.CenterScreen, LoginByOut = false }.ShowDialog();
                }
                if (UserUtils.UserInfo == null)
                {
                    ((MainWindow)System.Windows.Application.Current.MainWindow).ShowToast("此功能目前仅对注册用户开放使用");
                }
                else
                {
                    new Thread(() =>
                    {
                        AppStore.Utils.AiPcPlugs.StartPCAI();
                    })
                    { IsBackground = true }.Start();
                }
                return;
            }
            string u = NetWorks.StoreUrl;
            if (UserUtils.UserInfo != null)
            {
                u = u + "&mobile=" + UserUtils.UserInfo.mobile;
            }
            Process.Start(new ProcessStartInfo(u) { UseShellExecute = true });
            SendTheClickMsg("华硕商城");
        }

        private void StoreTopBtn_Click(object sender, RoutedEventArgs e)
        {
            string u = NetWorks.StoreUrl;

            if (UserUtils.UserInfo != null)
            {
                u = u + "&mobile=" + UserUtils.UserInfo.mobile;
            }
            Process.Start(new ProcessStartInfo(u) { UseShellExecute = true });
            SendTheClickMsg("华硕商城");
        }

        private void PopEditBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowDetailOrLoginPage();
        }

        /// <summary>
        /// Shows the settings panel directly, without changing TheTabIndex or the tab selection.
        /// </summary>
        private void SetBtn_Click(object sender, RoutedEventArgs e)
        {
            LoadingEnd();
            if (LoadingWeb != null)
            {
                LoadingWeb.Visibility = Visibility.Hidden;
            }
            CloseAllDialogWindow();

            PageHS.Visibility = Visibility.Hidden;
            Mine.Visibility = Visibility.Hidden;
            PageAbort.Visibility = Visibility.Hidden;
            Setting.Visibility = Visibility.Visible;
            Setting.ScrollTop();
        }
    }
}
