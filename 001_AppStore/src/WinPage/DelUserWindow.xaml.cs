/*
 * Deletes the signed-in account. The window closes at once when no user is signed in. Otherwise it
 * shows the mobile number, sends an SMS code with a 60-second resend countdown, and on
 * confirmation calls UserUtils.DeleteUser, then refreshes every MainWindow and closes. The timer
 * is stopped when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AppStore.NetWork;
using AppStore.Utils;

namespace AppStore.WinPage
{
    /// <summary>
    /// DelUserWindow.xaml 的交互逻辑: deletes the signed-in account, opened from About. The notice is
    /// the store's page NetWorks.DelUrl; the deletion takes an SMS code sent to the account's mobile
    /// (UserUtils.DeleteUser, which also forgets the saved login), then the main window shows no user.
    /// </summary>
    public partial class DelUserWindow : Window
    {
        /// <summary>
        /// Ticks once a second while the resend button is hidden.
        /// </summary>
        private DispatcherTimer CodeTimer;

        /// <summary>
        /// Seconds left before the resend button comes back.
        /// </summary>
        private int CodeInterval;

        public DelUserWindow()
        {
            InitializeComponent();
            // Value 1 or 3 of PubDef.THESET chooses the window icon. With any other value the icon
            // stays as it is.
            if (PubDef.THESET == 1)
            {
                Icon = new BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/briveria.ico"));
            }
            else if (PubDef.THESET == 3)
            {
                Icon = new BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/rog.ico"));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The mobile number is read from UserInfo here and in the send and confirm handlers.
            if (UserUtils.UserInfo == null)
            {
                Close();
                return;
            }
            MobileLabel.Text = "验证码将发送至：" + UserUtils.UserInfo.mobile;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            CodeTimer?.Stop();
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void DelBook_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProcessUrl.StartPageByUrl("账号注销须知", NetWorks.DelUrl);
        }

        private void CodeSendBtn_Click(object sender, RoutedEventArgs e)
        {
            // Stops any earlier timer first, so a second send never leaves two timers counting
            // down.
            CodeTimer?.Stop();
            CodeTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 1) };
            CodeTimer.Tick += CodeTimerHander;
            CodeInterval = 60;
            CodeTimer.Start();
            CodeSendBtn.Visibility = Visibility.Hidden;
            CodeSendTime.Visibility = Visibility.Visible;
            CodeSendTime.Text = "重新发送(" + CodeInterval + "S)";
            // The SMS is sent after the countdown has started, and the result of the send is not
            // checked.
            UserNet.SendSms(UserUtils.UserInfo.mobile, 0);
        }

        private void CodeTimerHander(object sender, EventArgs e)
        {
            // Starting from 60, sixty ticks bring the count to 0, and one more tick brings the
            // button back, about 61 seconds in all.
            if (CodeInterval == 0)
            {
                CodeTimer.Stop();
                CodeTimer = null;
                CodeSendBtn.Visibility = Visibility.Visible;
                CodeSendTime.Visibility = Visibility.Hidden;
            }
            else
            {
                CodeInterval--;
                CodeSendTime.Text = "重新发送(" + CodeInterval + "S)";
            }
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            if (AgreeCheck.IsChecked != true)
            {
                MessageUtils.ShowToast("请先阅读并同意《账号注销须知》");
                return;
            }
            if (string.IsNullOrEmpty(CodeInput.Text))
            {
                MessageUtils.ShowToast("请输入验证码");
                return;
            }
            // When the deletion fails, the window stays open so the code can be entered again.
            if (UserUtils.DeleteUser(UserUtils.UserInfo.mobile, CodeInput.Text))
            {
                foreach (Window window in Application.Current.Windows)
                {
                    if (window is MainWindow)
                    {
                        ((MainWindow)window).UpdateUserInfo();
                        ((MainWindow)window).ShowToast("账号已注销");
                    }
                }
                Close();
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
