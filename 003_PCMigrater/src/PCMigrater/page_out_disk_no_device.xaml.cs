/*
 * Waits for a removable drive so the disk export flow can go on. A one-second DispatcherTimer
 * checks the drive list on the UI thread. When a removable drive appears, the timer stops and the
 * page replaces its own content with the disk page, passing on the same MigrateInfo. The user can
 * instead switch to the network flow, which also stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Diagnostics;

namespace PCMigrater
{
    /// <summary>
    /// Page_out_disk_no_device.xaml 的交互逻辑
    /// </summary>
    public partial class Page_out_disk_no_device : Page
    {
        private MigrateInfo info;

        private System.Windows.Threading.DispatcherTimer scanTimer;

        public Page_out_disk_no_device(MigrateInfo info)
        {
            this.info = info;
            this.DataContext = MainWindow.displayInfo;
            InitializeComponent();

            // The timer starts at once, so the first check runs about one second after the page is
            // built, not immediately.
            scanTimer = new System.Windows.Threading.DispatcherTimer();
            scanTimer.Tick += new EventHandler(scan_disk);
            scanTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
            scanTimer.Start();
        }

        //扫描本机插入的移动硬盘
        public void scan_disk(object sender, EventArgs e)
        {
            // Every drive is checked on each tick, and only a drive of type Removable leads on;
            // fixed, network and optical drives are passed over.
            foreach (System.IO.DriveInfo d in System.IO.DriveInfo.GetDrives())
            {
                if (d.DriveType == System.IO.DriveType.Removable)
                {
                    scanTimer.Stop();

                    Page_out_disk page = new Page_out_disk(info);
                    this.Content = new Frame()
                    {
                        Content = page
                    };
                }
            }
        }

        private void RadioButton_Click_Network(object sender, RoutedEventArgs e)
        {
            // The timer is stopped first, or a later tick that finds a removable drive would
            // replace this page's content with the disk page after the user chose the network.
            scanTimer.Stop();
            Page_out_network_wait page = new Page_out_network_wait(info);
            this.Content = new Frame()
            {
                Content = page
            };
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

            var processInfo = new ProcessStartInfo(MainWindow.displayInfo.StoreLink) { UseShellExecute = true };
            Process.Start(processInfo);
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
