/*
 * Lets the user join another PC over the network by typing a six-digit code, or switch to disk
 * migration instead. The connect click puts the page into a busy state and joins the six box texts
 * into one code. It then starts Connect_Server on a pool thread, which stores a new client in the
 * shared MainWindow.tcpClient and calls Connect. Dispatcher.Invoke carries the result back to the
 * UI thread, where it either replaces the page with the connected page or restores the controls in
 * a failed state. The digit-only filter and focus stepping let the six boxes be filled one after
 * another.
 */
using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace PCMigrater
{
    /// <summary>
    /// page_in_network_wait.xaml 的交互逻辑
    /// </summary>
    public partial class Page_in_network_wait : Page
    {
        /// <summary>
        /// Succeeds when the typed text holds at least one digit anywhere, so a single keystroke
        /// "7" passes and "a" does not.
        /// </summary>
        private static readonly Regex _regExp = new Regex(@"\d");
        /// <summary>
        /// Migration settings received from the previous page and passed on unchanged to
        /// Page_in_disk or Page_in_network_connected.
        /// </summary>
        private MigrateInfo info;
        public Page_in_network_wait(MigrateInfo info)
        {
            // A client left in the shared static field by an earlier visit is stopped and cleared,
            // so each visit starts without an open connection.
            if (MainWindow.tcpClient != null)
            {
                MainWindow.tcpClient.Stop();
                MainWindow.tcpClient = null;
            }
            this.info = info;
            DataContext = MainWindow.displayInfo;
            InitializeComponent();
        }

        /// <summary>
        /// Shows the failed state on the calling thread: red digits, a centred message, and the
        /// connect button re-enabled as a retry with its spinner off; btn_disk is left as it is.
        /// </summary>
        private void Set_Connect_Fail_Info()
        {
            fail_label.Content = "连接失败\r\n请检查网络是否一致或数字是否正确";
            fail_label.HorizontalAlignment = HorizontalAlignment.Center;
            input_code_1.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#E20001 ")
            );
            input_code_2.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#E20001 ")
            );
            input_code_3.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#E20001 ")
            );
            input_code_4.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#E20001 ")
            );
            input_code_5.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#E20001 ")
            );
            input_code_6.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#E20001 ")
            );
            btn_connect_text.Text = "重新连接";
            btn_connect.IsEnabled = true;
            MaterialDesignThemes.Wpf.ButtonProgressAssist.SetIsIndeterminate(btn_connect, false);
        }

        /// <summary>
        /// Moves to disk migration by wrapping Page_in_disk in a new Frame that becomes this page's
        /// content.
        /// </summary>
        private void RadioButton_Click_Disk(object sender, RoutedEventArgs e)
        {
            Page page = new Page_in_disk(info);
            this.Content = new Frame
            {
                Content = page
            };
        }

        /// <summary>
        /// Runs on the worker task; Dispatcher.Invoke blocks that worker until the lambda has
        /// replaced the content on the UI thread, which owns the page.
        /// </summary>
        private void Set_Page_Connected_From_Thread()
        {
            this.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(
                    () => {
                        Page page = new Page_in_network_connected(info);
                        this.Content = new Frame
                        {
                            Content = page
                        };
                    }
                )
            );
        }

        /// <summary>
        /// Reverses the busy state set by Button_Click_Connect on the UI thread: both buttons are
        /// enabled again, the spinner stops and the six boxes turn red.
        /// </summary>
        private void Set_Page_Connected_Fail_From_Thread()
        {
            this.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(
                    () => {
                        fail_label.Content = "连接失败\r\n请检查网络是否一致或数字是否正确";
                        input_code_1.Foreground = new SolidColorBrush(
                            (Color)ColorConverter.ConvertFromString("#E20001")
                        );
                        input_code_2.Foreground = new SolidColorBrush(
                            (Color)ColorConverter.ConvertFromString("#E20001 ")
                        );
                        input_code_3.Foreground = new SolidColorBrush(
                            (Color)ColorConverter.ConvertFromString("#E20001 ")
                        );
                        input_code_4.Foreground = new SolidColorBrush(
                            (Color)ColorConverter.ConvertFromString("#E20001")
                        );
                        input_code_5.Foreground = new SolidColorBrush(
                            (Color)ColorConverter.ConvertFromString("#E20001")
                        );
                        input_code_6.Foreground = new SolidColorBrush(
                            (Color)ColorConverter.ConvertFromString("#E20001 ")
                        );
                        btn_connect_text.Text = "重新连接";
                        btn_connect.IsEnabled = true;
                        btn_disk.IsEnabled = true;
                        MaterialDesignThemes.Wpf.ButtonProgressAssist.SetIsIndeterminate(
                            btn_connect,
                            false
                        );
                    }
                )
            );
        }

        /// <summary>
        /// async void lets the click handler return at once while the connection attempt runs.
        /// </summary>
        private async void Page_Connect(string code)
        {
            await Connect_Server(code);
        }

        private Task Connect_Server(string code)
        {
            // Connect may block, so it runs on a pool thread and each outcome is marshalled back
            // through the dispatcher helpers.
            return Task.Run(
                () => {
                    string ip = "0.0.0.0";
                    int port = 8888;
                    
                    // Each attempt overwrites the shared field with a new client built from the
                    // typed code; the constructor and later pages reach the client through this
                    // field.
                    MainWindow.tcpClient = new ioChannel.TcpClient(ip, port, code);
                    bool connectResult = MainWindow.tcpClient.Connect();
                    if (connectResult)
                    {
                        Set_Page_Connected_From_Thread();
                    }
                    else
                    {
                        Set_Page_Connected_Fail_From_Thread();
                    }
                }
            );
        }

        private void Button_Click_Connect(object sender, RoutedEventArgs e)
        {
            // Clears the marks left by an earlier failure before a new attempt: empty message and
            // dark digits.
            fail_label.Content = "";
            input_code_1.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#1C1C1C ")
            );
            input_code_2.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#1C1C1C ")
            );
            input_code_3.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#1C1C1C ")
            );
            input_code_4.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#1C1C1C")
            );
            input_code_5.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#1C1C1C")
            );
            input_code_6.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#1C1C1C ")
            );
            // Both buttons stay disabled until one of the dispatched callbacks runs, so a second
            // click can't start an overlapping attempt.
            btn_connect_text.Text = "连接中";
            MaterialDesignThemes.Wpf.ButtonProgressAssist.SetIsIndeterminate(btn_connect, true);
            btn_connect.IsEnabled = false;
            btn_disk.IsEnabled = false;
            // Boxes are joined in order, e.g. 4,0,2,9,1,5 gives "402915"; an empty box adds
            // nothing, so a shorter code is sent.
            Page_Connect(
                input_code_1.Text.ToString()
                    + input_code_2.Text.ToString()
                    + input_code_3.Text.ToString()
                    + input_code_4.Text.ToString()
                    + input_code_5.Text.ToString()
                    + input_code_6.Text.ToString()
            );
        }

        /// <summary>
        /// Clipboard errors are caught and only written to the console, so a failed copy leaves the
        /// page unchanged.
        /// </summary>
        private void CopyToClipboard_Click(object sender, RoutedEventArgs e) {
            try {
                Clipboard.SetText(MainWindow.displayInfo.StoreLink);
            } catch {
                Console.WriteLine("copy to clip exception!");
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // An empty link means there is nothing to open; UseShellExecute hands the link to the
            // shell's default handler.
            if (MainWindow.displayInfo.StoreLink == "")
                return;
            System.Diagnostics.Process.Start(
                    new System.Diagnostics.ProcessStartInfo(MainWindow.displayInfo.StoreLink) { UseShellExecute = true }
                );
        }

        private void txtNumericable_PreviewTextInput(
            object sender,
            TextCompositionEventArgs e
        ) {
            var text = e.Text; // 只能输入数字
            // Marking the event handled drops the input, so only text containing a digit reaches
            // the box.
            e.Handled = !_regExp.Match(text).Success;
        }

        /// <summary>
        /// Moves focus from the box that raised the event to the next element in the tab order and
        /// marks the event handled.
        /// </summary>
        private void textInput(object sender, RoutedEventArgs e) {
            TextBox box = e.Source as TextBox;
            if (box != null) {
                box.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            e.Handled = true;
        }
        /// <summary>
        /// The title-bar handlers act on the shared main window rather than on this page.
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
            // DragMove is only valid while the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
                MainWindow._window.DragMove();
        }
    }
}
