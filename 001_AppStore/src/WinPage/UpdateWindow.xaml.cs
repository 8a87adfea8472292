/*
 * Runs an in-app update: it shows the version details, downloads the installer through a
 * FileDownTask and reports progress. It then launches the installer elevated and closes itself or
 * the whole app. ConfirmBtn_Click builds the installer path, then either installs an existing file
 * at once or creates the download task with DownloadComplete and DownloadProgress as callbacks.
 * ProcessBtn_Click later pauses or resumes through the same task. Both callbacks queue their UI
 * work on the application dispatcher. UpdateInfo must be set before the window loads, and
 * isEnforced equal to 1 turns every exit path into a full application shutdown.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using AppStore.NetWork;
using AppStore.Utils;

namespace AppStore.WinPage
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public UpdateInfo UpdateInfo;
        /// <summary>
        /// Null until the first download starts in ConfirmBtn_Click; after that it is reused to
        /// pause and resume.
        /// </summary>
        FileDownTask DownTask;
        /// <summary>
        /// DateTime ticks of the last progress update passed to the UI, used to throttle
        /// DownloadProgress to one update per second.
        /// </summary>
        long LastUpDateTicks;

        public UpdateWindow()
        {
            this.InitializeComponent();
            if (PubDef.THESET == 1)
            {
                this.Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/briveria.ico"));
            }
            else if (PubDef.THESET == 3)
            {
                this.Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/rog.ico"));
            }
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
            this.VersionLabel.Text = "版本：V" + UpdateInfo.versionName;
            this.SizeLabel.Text = "大小：" + UpdateInfo.sizeStr;
            this.ChangeLog.Text = UpdateInfo.changeLog.Replace("\n\n", "\n");

            // Enforced updates show the force notice and hide the close button, and the cancel
            // button is relabelled just below as an exit action.
            if (UpdateInfo.isEnforced == 1)
            {
                this.ForceTip.Visibility = Visibility.Visible;
                this.CloseBtn.Visibility = Visibility.Hidden;
            }
            else
            {
                ForceTip.Visibility = Visibility.Hidden;
                this.CloseBtn.Visibility = Visibility.Visible;
            }
            CancelBtn.Content = UpdateInfo.isEnforced == 1 ? "退出应用" : "取消";

        }

        /// <summary>
        /// Checking and unchecking store 1 or 0 in AutoUpdate and then ask the main window to
        /// refresh its auto-update state, so the main window must be a MainWindow.
        /// </summary>
        private void AutoUpdate_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingUtils.TheSettings.AutoUpdate = 0;
            SettingUtils.TheSettings = SettingUtils.TheSettings;
            (Application.Current.MainWindow as MainWindow).UpdateTheAutoUpdate();
        }

        private void AutoUpdate_Checked(object sender, RoutedEventArgs e)
        {
            SettingUtils.TheSettings.AutoUpdate = 1;
            SettingUtils.TheSettings = SettingUtils.TheSettings;
            (Application.Current.MainWindow as MainWindow).UpdateTheAutoUpdate();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Pausing first stops the transfer before the window or the app goes away.
            if (DownTask != null)
            {
                DownTask.PauseDownload();
            }

            if (this.UpdateInfo.isEnforced == 1)
            {
                (Application.Current as App).CloseReal();
                return;
            }
            this.Close();
        }

        /// <summary>
        /// Called by the FileDownTask when a download finishes, and also directly by both buttons
        /// when the installer already exists on disk. It must therefore work even when no download
        /// has run.
        /// </summary>
        public void DownloadComplete(String tag, String filePath)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                this.ProgressBar.Value = 100;
                this.ProLabel.Text = "安装中";
                (Application.Current.MainWindow as MainWindow).SaveUpdateCache(filePath, true, this.UpdateInfo.versionName);
                try
                {
                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                    p.StartInfo.FileName = filePath;
                    // The runas verb with shell execution asks Windows for elevation. Declining
                    // the prompt throws and lands in the catch.
                    p.StartInfo.Verb = "runas";
                    p.StartInfo.UseShellExecute = true;
                    p.Start();
                }
                catch
                {
                    // Not started (e.g. elevation declined): the progress button starts it again.
                    this.ProLabel.Text = "安装失败";
                    return;
                }


                // Only a successful launch gets here: an enforced update shuts down the
                // application, otherwise just this window closes.
                if (this.UpdateInfo.isEnforced == 1)
                {
                    (Application.Current as App).CloseReal();
                    return;
                }
                this.Close();
            }));

        }

        public void DownloadProgress(string tag, long size, int precent, long peace)
        {
            // A percent of -100 marks an error, and size carries the code. -98 shows a retrying
            // toast and leaves the window open, -100 shows a network-error toast and closes the
            // window, and any other size is ignored.
            if (precent == -100)
            {
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    if (Application.Current.MainWindow == null)
                    {
                        return;
                    }
                    if (size == -98)
                    {
                        (Application.Current.MainWindow as MainWindow).ShowToast("下载出错，正在重试");
                    }
                    else if (size == -100)
                    {
                        (Application.Current.MainWindow as MainWindow).ShowToast("下载出错,请检查网络");
                        this.Close();
                    }
                }));

                return;
            }

            // Progress below 100 is throttled to one UI update per second. If the last update was
            // at tick T, a report at T plus 0.4 s (4,000,000 ticks, under TicksPerSecond of
            // 10,000,000) is dropped. A report of 100 always passes.
            if (precent != 100)
            {

                if ((DateTime.Now.Ticks - LastUpDateTicks) < TimeSpan.TicksPerSecond)
                {
                    return;
                }
            }

            // Negative sizes are dropped after the throttle check but before the timestamp is
            // taken, so they don't delay the next real update.
            if (size < 0)
            {
                return;
            }

            LastUpDateTicks = DateTime.Now.Ticks;

            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                // Any accepted progress report switches the window into progress mode, hiding both
                // choice areas.
                this.NormalZone.Visibility = Visibility.Hidden;
                this.ForceZone.Visibility = Visibility.Hidden;
                this.ProgressBtn.Visibility = Visibility.Visible;
                this.ProgressBar.Value = precent;
                this.ProLabel.Text = precent.ToString() + "%";
            }));

        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            //判断文件是否已存在
            String exeFileName = this.FindResource("AppName")?.ToString() + "升级程序" + this.UpdateInfo.versionName + ".exe";
            // The file name joins the AppName resource, a fixed word and the version name, then
            // ".exe". ProcessBtn_Click builds the same path, and the two must agree or an existing
            // download is missed.
            String downloadPath = Files.FILE_DOWNLOAD_DIR_PATH + "/" + exeFileName;

            // An installer already at that path, such as one left from an earlier run, is
            // installed straight away without downloading again.
            if ( File.Exists(downloadPath))
            {
                DownloadComplete("up", downloadPath);
                return;
            }

            // A second click while a task exists does nothing here; the progress button handles
            // pause and resume.
            if (DownTask == null)
            {
                NormalZone.Visibility = Visibility.Hidden;
                ForceZone.Visibility = Visibility.Hidden;
                ProgressBtn.Visibility = Visibility.Visible;
                this.ProLabel.Text = "0%";
                this.ProgressBar.Value = 0;
                ProgressBtn.Visibility = Visibility.Visible;
                this.ConfirmBtn.Visibility = Visibility.Hidden;
                DownTask = new FileDownTask("up", this.UpdateInfo.downloadUrl, downloadPath, DownloadComplete, DownloadProgress);
                DownTask.DownloadFile(true,true);
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ProcessBtn_Click(object sender, RoutedEventArgs e)
        {
            // Must match the path built in ConfirmBtn_Click.
            String exeFileName = this.FindResource("AppName")?.ToString() + "升级程序" + this.UpdateInfo.versionName + ".exe";
            String downloadPath = Files.FILE_DOWNLOAD_DIR_PATH + "/" + exeFileName;
            if (File.Exists(downloadPath))
            {
                DownloadComplete("up", downloadPath);
                return;
            }

            // Relies on DownTask having been created by ConfirmBtn_Click. When the task is
            // stopped, it is reset to the same URL and path before downloading again.
            if (DownTask.IsRun())
            {
                DownTask.PauseDownload();
                this.ProLabel.Text = "继续";
            }
            else
            {
                DownTask.ResetTheDownInfo(this.UpdateInfo.downloadUrl, downloadPath);
                DownTask.DownloadFile(true, true);
            }
        }

        /// <summary>
        /// Reactivating on every deactivation keeps this dialog in front of the application's other
        /// windows until it closes.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.Activate();
        }
    }
}
