/*
 * Fills a list with the removable drives that are ready, marks the shared MigrateInfo as a disk
 * migration and, once the user picks a drive, stores a new backup folder path on it and the
 * drive's free space before enabling Next. That same MigrateInfo is the one object passed to
 * whichever page next fills this page's Content: the no-device page, the network wait page or the
 * directory page. The title-bar handlers act on the window held in MainWindow._window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PCMigrater
{
    /// <summary>
    /// Page_out_disk.xaml 的交互逻辑: the old PC picks the removable drive to back up to.
    /// </summary>
    public partial class Page_out_disk : Page
    {
        private MigrateInfo info;

        public Page_out_disk(MigrateInfo info)
        {
            this.info = info;
            // Set before any choice is made, so every page this one hands info to sees the disk
            // channel.
            this.info.channel = MigrateChannel.DISK;
            this.DataContext = MainWindow.displayInfo;
            InitializeComponent();

            int removableDrives = 0;
            foreach (DriveInfo rootInfo in DriveInfo.GetDrives())
            {
                if (rootInfo.DriveType == DriveType.Removable)
                {
                    removableDrives++;
                    // A drive that is not ready (an empty card reader) is counted but not offered.
                    if (!rootInfo.IsReady)
                        continue;
                    ListBoxItem item = new ListBoxItem();
                    item.Content = rootInfo.VolumeLabel + "(" + rootInfo.Name + ") " + MigrateDisplayInfo.Bytes2String(rootInfo.AvailableFreeSpace);
                    // The selection handler reads the DriveInfo back from Tag.
                    item.Tag = rootInfo;
                    DiskList.Items.Add(item);
                }
            }

            // 如果搜索不到可移动磁盘，跳转到无设备页面
            if (removableDrives == 0)
            {
                // Only a machine with no removable drive at all reaches this branch. An empty card
                // reader still counts, so that user sees an empty list instead.
                Page_out_disk_no_device sub = new Page_out_disk_no_device(info);
                Content = new Frame { Content = sub };
            }
        }

        /// <summary>
        /// The backup goes to a new folder on the chosen drive; its name holds "dorsalin_switch",
        /// which is what the new PC's disk page looks for.
        /// </summary>
        private void Click_Select_Disk(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem item = DiskList.SelectedItem as ListBoxItem;
            if (item == null)
                return;
            DriveInfo drive = (DriveInfo)item.Tag;
            // drive.Name, such as E:\, already ends in a separator. The fourteen-digit time stamp
            // gives each pick a new folder name, down to the second.
            info.MigrateDataPath = Path.Combine(drive.Name, "dorsalin_switch_" + Environment.MachineName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            info.DiskFreeSpace = drive.AvailableFreeSpace;
            // Next stays enabled once set, since a cleared selection returns early and keeps the
            // last path in info.
            btn_next.IsEnabled = true;
        }

        private void RadioButton_Click_Network(object sender, RoutedEventArgs e)
        {
            Page_out_network_wait page = new Page_out_network_wait(info);
            Content = new Frame { Content = page };
        }

        private void Button_Click_Next(object sender, RoutedEventArgs e)
        {
            Page_out_diretory page = new Page_out_diretory(info);
            Content = new Frame { Content = page };
        }

        private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(MainWindow.displayInfo.StoreLink);
            }
            catch
            {
                // Failures such as a clipboard held by another process are only logged.
                Console.WriteLine("copy to clip exception!");
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.displayInfo.StoreLink == "")
                return;
            Process.Start(new ProcessStartInfo(MainWindow.displayInfo.StoreLink) { UseShellExecute = true });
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
    }
}
