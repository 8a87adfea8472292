/*
 * Code-behind for the pages of a migration wizard that restores data from a removable disk, plus
 * the abort, failure and network-abort screens. Each page navigates by replacing its own Content
 * with a new Frame that hosts the next page, and passes the shared MigrateInfo along. Page_in_disk
 * lists matching folders on removable drives and stores the chosen path. If no removable drive
 * exists, Page_in_disk_no_device polls every second until one appears and then rebuilds
 * Page_in_disk. Page_in_disk_migrating runs the install and import on a worker task, polls
 * progress once a second, and ends on its finished state or the fail page. Every page binds to
 * MainWindow.displayInfo and drives MainWindow._window from its title bar.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PCMigrater.Helpers;

namespace PCMigrater
{
    /// <summary>
    /// Page_in_disk.xaml 的交互逻辑
    /// </summary>
    public partial class Page_in_disk : Page
    {
        /// <summary>
        /// Shared migration state handed from page to page; Click_Select_Disk writes
        /// MigrateDataPath here, and Page_in_disk_migrating later reads it.
        /// </summary>
        MigrateInfo info;


        public Page_in_disk(MigrateInfo info)
        {
            this.info = info;
            // The count is taken before the readiness check, so a removable drive that is not
            // ready still keeps this page instead of switching to the no-device page.
            int removableDrives = 0;
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // displayInfo as soon as they load.
            this.DataContext = MainWindow.displayInfo;
            InitializeComponent();

            foreach (DriveInfo rootInfo in DriveInfo.GetDrives())
            {
                if (rootInfo.DriveType == DriveType.Removable)
                {
                    removableDrives++;
                    // A drive that is not ready (an empty card reader) has no label or folders to list.
                    if (!rootInfo.IsReady)
                        continue;
                    Expander driveExpander = new Expander();
                    // For a drive labelled "BACKUP" at "E:\" the header reads "BACKUP(E:\)".
                    driveExpander.Header = rootInfo.VolumeLabel + "(" + rootInfo.Name + ")";
                    driveExpander.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E6EFFE"));
                    ListBox folderList = new ListBox();
                    folderList.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    driveExpander.Content = folderList;

                    DirectoryInfo root = new DirectoryInfo(rootInfo.Name);
                    // Only the top-level folders of the drive root are examined, and
                    // string.Contains is ordinal, so the name match is case-sensitive.
                    foreach (DirectoryInfo folder in root.GetDirectories())
                    {
                        if (folder.Name.Contains("dorsalin_switch"))
                        {
                            ListBoxItem item = new ListBoxItem();
                            item.Content = folder.FullName;
                            item.IsEnabled = true;
                            // Selected fires when an item becomes selected, not on every click.
                            // Each drive has its own ListBox, so the path from the most recently
                            // selected item is the one stored.
                            item.Selected += new RoutedEventHandler(Click_Select_Disk);
                            folderList.Items.Add(item);
                        }
                    }

                    // The expander is added even when no folder matched, so such a drive shows an
                    // empty list.
                    DiskList.Children.Add(driveExpander);
                }
            }

            // 如果搜索不到可移动磁盘，跳转到无设备页面
            if (removableDrives == 0)
            {
                Page_in_disk_no_device sub = new Page_in_disk_no_device(info);
                // The page's controls are dropped and the new Frame shows the no-device page,
                // which keeps polling for a drive.
                Content = new Frame { Content = sub };
            }
        }

        private void Click_Select_Disk(object sender, RoutedEventArgs e)
        {
            // Content was set to the folder's FullName, so this yields the absolute folder path.
            string dir = ((ListBoxItem)sender).Content.ToString();
            this.info.MigrateDataPath = dir;
            // btn_next is enabled here, after the path has been stored, so the migrating page it
            // opens has a path to read.
            btn_next.IsEnabled = true;
        }

        private void RadioButton_Click_Network(object sender, RoutedEventArgs e)
        {
            Page_in_network_wait sub = new Page_in_network_wait(this.info);
            Content = new Frame { Content = sub };
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            Page_in_disk_migrating sub = new Page_in_disk_migrating(this.info);
            Content = new Frame { Content = sub };
        }

        private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard.SetText can throw, for example while another process holds the
                // clipboard. The error is only written to the console and the click has no other
                // effect.
                Clipboard.SetText(MainWindow.displayInfo.StoreLink);
            }
            catch
            {
                Console.WriteLine("copy to clip exception!");
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.displayInfo.StoreLink == "")
                return;
            // UseShellExecute = true makes the OS open the link with its default handler instead
            // of treating it as an executable path.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(MainWindow.displayInfo.StoreLink) { UseShellExecute = true });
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
            // DragMove is only valid while the left button is down, so moves without a pressed
            // button are ignored.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                MainWindow._window.DragMove();
            }
        }
    }

    /// <summary>
    /// Page_in_disk_abort.xaml 的交互逻辑
    /// </summary>
    public partial class Page_in_disk_abort : Page
    {
        public Page_in_disk_abort()
        {
            this.DataContext = MainWindow.displayInfo;
            // The abort runs in the constructor, so just creating this page stops the running
            // import. The abort button on the migrating page relies on this.
            MigrationExecHelper.DoAbort();
            InitializeComponent();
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
            {
                MainWindow._window.DragMove();
            }
        }
    }

    /// <summary>
    /// Page_in_disk_fail.xaml 的交互逻辑
    /// </summary>
    public partial class Page_in_disk_fail : Page
    {
        public Page_in_disk_fail()
        {
            this.DataContext = MainWindow.displayInfo;
            InitializeComponent();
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
            {
                MainWindow._window.DragMove();
            }
        }
    }

    /// <summary>
    /// Page_in_disk_migrating.xaml 的交互逻辑
    /// </summary>
    public partial class Page_in_disk_migrating : Page
    {
        /// <summary>
        /// Path source for the import and the progress query.
        /// </summary>
        MigrateInfo info;
        /// <summary>
        /// Set by Set_Page_Migrate_Finish. status_button_Click uses it to choose between aborting
        /// and closing the window.
        /// </summary>
        bool isMigFinished = false;
        /// <summary>
        /// Polls import progress each second on the UI thread. It is stopped when the run finishes
        /// or fails.
        /// </summary>
        DispatcherTimer scanTimer;

        public Page_in_disk_migrating(MigrateInfo info)
        {
            this.info = info;
            this.DataContext = MainWindow.displayInfo;
            InitializeComponent();
            MainWindow._window.Height = 474;
            scanTimer = new DispatcherTimer();
            // A DispatcherTimer raises Tick on the UI thread, so scan_import_progress can update
            // bar_progress directly.
            scanTimer.Tick += new EventHandler(scan_import_progress);
            scanTimer.Interval = TimeSpan.FromSeconds(1);
            scanTimer.Start();
            Page_Wait_Migrating(info.MigrateDataPath);
        }

        public void scan_import_progress(object sender, EventArgs e)
        {
            // 获取导入进度并展示在进度条上
            bar_progress.Value = Double.Parse(MigrationExecHelper.GetImportProgress(info.MigrateDataPath));
        }

        /// <summary>
        /// Called from the worker task, so every control change goes through Dispatcher.Invoke.
        /// Because Invoke is synchronous, the task finishes only after the page shows its finished
        /// state.
        /// </summary>
        private void Set_Page_Migrate_Finish()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate
            {
                this.text_status.Text = "迁移完成";
                this.textblock_status.Text = String.Format("已将{0}的数据还原至本机", MainWindow.displayInfo.SrcPCName);
                MainWindow.displayInfo.MigrateTime = "0小时0分0秒";
                // The finished size is set to the full migration size, so the two figures match
                // once the run is done.
                MainWindow.displayInfo.FinishedSize = MainWindow.displayInfo.MigrateSize;
                this.bar_progress.Value = 100;
                // Shrinking dot1 to zero and growing dot2 to 16 moves the step marker from
                // "migrating" to "finished".
                this.status_dot1.Width = 0;
                this.status_dot1.Height = 0;
                this.status_dot2.Width = 16;
                this.status_dot2.Height = 16;
                this.label_migrating.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1c1c1c"));
                this.label_finish.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0D68FD"));

                // The flag is written on the UI thread, the same thread that status_button_Click
                // reads it on.
                this.isMigFinished = true;
                // Stopping here keeps a later tick from overwriting the final value of 100 with a
                // fresh poll.
                scanTimer.Stop();
            });
        }

        /// <summary>
        /// async void lets the constructor start the restore without blocking the UI; awaiting
        /// brings any exception from the task back onto the UI thread, where it shows the fail page.
        /// </summary>
        private async void Page_Wait_Migrating(string storeLocation)
        {
            try
            {
                // 等待数据导入完成
                await Wait_Migrating(storeLocation);
            }
            catch
            {
                // The timer is stopped before the fail page replaces the content, so progress is
                // no longer polled for a run that failed.
                scanTimer.Stop();
                Content = new Frame { Content = new Page_in_disk_fail() };
            }
        }

        /// <summary>
        /// Runs on the thread pool in a fixed order: install applications, import the stored data,
        /// then read the directory and setting counts from the store. An exception at any step
        /// faults the returned task, and Page_Wait_Migrating turns that into the fail page.
        /// </summary>
        private System.Threading.Tasks.Task Wait_Migrating(string storeLocation)
        {
            // A new run begins here: an abort of an earlier run no longer holds.
            MigrationExecHelper.aborted = false;
            return System.Threading.Tasks.Task.Run(() =>
            {
                int appNum = ApplicationsHelper.doInstallableApplicationsAction(storeLocation);
                // displayInfo is bound to UI controls, so it is written only through the
                // dispatcher.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    MainWindow.displayInfo.FinishedAppNum = appNum.ToString();
                });

                // 导入硬盘备份中的数据
                MigrationExecHelper.DoImport(null, storeLocation);

                this.Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    // These counts are read from the store only after DoImport returns.
                    MainWindow.displayInfo.FinishedDirectoryNum = ScriptTemplateHelper.GetExportDirNumber(storeLocation).ToString();
                    MainWindow.displayInfo.FinishedSettingNum = ScriptTemplateHelper.GetExportSettingNumber(storeLocation).ToString();
                });

                Set_Page_Migrate_Finish();
            });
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
            {
                MainWindow._window.DragMove();
            }
        }

        /// <summary>
        /// Before the run is finished this opens the abort page, whose constructor calls DoAbort.
        /// After the run is finished it closes the window.
        /// </summary>
        private void status_button_Click(object sender, RoutedEventArgs e)
        {
            if (!isMigFinished)
            {
                Page sub = new Page_in_disk_abort();
                Content = new Frame { Content = sub };

            }
            else
            {
                MainWindow._window.Close();
            }
        }
    }

    /// <summary>
    /// Page_in_disk_no_device.xaml 的交互逻辑
    /// </summary>
    public partial class Page_in_disk_no_device : Page
    {
        MigrateInfo info;
        /// <summary>
        /// Polls every second for a removable drive to appear.
        /// </summary>
        DispatcherTimer scanTimer;

        public Page_in_disk_no_device(MigrateInfo info)
        {
            this.info = info;
            this.DataContext = MainWindow.displayInfo;
            InitializeComponent();
            scanTimer = new DispatcherTimer();
            scanTimer.Tick += new EventHandler(scan_disk);
            scanTimer.Interval = TimeSpan.FromSeconds(1);
            scanTimer.Start();
        }

        /// <summary>
        /// The first removable drive found, ready or not, leads to a new Page_in_disk, which
        /// rescans every drive itself.
        /// </summary>
        public void scan_disk(object sender, EventArgs e)
        {
            // 若搜索到可移动磁盘，终止计时器并跳转到选择数据界面
            foreach (DriveInfo rootInfo in DriveInfo.GetDrives())
            {
                if (rootInfo.DriveType == DriveType.Removable)
                {
                    // The timer is stopped before navigating so later ticks cannot build a second
                    // page; break ends the scan for this tick.
                    scanTimer.Stop();
                    Page_in_disk sub = new Page_in_disk(this.info);
                    Content = new Frame { Content = sub };
                    break;
                }
            }
        }

        private void RadioButton_Click_Network(object sender, RoutedEventArgs e)
        {
            // Stopped before leaving so scan_disk cannot navigate away from the network page.
            scanTimer.Stop();
            Page_in_network_wait sub = new Page_in_network_wait(this.info);
            Content = new Frame { Content = sub };
        }

        private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(MainWindow.displayInfo.StoreLink);
            }
            catch
            {
                Console.WriteLine("copy to clip exception!");
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.displayInfo.StoreLink == "")
                return;
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(MainWindow.displayInfo.StoreLink) { UseShellExecute = true });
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
            {
                MainWindow._window.DragMove();
            }
        }
    }

    /// <summary>
    /// Page_in_network_abort.xaml 的交互逻辑
    /// </summary>
    public partial class Page_in_network_abort : Page
    {
        /// <summary>
        /// Creating this page tears the network run down in a fixed order: close the shared TCP
        /// client, abort the migration, then delete the files at storeLocation.
        /// </summary>
        public Page_in_network_abort(string storeLocation)
        {
            this.DataContext = MainWindow.displayInfo;
            MainWindow.tcpClient.Close();
            MigrationExecHelper.DoAbort();
            // 清理储存文件
            MigrationExecHelper.DoClearStore(storeLocation);
            InitializeComponent();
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
            {
                MainWindow._window.DragMove();
            }
        }
    }
}
