/*
 * Starts the network export by waiting for a receiving PC to pair. The constructor marks the run
 * as network and shows a fresh six-digit code. It then replaces any running TcpServer with a new
 * one on port 8888 that holds the code without spaces. When that server reports a connection,
 * doConnectionUpdateStatus moves on to the connected page. Refreshing hands the new code to the
 * running server, and choosing disk closes the server and clears MainWindow.tcpServer before
 * leaving.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rssdp;
using ioChannel;
using System.Diagnostics;
using System.Security.Cryptography;

namespace PCMigrater
{
    /// <summary>
    /// Page_out_network_wait.xaml 的交互逻辑
    /// </summary>
    public partial class Page_out_network_wait : Page
    {
        private MigrateInfo info;
        private static string localPort = "8888";
        private string matchCode;
        private static SsdpRootDevice ssdpDevice = null;
        private static string localIP;

        public Page_out_network_wait(MigrateInfo info)
        {
            this.info = info;
            this.info.channel = MigrateChannel.NETWORK;
            this.DataContext = MainWindow.displayInfo;
            InitializeComponent();
            //gen match code, and bind
            matchCode = genMatchCode();
            label_code.Content = matchCode;
            // The label keeps the spaced form for reading, while MigrateInfo and the server get
            // the digits joined, so "4 7 1 2 9 5" becomes "471295".
            info.MatchCode = matchCode.Replace(" ", "");
            Console.WriteLine("match code is " + info.MatchCode);

            // Only one server is kept. An earlier one, for instance when the connected page sends
            // the user back here, is stopped before a new one is created on the same port.
            if (MainWindow.tcpServer != null)
            {
                MainWindow.tcpServer.StopServer();
                MainWindow.tcpServer = null;
            }

            MainWindow.tcpServer = new TcpServer("0.0.0.0", 8888, info.MatchCode);
            MainWindow.tcpServer.m_doUpdateConnectedStatus = new doUpdateConnectedStatus(doConnectionUpdateStatus);
            MainWindow.tcpServer.Start();
        }

        private void doConnectionUpdateStatus()
        {
            // The status callback can arrive off the UI thread, so the page swap goes through the
            // dispatcher.
            this.Dispatcher.Invoke(
            System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    delegate ()
                    {
                        Page page = new Page_out_network_connected(info);
                        this.Content = new Frame()
                        {
                            Content = page
                        };
                    }));
        }

        private string genMatchCode()
        {
            string res = "";
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[1];
                for (int i = 0; i < 6; i++)
                {
                    if(i != 0)
                        res += " ";
                    do
                    {
                        // Bytes 252 to 255 are drawn again. The kept range 0 to 251 holds exactly
                        // 28 values of each remainder mod 9, so every digit from 1 to 9 is equally
                        // likely. A byte of 17 gives 17 % 9 + 1 = 9.
                        random.GetBytes(buffer);
                    } while (buffer[0] >= 252);
                    res += (buffer[0] % 9 + 1);
                }
            }
            return res;
        }

        private void RadioButton_Click_Network(object sender, RoutedEventArgs e)
        {

        }

        private void RadioButton_Click_Disk(object sender, RoutedEventArgs e)
        {
            MainWindow.tcpServer.Close();
            // Clearing the shared field means the next wait page finds no server to stop before
            // creating its own.
            MainWindow.tcpServer = null;
            Page page = new Page_out_disk(info);
            this.Content = new Frame()
            {
                Content = page
            };
        }

        private void Button_Click_RefreshCode(object sender, RoutedEventArgs e)
        {
            matchCode = genMatchCode();
            label_code.Content = matchCode;
            info.MatchCode = matchCode.Replace(" ", "");
            Console.WriteLine("match code is " + info.MatchCode);

            // The new code is handed to the running server instead of restarting it on the port.
            MainWindow.tcpServer.setMatchCode(info.MatchCode);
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
    }
}
