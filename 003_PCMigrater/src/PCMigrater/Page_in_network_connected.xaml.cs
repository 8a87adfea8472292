/*
 * Shows that a network migration is connected and waits in the background for the sending side to
 * start transferring files. The constructor points the shared tcpClient's failure callback back to
 * the wait page, then starts a task that gives the client the store path and the StartRecvFile
 * callback before calling Start. When transfer begins, StartRecvFile swaps in the migrating page,
 * hands it the same CancellationTokenSource and points the client's migrate and failure callbacks
 * at it.
 */
using PCMigrater.Helpers;

using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using System;

namespace PCMigrater
{
    /// <summary>
    /// Page_in_network_connected.xaml 的交互逻辑
    /// </summary>
    public partial class Page_in_network_connected : Page
    {
        /// <summary>
        /// Created anew by each Wait_Transport and handed on to the migrating page, which cancels
        /// it on failure or user abort and checks it so that only one result page is shown.
        /// </summary>
        CancellationTokenSource cts;
        MigrateInfo info;

        /// <summary>
        /// Store folder for received data; the migrating page reads it for progress, app install,
        /// import and result counts, and passes it to the fail and abort pages.
        /// </summary>
        public static string defaultInputStorePath = Environment.ExpandEnvironmentVariables("C:\\TEMP\\MigrationStore");

        // 网络迁移：等待连接任务
        private Task<bool> Worker { get; set; }

        private void Page_Wait_Transport(Page_in_network_connected page)
        {
            // Until transfer starts, a dropped connection sends the user back to the wait page
            // rather than to the fail page; StartRecvFile later replaces this handler.
            MainWindow.tcpClient.m_ConnectFail = Connect_Reset;
            Wait_Transport(page);
        }

        private void Wait_Transport(Page_in_network_connected page)
        {
            cts = new CancellationTokenSource();
            // The body returns true as soon as Start returns; cancelling the token closes the
            // client's socket, which ends the client thread and so Start.
            Worker = Task.Factory.StartNew(() =>
            {
                try
                {
                    // The registration is disposed when the block exits, so cancelling after Start
                    // has returned no longer closes the socket.
                    using (cts.Token.Register(() => MainWindow.tcpClient.Close()))
                    {
                        // 建立连接
                        MainWindow.tcpClient.setPath(defaultInputStorePath);
                        // The path and this callback are given to the client before Start, so it
                        // already holds them when it starts.
                        MainWindow.tcpClient.m_StartTransferFiles = page.StartRecvFile;
                        MainWindow.tcpClient.Start();
                        return true;
                    }
                }
                catch (ThreadAbortException)
                {
                    return false;
                }
            }, cts.Token);
        }


        
        public Page_in_network_connected(MigrateInfo info)
        {
            // 获取信息前置
            this.info = info;
            this.DataContext = MainWindow.displayInfo;
            InitializeComponent();

            Page_Wait_Transport(this);
        }
        private void StartRecvFile()
        {
            // Invoke runs the delegate on the page's dispatcher thread and blocks the caller until
            // it ends, because the client may raise this callback from another thread and WPF
            // elements can only be built on their own thread.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                Page_in_network_migrating page = new Page_in_network_migrating(cts);
                // From here on the client's migrate and failure calls go to the migrating page,
                // and Connect_Reset no longer runs.
                MainWindow.tcpClient.m_doMigrate = page.Start_Migrating;
                MainWindow.tcpClient.m_ConnectFail = page.Connect_Fail;
                this.Content = new Frame { Content = page };
            }));
        }


        private void Set_Page_Fail()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                Page page = new Page_in_network_fail(defaultInputStorePath);
                this.Content = new Frame { Content = page };
            }));
        }

        public void Connect_Reset()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // A fresh wait page gets the same MigrateInfo, so the user can connect again.
                Page page = new Page_in_network_wait(info);
                this.Content = new Frame { Content = page };
            }));
        }
        public void Connect_Fail()
        {
            Set_Page_Fail();
        }

        private void RadioButton_Click_Network(Object sender, RoutedEventArgs e)
        {
        }
        private void RadioButton_Click_Disk(Object sender, RoutedEventArgs e)
        {
        }

        private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SetText throws if another process holds the clipboard or the text is null; such
                // a failure is only written to the console.
                System.Windows.Clipboard.SetText(MainWindow.displayInfo.StoreLink);
            }
            catch
            {
                Console.WriteLine("copy to clip exception!");
            }
        }
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // An empty link opens nothing; UseShellExecute lets the shell choose the handler for
            // the link.
            if (MainWindow.displayInfo.StoreLink == "") return;
            Process.Start(new ProcessStartInfo(MainWindow.displayInfo.StoreLink) { UseShellExecute = true });
        }
        private void Button_Disconnect_Click(object sender, RoutedEventArgs e)
        {
            // This runs on the UI thread, so the page switch below needs no Invoke.
            MainWindow.tcpClient.Disconnect();
            // 切换
            Page page = new Page_in_network_wait(info);
            this.Content = new Frame { Content = page };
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
            // DragMove throws unless the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
                MainWindow._window.DragMove();
        }
    }
}
