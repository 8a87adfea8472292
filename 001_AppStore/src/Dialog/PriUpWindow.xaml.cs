/*
 * A modal dialog that shows the privacy and/or user terms page in a WebView2, as chosen by ShowPri
 * and ShowUsr. The caller hands over the WebView2 environment through InitTheBrowsers, and
 * Window_Loaded builds the page URL. Confirming stores the shown versions in settings and reports
 * them on a background thread. Cancelling also closes the main window.
 */
using AppStore.NetWork;
using Microsoft.Web.WebView2.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AppStore.Dialog
{
    /// <summary>
    /// PriUpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PriUpWindow : Window
    {
        /// <summary>
        /// Supplies privacy_version and user_version, which ConfirmBtn_Click stores and reports.
        /// </summary>
        public ConfigPriDetail ConfigNoRes;
        /// <summary>
        /// ShowPri and ShowUsr choose both the URL suffix and which versions are recorded on
        /// confirm.
        /// </summary>
        public bool ShowPri;
        public bool ShowUsr;

        public PriUpWindow(ConfigPriDetail config, bool showPri, bool showUsr)
        {
            ConfigNoRes = config;
            ShowPri = showPri;
            ShowUsr = showUsr;
            InitializeComponent();
            if (PubDef.THESET == 1)
            {
                Icon = new BitmapImage(new Uri(@"pack://application:,,,/MelvoTo;component/Resource/briveria.ico"));
            }
            else if (PubDef.THESET == 3)
            {
                Icon = new BitmapImage(new Uri(@"pack://application:,,,/MelvoTo;component/Resource/rog.ico"));
            }
        }

        /// <summary>
        /// async void: a failed WebView2 initialization is logged here and leaves the page blank;
        /// the buttons still answer the dialog. The caller supplies a shared environment.
        /// </summary>
        public async void InitTheBrowsers(CoreWebView2Environment env)
        {
            try
            {
                await PriWeb.EnsureCoreWebView2Async(env);
            }
            catch (Exception excep)
            {
                Utils.Files.Log("InitTheBrowsers catch===" + excep.Message);
            }
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ShowPri)
            {
                // Settings are written and saved on the UI thread before the report thread starts,
                // so the local record exists whatever the report does.
                Properties.Settings.Default.PriVersion = ConfigNoRes.privacy_version;
            }
            if (ShowUsr)
            {
                Properties.Settings.Default.UsrVersion = ConfigNoRes.user_version;
            }
            Properties.Settings.Default.Save();
            // AddPriv runs on a background thread so the dialog can close at once; its second
            // argument is 1 for the privacy version and 2 for the user version.
            new System.Threading.Thread(() =>
            {
                if(ShowPri)
                {
                    UserNet.AddPriv(ConfigNoRes.privacy_version, 1);
                }
                if (ShowUsr)
                {
                    UserNet.AddPriv(ConfigNoRes.user_version, 2);
                }
            })
            { IsBackground = true }.Start();
            Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Declining closes this dialog and then asks the main window to close through
            // CloseTheWindow.
            Close();
            ((MainWindow)(System.Windows.Application.Current.MainWindow)).CloseTheWindow();
        }

        private void PriWeb_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // On failure the settings below are skipped and the WebView2 keeps its defaults.
            if (!e.IsSuccess)
            {
                return;
            }
            PriWeb.CoreWebView2.Settings.IsZoomControlEnabled = false;
            PriWeb.CoreWebView2.Settings.IsStatusBarEnabled = true;
            // Dev tools and default context menus are on only when NetWorks.IS_REAL is false.
            PriWeb.CoreWebView2.Settings.AreDevToolsEnabled = !Utils.NetWorks.IS_REAL;
            PriWeb.CoreWebView2.Settings.AreDefaultContextMenusEnabled = !Utils.NetWorks.IS_REAL;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var showMore = "";
            showMore = showMore + (ShowPri ? "Pri":"");
            showMore = showMore + (ShowUsr ? "Usr":"");
            // Example: with both flags set, the path is /as/web/h5/upPriUsr followed by
            // PubDef.PriCPath; with only ShowUsr set it is /as/web/h5/upUsr.
            var priurl = PubDef.BaseRealUrl + "/as/web/h5/up" + showMore
                + PubDef.PriCPath;
            PriWeb.Source = new Uri(priurl, UriKind.Absolute);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key.System is reported while Alt is held, so SystemKey gives the real key and Tab or
            // arrows pressed with Alt are caught too.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            switch (key)
            {
                case Key.Tab:
                case Key.Up:
                case Key.Down:
                    // Marking these keys handled in the tunnelling preview phase stops WPF from
                    // routing them on to the controls in the window.
                    e.Handled = true;
                    return;
            }
        }

        private void UsrBookLink_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void PriBookLink_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
        }
    }
}
