/*
 * Runs the network export on a background task and tracks it on screen until the data has been
 * sent or the run stops. The constructor records the estimated seconds, starts a 500 ms link check
 * and a one-second countdown, then launches doMigrate on a task. doMigrate builds scripts and
 * application data under a fixed store path, exports, sends over the paired TcpServer and routes
 * each screen change through the dispatcher. The link check and the status button cancel the
 * shared CancellationTokenSource and navigate away. Once isMigFinished is set, the link check does
 * nothing and the status button just closes the window.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using ioChannel;
using PCMigrater.Helpers;

namespace PCMigrater
{
	/// <summary>
	/// Page_out_network_migrating.xaml 的交互逻辑
	/// </summary>
	public partial class Page_out_network_migrating : Page
    {
        private MigrateInfo info;
        /// <summary>
        /// After the export this field is replaced by a faster timer, so every later Stop reaches
        /// whichever timer is current.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer scanTimer;
        private System.Windows.Threading.DispatcherTimer keepAliveTimer;
        private Task<bool> Worker { get; set; }
        private CancellationTokenSource cts;
        private string defaultStorePath = "C:\\TEMP\\MigrationStore";
        private bool isMigFinished = false;

        /// <summary>
        /// The server paired for this run; a disconnect may put a new one in MainWindow.tcpServer.
        /// </summary>
        private TcpServer tcpServer = MainWindow.tcpServer;

        private int totalSeconds;

        public Page_out_network_migrating(MigrateInfo info)
        {
            this.info = info;
            this.DataContext = MainWindow.displayInfo;
            InitializeComponent();

            // This is taken before the countdown starts lowering MigrateTimeSeconds, so the
            // progress bar keeps a fixed denominator.
            totalSeconds = MainWindow.displayInfo.MigrateTimeSeconds;

            keepAliveTimer = new System.Windows.Threading.DispatcherTimer();
            keepAliveTimer.Tick += new EventHandler(check_tcp_status);
            keepAliveTimer.Interval = TimeSpan.FromMilliseconds(500);
            keepAliveTimer.Start();

            scanTimer = new System.Windows.Threading.DispatcherTimer();
            scanTimer.Tick += new EventHandler(scan_timer);
            scanTimer.Interval = TimeSpan.FromMilliseconds(1000);
            scanTimer.Start();
            Page_Migrating();
        }

        public void check_tcp_status(object sender, EventArgs e)
        {
            // This checks the server captured when the page was built, so a newer
            // MainWindow.tcpServer does not change it. The tick runs on the UI thread, so the
            // Invoke below runs inline.
            if (!tcpServer.IsConnected())
            {
                this.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    delegate ()
                    {
                        if (isMigFinished == false)
                        {
                            // Cancelling triggers the registration in doMigrate that stops the
                            // export.
                            cts.Cancel();
                            scanTimer.Stop();
                            keepAliveTimer.Stop();
                            Page page = new Page_out_network_fail(defaultStorePath, tcpServer);
                            this.Content = new Frame()
                            {
                                Content = page
                            };
                        }
                    }));
            }
        }

        public void scan_timer(object sender, EventArgs e)
        {
            //转化为KB，少个线程。
            MainWindow.displayInfo.FinishedSize = MigrateDisplayInfo.Bytes2String(MigrationExecHelper.sendFileLength);

            //时间
            if(MainWindow.displayInfo.MigrateTimeSeconds > 1)
            {
                MainWindow.displayInfo.MigrateTimeSeconds -= 1;
                // The bar follows elapsed time, not bytes. With 60 seconds estimated, 15 ticks
                // leave 45, giving 100 - 45/60*100 = 25. The countdown stops at 1, so the bar
                // stays just under 100 until the finish step sets it. A start value of 1 or less
                // skips the division.
                bar_progress.Value = 100 - (double)MainWindow.displayInfo.MigrateTimeSeconds / totalSeconds * 100;
            }
        }

        public void scan_export_progress(object sender, EventArgs e)
        {
            // The reported progress string is parsed and halved, so a report of 80 puts the bar at
            // 40; a result of zero or less leaves the bar as it is.
            double res = double.Parse(MigrationExecHelper.GetExportProgress(defaultStorePath)) / 2;
            if (res > 0)
            {
                bar_progress.Value = res;
            }
        }

        public void scan_transport_progress(object sender, EventArgs e)
        {
            //转化为KB，少个线程。
            MainWindow.displayInfo.FinishedSize = MigrateDisplayInfo.Bytes2String(MigrationExecHelper.sendFileLength);
        }

        private void Set_Page_Export_Finish()
        {
            this.Dispatcher.Invoke(
            System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    delegate ()
                    {
                        // The old timer is stopped before the field is replaced, or it would keep
                        // counting down with nothing left to stop it. The new 100 ms timer only
                        // refreshes the sent size, so the countdown and the bar stay still during
                        // the transfer.
                        scanTimer.Stop();
                        scanTimer = new System.Windows.Threading.DispatcherTimer();
                        scanTimer.Tick += new EventHandler(scan_transport_progress);
                        scanTimer.Interval = TimeSpan.FromMilliseconds(100);
                        scanTimer.Start();
                    }));
        }

        private void Set_Page_Migrate_Finish()
        {
            this.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    delegate ()
                    {
                        //count res
                        MainWindow.displayInfo.FinishedDirectoryNum = ScriptTemplateHelper.GetExportDirNumber(defaultStorePath).ToString();
                        MainWindow.displayInfo.FinishedSettingNum = ScriptTemplateHelper.GetExportSettingNumber(defaultStorePath).ToString();

                        //处理界面显示
                        text_status.Text = "迁移完成";
                        textblock_status.Text = "已将本机数据迁移至" + MainWindow.displayInfo.DestPCName;
                        bar_progress.Value = 100;
                        // The shown sent size becomes the full migrate size instead of the byte
                        // counter's last value.
                        MainWindow.displayInfo.FinishedSize = MainWindow.displayInfo.MigrateSize;
                        MainWindow.displayInfo.MigrateTime = "0小时0分0秒";

                        // The dots are swapped by size: the first shrinks to 0 and the second
                        // grows to 16 by 16.
                        status_dot1.Width = 0;
                        status_dot1.Height = 0;
                        status_dot2.Width = 16;
                        status_dot2.Height = 16;

                        label_migrating.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1c1c1c"));
                        label_finish.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0D68FD"));
                        // From here on, a lost link or the status button no longer cancels the run
                        // or leaves the page.
                        isMigFinished = true;
                        scanTimer.Stop();
                        keepAliveTimer.Stop();
                    }));
        }

        private void Page_Migrating()
        {
            Start_Migrating();
        }

        private void Start_Migrating()
        {
            // The token source must exist before the task starts, because doMigrate reads cts on
            // the worker thread. A token already cancelled would keep the task from running at
            // all.
            cts = new CancellationTokenSource();
            // A new run begins here: an abort of an earlier run no longer holds.
            MigrationExecHelper.aborted = false;
            Worker = Task.Factory.StartNew(doMigrate, cts.Token);
        }

        private void Button_Click_Mini(object sender, RoutedEventArgs e)
        {
            MainWindow._window.WindowState = WindowState.Minimized;
        }

        private void Button_Click_Close(object sender, RoutedEventArgs e)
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
            if (isMigFinished == false)
            {
                // Cancelling first runs the registered DoAbort, and the worker's generic catch
                // then sees the request and leaves the abort page in place.
                cts.Cancel();
                scanTimer.Stop();
                keepAliveTimer.Stop();
                Page page = new Page_out_network_abort(defaultStorePath);
                this.Content = new Frame()
                {
                    Content = page
                };
            }
            else
            {
                MainWindow._window.Close();
            }
        }

        private bool doMigrate()
        {
            try
            {
                // Cancelling stops a running export, and the cancelled worker goes no further
                // than the export (the abort and fail pages close the link itself); disposing the
                // registration ends that link once the work returns.
                using (cts.Token.Register(MigrationExecHelper.DoAbort))
                {
                    //产生脚本
                    ScriptTemplateHelper.generateScipts(info, defaultStorePath);

                    //产生应用数据
                    ApplicationsHelper.saveSelectedApplications(info, defaultStorePath);

                    // The app count is read after saveSelectedApplications has run, and the
                    // display info is written on the dispatcher thread.
                    this.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(
                            delegate ()
                            {
                                MainWindow.displayInfo.FinishedAppNum = info.appInfo.ApplicationList.Count.ToString();
                            }));

                    MigrationExecHelper.DoExport(info, defaultStorePath, true);
                    // Without this check a cancelled export would go on to the send step; the
                    // throw lands in the OperationCanceledException handler.
                    cts.Token.ThrowIfCancellationRequested();
                    Set_Page_Export_Finish();
                    MigrationExecHelper.DoSendFiles(tcpServer, defaultStorePath);
                    tcpServer.StartFileTransfer();
                    Set_Page_Migrate_Finish();
                }
                return true;

            }
            catch (OperationCanceledException) {
                // A cancel reports false; the page state is changed by whoever cancelled, not
                // here.
                return false;
            }
            catch {
                // A failure nobody cancelled (export, a broken transfer) shows the fail page.
                this.Dispatcher.Invoke(new Action(delegate ()
                {
                    // When a cancel came first, the page has already moved to the abort or fail
                    // page, so this navigates only when nobody cancelled.
                    if (!cts.IsCancellationRequested)
                    {
                        scanTimer.Stop();
                        keepAliveTimer.Stop();
                        this.Content = new Frame() { Content = new Page_out_network_fail(defaultStorePath, tcpServer) };
                    }
                }));
                return false;
            }
        }

        private void Applications()
        {
            // Makes the same update that doMigrate makes through the dispatcher, but writes it
            // directly.
            MainWindow.displayInfo.FinishedAppNum = info.appInfo.ApplicationList.Count.ToString();
        }
    }
}
