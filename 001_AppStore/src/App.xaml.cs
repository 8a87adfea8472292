using System;
using System.Linq;
using System.Windows;
using AppStore.Utils;
using AppStore.WinPage;

namespace AppStore
{
    public partial class App : Application
    {
        /// <summary>
        /// A message from another start (WM_COPYDATA), replayed by the main window once it is ready.
        /// </summary>
        public int msgId;

        public string msgStr;

        /// <summary>
        /// Set by the quit thread; stops windows and callbacks from starting anew.
        /// </summary>
        public bool ExitFlag;

        private System.Windows.Forms.NotifyIcon notifyIcon;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Order matters: PubDef's ARM flag feeds MainWindow's static fields, the default paths
            // feed the default settings, and the settings feed CreateAppDir.
            Bios.CheckCurArch();
            Files.CreateDefaultPath();
            _ = SettingUtils.TheSettings;
            Files.CreateAppDir();
            ProMsg.InitMassge();
            NetWorks.InintSet();
            // The splash runs the consent, WebView2 and single-instance checks, then opens MainWindow.
            new SplashWindow().Show();
        }

        /// <summary>
        /// Tray icon: opening it brings the main window back (close may only hide it to the tray),
        /// exit quits through the main window.
        /// </summary>
        public void SetNotifyIcon()
        {
            if (notifyIcon != null)
            {
                return;
            }
            var menu = new System.Windows.Forms.ContextMenuStrip();
            menu.Items.Add("打开", null, (s, a) => ShowMainWindow());
            menu.Items.Add("退出", null, (s, a) => FindMainWindow()?.CloseTheWindow());
            notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath),
                Text = (string)FindResource("AppName"),
                ContextMenuStrip = menu,
                Visible = true
            };
            notifyIcon.MouseDoubleClick += (s, a) => ShowMainWindow();
        }

        private MainWindow FindMainWindow()
        {
            return Windows.OfType<MainWindow>().FirstOrDefault();
        }

        private void ShowMainWindow()
        {
            MainWindow window = FindMainWindow();
            if (window != null)
            {
                window.Show();
                window.ShowInTaskbar = true;
                window.WindowState = WindowState.Normal;
                window.Activate();
            }
        }

        /// <summary>
        /// Ends the process: some worker threads are not background threads, so Shutdown alone
        /// would leave it running.
        /// </summary>
        public void CloseReal()
        {
            if (notifyIcon != null)
            {
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
                notifyIcon = null;
            }
            Shutdown();
            Environment.Exit(0);
        }
    }
}
