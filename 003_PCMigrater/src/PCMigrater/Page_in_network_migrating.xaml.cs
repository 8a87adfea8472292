/*
 * Shows the progress of a network migration once file transfer has begun, and leads to the
 * finished state or to the fail or abort page. Two DispatcherTimers run on the UI thread: one
 * watches the TCP link every 500 ms, the other polls transfer progress every second and later
 * import progress every 100 ms. The client calls Start_Migrating once files are received; it
 * installs applications and imports the store, and updates the page through Dispatcher.Invoke at
 * each stage. The CancellationTokenSource shared with the connected page marks a run as ended, so
 * failure handlers that arrive after a cancel leave the current page alone.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;

namespace PCMigrater
{
    public partial class Page_in_network_migrating : Page
    {
        /// <summary>
        /// Set when Start_Migrating begins; after that a closed link no longer counts as a failure.
        /// </summary>
        private Boolean transportFinish = false;
        /// <summary>
        /// Set when import has finished; it turns off the link check and makes the status button
        /// close the window instead of aborting.
        /// </summary>
        private Boolean isMigFinished = false;
        private DispatcherTimer scanTimer;
        private DispatcherTimer keepAliveTimer;
        private CancellationTokenSource cts;
        public Page_in_network_migrating(CancellationTokenSource cts)
        {
            this.cts = cts;
            // A new run begins here: an abort of an earlier run no longer holds.
            Helpers.MigrationExecHelper.aborted = false;
            // 重设信息
            this.DataContext = MainWindow.displayInfo;

            InitializeComponent();
            MainWindow._window.Height = 474;

            // 开始计数器
            keepAliveTimer = new DispatcherTimer();
            keepAliveTimer.Tick +=new EventHandler(check_tcp_status);
            keepAliveTimer.Interval = System.TimeSpan.FromMilliseconds(500);
            // The link check starts at once, so a drop during transfer shows the fail page.
            keepAliveTimer.Start();

            scanTimer = new DispatcherTimer();
            scanTimer.Tick += new EventHandler(scan_transport_progress);
            scanTimer.Interval = System.TimeSpan.FromSeconds(1);
            scanTimer.Start();
        }
        public void check_tcp_status(object sender, EventArgs e) 
        {
           if(!MainWindow.tcpClient.IsConnected())
            {
                // DispatcherTimer ticks already run on the UI thread, so this Invoke runs the
                // delegate at once.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    // A drop after transfer or after finish is expected, so only an unfinished
                    // transfer leads to the fail page.
                    if (!transportFinish && !isMigFinished)
                    {
                        scanTimer.Stop();
                        keepAliveTimer.Stop();
                        Page page = new Page_in_network_fail(Page_in_network_connected.defaultInputStorePath);
                        this.Content = new Frame { Content = page };
                    }
                }));
            }
        }


        /// <summary>
        /// Import fills the last third of the bar: a helper value of "60" gives 60 / 3 + 66 = 86,
        /// and "100" gives about 99.3.
        /// </summary>
        public void scan_import_progress(object sender, EventArgs e)
        {
            // 扫描展示进度
            bar_progress.Value = double.Parse(Helpers.MigrationExecHelper.GetImportProgress(Page_in_network_connected.defaultInputStorePath)) / 3 + 66;
        }

        /// <summary>
        /// Transfer fills the first third of the bar: a helper value of "60" gives 20. The string
        /// must parse as a double, or double.Parse throws in the tick.
        /// </summary>
        public void scan_transport_progress(object sender, EventArgs e)
        {
            // 扫描展示进度
            bar_progress.Value = double.Parse(Helpers.MigrationExecHelper.GetFileRecvProgress()) / 3;
            MainWindow.displayInfo.FinishedSize = MigrateDisplayInfo.Bytes2String(Helpers.MigrationExecHelper.sendFileLength);
        }

        private void Set_Page_Transport_Finish()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate 
            {
                bar_progress.Value = 50;
                MainWindow.displayInfo.FinishedSize = MainWindow.displayInfo.MigrateSize;
                scanTimer.Stop();
                // The new 100 ms timer is only created here; Set_Page_AppInstall_Finish starts it
                // once applications are installed, so import polling waits for that stage.
                scanTimer = new DispatcherTimer();
                scanTimer.Tick += new EventHandler(scan_import_progress);
                scanTimer.Interval = System.TimeSpan.FromMilliseconds(100);
            }));
        }

        private void Set_Page_AppInstall_Finish(int appInstallNum)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate 
            {
                MainWindow.displayInfo.FinishedAppNum = appInstallNum.ToString();
                bar_progress.Value = 66;
                scanTimer.Start();
            }));
        }

        private void Set_Page_Fail()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // A cancel closed the link itself and shows the abort page already.
                if (cts.IsCancellationRequested) return;
                // Cancelling first makes any later failure call return early, so the fail page is
                // built only once.
                cts.Cancel();
                scanTimer.Stop();
                keepAliveTimer.Stop();
                Page page = new Page_in_network_fail(Page_in_network_connected.defaultInputStorePath);
                this.Content = new Frame { Content = page };
            }));
        }

        private void Set_Page_Migrate_Finish()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate 
            {
                MainWindow.displayInfo.FinishedDirectoryNum = Helpers.ScriptTemplateHelper.GetExportDirNumber(Page_in_network_connected.defaultInputStorePath).ToString();
                MainWindow.displayInfo.FinishedSettingNum = Helpers.ScriptTemplateHelper.GetExportSettingNumber(Page_in_network_connected.defaultInputStorePath).ToString();

                // 界面效果
                text_status.Text = "迁移完成";
                textblock_status.Text = String.Format("已将{0}的数据还原至本机",MainWindow.displayInfo.SrcPCName);
                bar_progress.Value = 100;
                MainWindow.displayInfo.MigrateTime = "0小时0分0秒";
                status_dot1.Width = 0;
                status_dot1.Height = 0;
                status_dot2.Width = 16;
                status_dot2.Height = 16;
                label_migrating.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1c1c1c"));
                label_finish.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0D68FD"));

                // From now on a closed link is ignored and the status button closes the window.
                isMigFinished = true;
                scanTimer.Stop();
                keepAliveTimer.Stop();
            }));
        }
        public void Connect_Fail()
        {
            Set_Page_Fail();
        }
        public void Start_Migrating()
        {
            try
            {
                transportFinish = true;
                // The link may close once the files are in, so the keep-alive check stops before
                // install and import.
                keepAliveTimer.Stop();
                // Each Set_Page call blocks in Invoke, so the import timer exists before it is
                // started, and the bar steps in order: 50 after transfer, 66 after install, 100 at
                // the end.
                Set_Page_Transport_Finish();
                Int32 appInstallNum = Helpers.ApplicationsHelper.doInstallableApplicationsAction(Page_in_network_connected.defaultInputStorePath);
                Set_Page_AppInstall_Finish(appInstallNum);
                Helpers.MigrationExecHelper.DoImport(null, Page_in_network_connected.defaultInputStorePath);
                Set_Page_Migrate_Finish();
            }
            catch
            {
                // An exception from install, import or any of the page updates ends up here and
                // shows the fail page, unless a cancel has already moved on.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    // A cancel cleared the store on the abort page, which stays.
                    if (cts.IsCancellationRequested) return;
                    cts.Cancel();
                    scanTimer.Stop();
                    keepAliveTimer.Stop();
                    Page page = new Page_in_network_fail(Page_in_network_connected.defaultInputStorePath);
                    this.Content = new Frame { Content = page };
                }));
            }
        }

        public void Button_Click_Mini(object sender, RoutedEventArgs e)
        {
            MainWindow._window.WindowState = WindowState.Minimized;
        }
       
        public void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            MainWindow._window.Close();
        }

        public void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) 
                MainWindow._window.DragMove();
        }

        private void status_button_Click(object sender, RoutedEventArgs e)
        {
            // One button acts as cancel while the migration runs and as close once it is finished.
            if (!isMigFinished)
            {
                cts.Cancel();
                scanTimer.Stop();
                keepAliveTimer.Stop();
                Page page = new Page_in_network_abort(Page_in_network_connected.defaultInputStorePath);
                this.Content = new Frame { Content = page };
            }
            else 
            {
                MainWindow._window.Close();
            }
        }
    }
}
