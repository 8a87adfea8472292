/*
 * Shows that a receiving PC has paired over the network and lets the user go on to choose
 * directories or drop the link. While the page lives, UdpScaner's shared disconnect callback
 * points at Connect_Reset. A disconnect reported there sends the user back to the wait page, as
 * the Disconnect button does, and the wait page then stops the current TcpServer and starts a new
 * one with a fresh code. Every move replaces this page's content with a new Frame and passes on
 * the same MigrateInfo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using ioChannel;

namespace PCMigrater
{
    /// <summary>
    /// Page_out_network_connected.xaml 的交互逻辑
    /// </summary>
    public partial class Page_out_network_connected : Page
    {
        private MigrateInfo info;

        private System.Windows.Threading.DispatcherTimer keepAliveTimer;

        public Page_out_network_connected(MigrateInfo info)
        {
            this.info = info;
            this.DataContext = MainWindow.displayInfo;
            InitializeComponent();

            // Assigning, rather than adding, replaces any callback an earlier page set, so only
            // the page registered last is reset on a disconnect.
            UdpScaner.m_ConnectDisconnect = new doMigrate(Connect_Reset);
        }

        public void Connect_Reset()
        {
            // The callback can arrive off the UI thread, so the page swap is marshalled to the
            // dispatcher, and Invoke blocks the caller until it is done.
            this.Dispatcher.Invoke(
            System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    delegate ()
                    {
                        Page page = new Page_out_network_wait(info);
                        this.Content = new Frame()
                        {
                            Content = page
                        };
                    }));
        }

        private void RadioButton_Click_Network(object sender, RoutedEventArgs e)
        {
                
        }

        private void RadioButton_Click_Disk(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_Next(object sender, RoutedEventArgs e)
        {
            Page_out_diretory page = new Page_out_diretory(info);
            this.Content = new Frame()
            {
                Content = page
            };
        }

        private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard.SetText throws when another process holds the clipboard; the failure
                // is only logged, so the click then does nothing.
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

            // UseShellExecute lets the shell open the link with its default handler instead of
            // treating it as a file to run.
            var processInfo = new ProcessStartInfo(MainWindow.displayInfo.StoreLink) { UseShellExecute = true };
            Process.Start(processInfo);
        }

        private void Button_Disconnect_Click(object sender, RoutedEventArgs e)
        {
            Page_out_network_wait page = new Page_out_network_wait(info);
            this.Content = new Frame()
            {
                Content = page
            };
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
