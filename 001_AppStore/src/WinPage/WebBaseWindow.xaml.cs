/*
 * Window that hosts a WebView2 browser with zoom, status bar, swipe, accelerator keys, dev tools
 * and context menus turned off. The constructor starts browser setup, creating the shared
 * MainWindow.CoreWebView2Env on first use with Files.PATH_WEB as the user data folder and reusing
 * it afterwards. Once the browser reports a successful initialization its settings are applied,
 * and a subclass can override Window_Set, which runs on Loaded, for its own setup.
 */
using Microsoft.Web.WebView2.Core;
using AppStore.Utils;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AppStore.WinPage
{
    public partial class WebBaseWindow : Window
    {
        public WebBaseWindow()
        {
            InitializeComponent();
            if (PubDef.THESET == 1)
            {
                Icon = new BitmapImage(new System.Uri("pack://application:,,,/MelvoTo;component/Resource/briveria.ico"));
            }
            else if (PubDef.THESET == 3)
            {
                Icon = new BitmapImage(new System.Uri("pack://application:,,,/MelvoTo;component/Resource/rog.ico"));
            }

            // InitTheBrowsers is async void, so the constructor does not wait for it; a failed
            // initialization is logged there and leaves the page blank.
            InitTheBrowsers();
        }

        private async void InitTheBrowsers()
        {
            try
            {
                // The environment is created once and shared; later windows pass the existing one
                // straight to EnsureCoreWebView2Async.
                if (MainWindow.CoreWebView2Env == null)
                {
                    CoreWebView2EnvironmentOptions options = new CoreWebView2EnvironmentOptions
                    {
                        AdditionalBrowserArguments = "--disable-features=RendererCodeIntegrity"
                    };
                    // A null browser folder makes WebView2 use the installed runtime.
                    MainWindow.CoreWebView2Env = await CoreWebView2Environment.CreateAsync(null, Files.PATH_WEB, options);
                }
                await BookBrowser.EnsureCoreWebView2Async(MainWindow.CoreWebView2Env);
            }
            catch (System.Exception excep)
            {
                Files.Log("InitTheBrowsers catch===" + excep.Message);
            }
        }

        private void BookBrowser_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // After a failed initialization none of the settings below are applied.
            if (!e.IsSuccess)
            {
                return;
            }
            BookBrowser.DefaultBackgroundColor = System.Drawing.Color.Transparent;
            BookBrowser.CoreWebView2.Settings.IsZoomControlEnabled = false;
            BookBrowser.CoreWebView2.Settings.IsPinchZoomEnabled = false;
            BookBrowser.CoreWebView2.Settings.IsScriptEnabled = true;
            BookBrowser.CoreWebView2.Settings.IsStatusBarEnabled = false;
            BookBrowser.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
            BookBrowser.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            BookBrowser.CoreWebView2.Settings.AreDevToolsEnabled = false;
            BookBrowser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Window_Set();
        }
        /// <summary>
        /// Empty hook called from Window_Loaded, so an override needs no base call.
        /// </summary>
        protected virtual void Window_Set()
        {
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt-modified keys arrive as Key.System, so SystemKey is read; Tab, Up and Down are
            // swallowed to keep focus from moving by keyboard.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.Tab || key == Key.Up || key == Key.Down)
            {
                e.Handled = true;
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
