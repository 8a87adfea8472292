/*
 * Runs a disk export and shows its progress. The constructor first checks free space and, if the
 * data won't fit, swaps in the fail page before any timer or export starts. Otherwise a one-second
 * DispatcherTimer updates the sent size and a countdown bar, while a pool task gathers the
 * selected application data, writes scripts and the application list, then runs DoExport. The
 * shared MigrationExecHelper.aborted flag decides afterwards whether the finish screen appears.
 * The status button either aborts through Page_out_disk_abort or, once isMigFinished is set,
 * closes the window.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PCMigrater
{
    /// <summary>
    /// page_out_disk_migrating.xaml 的交互逻辑
    /// </summary>
    public partial class Page_out_disk_migrating : Page
    {
        /// <summary>
        /// Settings for this run; MigrateDataPath is the store folder that is measured, exported
        /// into and cleared on abort.
        /// </summary>
        private MigrateInfo info;
        /// <summary>
        /// Created only when the space check passes; its ticks run on the UI thread, so the handler
        /// can set bar_progress directly.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer scanTimer;
        /// <summary>
        /// Starting estimate, kept as the fixed denominator for the progress bar while
        /// displayInfo's own countdown decreases.
        /// </summary>
        private int totalSeconds;
        public Page_out_disk_migrating(MigrateInfo info)
        {
            this.info = info;
            DataContext = MainWindow.displayInfo;
            InitializeComponent();
            // Example: 8 GB to migrate with 5 GB free gives the fail page; the return skips the
            // timer and the export entirely.
            if (MainWindow.displayInfo.migrateBytes > info.DiskFreeSpace)
            {
                Page page = new Page_out_disk_fail();
                this.Content = new Frame
                {
                    Content = page
                };
                return;
            }
            this.totalSeconds = MainWindow.displayInfo.MigrateTimeSeconds;
            MainWindow._window.Height = 474;
            string storeLocation = info.MigrateDataPath;
            // Started before the export task so progress shows from the first second.
            scanTimer = new System.Windows.Threading.DispatcherTimer();
            scanTimer.Tick += new System.EventHandler(scan_export_progress);
            scanTimer.Interval = TimeSpan.FromMilliseconds(1000); // Scan Time
            scanTimer.Start();
            // Returns at its first await, so the constructor finishes while the export is still
            // running.
            Page_Wait_Migrating(info, storeLocation);
            Console.WriteLine("process exits");
        }


        /// <summary>
        /// Called from the export task once DoExport returns unaborted; counts and final UI are set on the UI
        /// thread, and the flag flip turns the status button from abort into close.
        /// </summary>
        private void Set_Page_Migrate_Finish()
        {
            this.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(
                    () =>
                    {
                        MainWindow.displayInfo.FinishedDirectoryNum = Helpers.ScriptTemplateHelper.GetExportDirNumber(info.MigrateDataPath).ToString();
                        MainWindow.displayInfo.FinishedSettingNum = Helpers.ScriptTemplateHelper.GetExportSettingNumber(info.MigrateDataPath).ToString();
                        text_status.Text = "备份完成";
                        textblock_status.Text = "已将本机数据迁移至" + MainWindow.displayInfo.DestPCName;
                        MainWindow.displayInfo.MigrateTime = "0小时0分0秒";
                        MainWindow.displayInfo.FinishedSize = MainWindow.displayInfo.MigrateSize;
                        bar_progress.Value = 100;
                        status_dot1.Width = 0;
                        status_dot1.Height = 0;
                        status_dot2.Width = 16;
                        status_dot2.Height = 16;
                        label_migrating.Foreground = new SolidColorBrush(
                            (Color)ColorConverter.ConvertFromString("#1c1c1c")
                        );
                        label_finish.Foreground = new SolidColorBrush(
                            (Color)ColorConverter.ConvertFromString("#0D68FD")
                        );
                        isMigFinished = true;
                        scanTimer.Stop();
                    }
                )
            );
        }

        /// <summary>
        /// Each tick copies sendFileLength into FinishedSize and lowers the countdown while it is
        /// above 1. With totalSeconds 120 and 119 left, the bar reads 100 - 119/120*100 ≈ 0.83. The
        /// countdown stops at 1, so only Set_Page_Migrate_Finish sets the bar to 100.
        /// </summary>
        public void scan_export_progress(object sender, System.EventArgs e)
        {
            MainWindow.displayInfo.FinishedSize = MigrateDisplayInfo.Bytes2String
                (Helpers.MigrationExecHelper.sendFileLength);
            if (MainWindow.displayInfo.MigrateTimeSeconds > 1)
            {
                MainWindow.displayInfo.MigrateTimeSeconds = MainWindow.displayInfo.MigrateTimeSeconds - 1;
                bar_progress.Value = 100.0 - (double)MainWindow.displayInfo.MigrateTimeSeconds / totalSeconds * 100.0;

            }
            // Measures the store folder each tick; while it is still smaller than migrateBytes,
            // FinishedSize is refreshed from sendFileLength.
            long folderSize = MaterialDesignDemo.Domain.DirecotryGridsViewModel.GetDirectoryLength(info.MigrateDataPath);
            if (folderSize < MainWindow.displayInfo.migrateBytes)
            {
                MainWindow.displayInfo.FinishedSize = MigrateDisplayInfo.Bytes2String
                (Helpers.MigrationExecHelper.sendFileLength);
            }
        }

        /// <summary>
        /// async void lets the constructor start the export without waiting for it to finish; the
        /// await brings a failed export back onto the UI thread, where it shows the fail page.
        /// </summary>
        private async void Page_Wait_Migrating(MigrateInfo info, string storeLocation)
        {
            try
            {
                await Wait_Migrating(info, storeLocation);
            }
            catch
            {
                // A cancel cleared the store on the abort page, which stays.
                if (Helpers.MigrationExecHelper.aborted) return;
                scanTimer.Stop();
                Content = new Frame { Content = new Page_out_disk_fail() };
            }
        }
        private Task Wait_Migrating(MigrateInfo info, string storeLocation)
        {
            // A new run begins here: an abort of an earlier run no longer holds.
            Helpers.MigrationExecHelper.aborted = false;
            // The preparation steps and the export run in this order on a pool thread; the
            // application count goes through the dispatcher because displayInfo is this page's
            // DataContext.
            return Task.Run(
                        () =>
                        {
                            Helpers.ApplicationsHelper.getSelectedApplicationUserData(info);
                            Helpers.ScriptTemplateHelper.generateScipts(info, storeLocation);
                            Helpers.ApplicationsHelper.saveSelectedApplications(info, storeLocation);
                            this.Dispatcher.Invoke(
                                System.Windows.Threading.DispatcherPriority.Normal,
                                new ThreadStart(
                                    () =>
                                    {
                                        MainWindow.displayInfo.FinishedAppNum = info.appInfo.ApplicationList.Count.ToString();
                                    }
                                )
                            );
                            Helpers.MigrationExecHelper.DoExport(info, storeLocation, true);
                            // An aborted export has its store cleared and the abort page shown.
                            if (!Helpers.MigrationExecHelper.aborted)
                                Set_Page_Migrate_Finish();
                        }
                    );
        }
        /// <summary>
        /// The title-bar handlers act on the shared main window.
        /// </summary>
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
        /// <summary>
        /// Set only inside the finish lambda on the UI thread and read by the status button on the
        /// same thread.
        /// </summary>
        private bool isMigFinished = false;
        /// <summary>
        /// Before the export finishes, the timer stops and constructing Page_out_disk_abort
        /// performs the abort and store clear; afterwards the same button closes the window.
        /// </summary>
        private void status_button_Click(object sender, RoutedEventArgs e)
        {
            if (!isMigFinished)
            {
                scanTimer.Stop();
                Page page = new Page_out_disk_abort(info);
                this.Content = new Frame
                {
                    Content = page
                };
            }
            else
            {
                MainWindow._window.Close();
            }
        }
    }
}
