/*
 * Hosts a WebView2 page that first collects a set of ids and then offers recommended apps to
 * download. The caller passes a shared CoreWebView2Environment to InitTheBrowsers; when
 * initialization completes, SetWebSettings exposes a JavaScriptBridge to the page as "bridge". On
 * load the window opens the card page when no ids are saved yet, or the app list page otherwise.
 * From there the page drives everything through the bridge: GoNextPage saves the ids and switches
 * pages, GetTheAppsList fetches recommendations, and StartDownload or ClosePage record the outcome
 * in TheStartCardData, save it and close the window, whose Closed handler hands control back to
 * the owning MainWindow.
 */
using AppStore.NetWork;
using AppStore.Utils;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace AppStore.WinPage
{
    public partial class StartCardWindow : Window
    {
        private bool PopShow = false;
        private JavaScriptBridge TheBridge;
        /// <summary>
        /// THESET 2 with CORLOR_SET 1 maps to theme 4, any other combination passes THESET through,
        /// e.g. THESET 3 gives theme=3 whatever CORLOR_SET is.
        /// </summary>
        private static int theme = PubDef.THESET == 2 && PubDef.CORLOR_SET == 1 ? 4 : PubDef.THESET;
        /// <summary>
        /// Both URLs are built once from static values when the type initializes, so later changes
        /// to NetWorks.BaseUrl or PubDef do not reach them.
        /// </summary>
        private static readonly string CARD_URL = NetWorks.BaseUrl + "/as/web/h5/start/index.html#/?theme=" + theme + "&fontr=1&appName="+PubDef.AppName;
        private static readonly string APP_URL = NetWorks.BaseUrl + "/as/web/h5/start/index.html#/apps?theme=" + theme + "&fontr=1";
        /// <summary>
        /// May be set before Loaded or left null; Window_Loaded creates an empty one when null, and
        /// every bridge method reads and saves it.
        /// </summary>
        public StartCardData TheStartCardData;
        private bool SizeChanged = false;
        public StartCardWindow()
        {
            InitializeComponent();
            TheBridge = new JavaScriptBridge(this);
        }

        /// <summary>
        /// async void, so the caller cannot await it; a failure is logged and closes the window
        /// instead of being thrown back.
        /// </summary>
        public async void InitTheBrowsers(CoreWebView2Environment env)
        {
            try
            {
                await BookBrowser.EnsureCoreWebView2Async(env);
            }
            catch (Exception excep)
            {
                Files.Log("InitTheBrowsers catch===" + excep.Message);
                this.Close();
            }
        }

        private void SetWebSettings(Microsoft.Web.WebView2.Wpf.WebView2 web)
        {
            // Alpha 0 makes the background fully transparent, so the RGB part has no visible
            // effect.
            web.DefaultBackgroundColor = Color.FromArgb(0, 255, 0, 0);
            web.CoreWebView2.AddHostObjectToScript("bridge", TheBridge);
            // Runs in each new document so page script can reach the host object through a global
            // named bridge.
            web.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("var bridge= window.chrome.webview.hostObjects.bridge;");
            web.CoreWebView2.Settings.IsZoomControlEnabled = false;
            web.CoreWebView2.Settings.IsPinchZoomEnabled = false;
            web.CoreWebView2.Settings.IsScriptEnabled = true;
            web.CoreWebView2.Settings.IsStatusBarEnabled = false;
            web.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
            web.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            // Dev tools and the default context menu are on only when NetWorks.IS_REAL is false.
            web.CoreWebView2.Settings.AreDevToolsEnabled = !NetWorks.IS_REAL;
            web.CoreWebView2.Settings.AreDefaultContextMenusEnabled = !NetWorks.IS_REAL;
        }

        private void BookBrowser_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            try
            {
                // Any exception while configuring the browser closes the window.
                SetWebSettings(BookBrowser);
            }
            catch
            {
                this.Close();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            System.Console.WriteLine("");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Left < 10 && Left != -32000)
            {
                this.Left = 10;
                this.Width = this.Width - 40;
            }
            else
            {
                this.MinWidth = 1246;
            }
            if (Top < 10 && Top != -32000)
            {
                this.Top = 10;
                this.Height = this.Height - 40;
            }
            else
            {
                this.MinHeight = 728;
            }

            if(TheStartCardData == null)
            {
                TheStartCardData = new StartCardData();
            }
            // Saved ids mean the first step is done, so the window goes straight to the app list
            // page.
            if (string.IsNullOrEmpty(TheStartCardData.WorkIds))
            {
                BookBrowser.Source = new Uri(CARD_URL);
            }
            else
            {
                BookBrowser.Source = new Uri(APP_URL);
            }
        }

        private void RootPage_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && SizeChanged)
            {
                this.DragMove();
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void BookBrowser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {

        }

        private void BookBrowser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            Thread thrLay = new Thread(() =>
            {
                Thread.Sleep(500);
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {

                }));
            })
            {
                IsBackground = true
            };
            thrLay.Start();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Owner must be a MainWindow set before the window is shown, since it is activated and
            // cast here.
            this.Owner.Activate();
            ((MainWindow)this.Owner).StartCardClose();
        }

        /// <summary>
        /// ComVisible and an AutoDual class interface are required for AddHostObjectToScript to expose this
        /// object to page script.
        /// </summary>
        [ClassInterface(ClassInterfaceType.AutoDual)]
        [ComVisible(true)]
        public class JavaScriptBridge
        {
            /// <summary>
            /// Window whose TheStartCardData and browser the bridge reads and changes.
            /// </summary>
            private StartCardWindow ownerWin = null;
            public JavaScriptBridge(StartCardWindow owner)
            {
                this.ownerWin = owner;
            }

            public void GoNextPage(string ids)
            {
                // ids are stored as the page sends them; GetTheAppsList later splits them on
                // commas and parses each part as an int.
                ownerWin.TheStartCardData.WorkIds = ids;
                Files.SaveStartSave(ownerWin.TheStartCardData);
                ownerWin.BookBrowser.Source = new Uri(APP_URL, UriKind.Absolute);
            }

            public string GetTheAppsList()
            {
                List<string> AppStrs = AppInsUtils.GetTheAppsFromRes(false).Select(item => item.packageName).ToList();
                // WorkIds must be comma-separated integers, e.g. "2,5" becomes [2, 5]; these go to
                // the server together with the package names found by AppInsUtils.
                List<int> AppTypes = ownerWin.TheStartCardData.WorkIds.Split(',').Select(int.Parse).ToList();
                List<StartRcmdAppsRes> res = Apps.GetTheStartAppList(AppStrs, AppTypes);
                // A null result closes the page with set = false, queued on the dispatcher rather
                // than run inside this script call, and the page receives null.
                if (res == null)
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                    {
                        ClosePage(false);
                    }));
                    return null;
                }
                else
                {
                    foreach (StartRcmdAppsRes item in res)
                    {
                        // Every item is sent to the page with allSel false.
                        item.allSel = false;
                    }
                    return NetWorks.ObjectToJson(res);
                }
            }

            public void StartDownload(string apps)
            {
                // apps is JSON for a list of StartRcmdApp; only appId and appName of each item are
                // used.
                List<StartRcmdApp> strApps = (List<StartRcmdApp>)(NetWorks.JsonToObject(apps, (new List<StartRcmdApp>())));
                foreach (StartRcmdApp item in strApps)
                {
                    // The two calls differ only in the last argument, false on ARM and true
                    // otherwise.
                    if (PubDef.ARM)
                    {
                        ((MainWindow)System.Windows.Application.Current.MainWindow).DownloadCard.DealWebBtnClick(item.appId, item.appName, false, false, false, false, false);
                    }
                    else
                    {
                        ((MainWindow)System.Windows.Application.Current.MainWindow).DownloadCard.DealWebBtnClick(item.appId, item.appName, false, false, false, false, true);
                    }
                }
                ClosePage(true);
            }

            public void ClosePage(bool set)
            {
                // set goes to HasDownOrNoShowSet and HasShown is always set, and the data is saved
                // before the window closes.
                ownerWin.TheStartCardData.HasDownOrNoShowSet = set;
                ownerWin.TheStartCardData.HasShown = true;
                Files.SaveStartSave(ownerWin.TheStartCardData);
                // Closed through the dispatcher: a script call may still be served by this window's browser.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    ownerWin.Close();
                }));
            }
        }

    }
}
