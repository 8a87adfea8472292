/*
 * Signs a user in by password or by SMS code. LoginMode drives the converters that pick the
 * visible inputs and the dialog height. After checking the inputs and the agreement box, it logs
 * in through UserNet, stores UserInfo and the cached login, and then either tells the running
 * instance and ends this process (LoginByOut) or refreshes every MainWindow and closes. The
 * register and reset links hand over to another window, which carries LoginByOut and the owner.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using AppStore.NetWork;
using AppStore.Utils;

namespace AppStore.WinPage
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑: sign-in by mobile and password (LoginMode 0) or by mobile and SMS
    /// code (LoginMode 1); VisibleCover and LabelColorCover turn the mode into the visible parts, the
    /// tab colour and the dialog height. Callers read UserUtils.UserInfo
    /// after it closes. It gives way to RegisterWindow (register) or PassResetWindow (forgotten
    /// password), whose close button brings a new LoginWindow back.
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// A dependency property, so the bindings on the mode and on Height update whenever the tab
        /// changes.
        /// </summary>
        public static readonly DependencyProperty LoginModeProperty =
            DependencyProperty.Register("LoginMode", typeof(int), typeof(LoginWindow), new PropertyMetadata(0));

        /// <summary>
        /// Set when this process runs only for signing in: the user goes to the running instance
        /// (message 10089) and this process ends.
        /// </summary>
        public bool LoginByOut;

        public int LoginMode
        {
            get { return (int)GetValue(LoginModeProperty); }
            set { SetValue(LoginModeProperty, value); }
        }

        public LoginWindow()
        {
            InitializeComponent();
            if (PubDef.THESET == 1)
            {
                Icon = new BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/briveria.ico"));
            }
            else if (PubDef.THESET == 3)
            {
                Icon = new BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/rog.ico"));
            }
            // The window is its own DataContext, so XAML bindings can reach LoginMode.
            DataContext = this;
            // Height is bound in code to the same mode, with the "DialogHeight" parameter of the
            // converter.
            SetBinding(HeightProperty, new Binding("LoginMode") { Converter = new LabelColorCover(), ConverterParameter = "DialogHeight" });
        }

        public void ShowToast(string info)
        {
            // The toast is owned by this window, so it appears over it.
            ToastWindow toastWindow = new ToastWindow
            {
                Owner = this
            };
            toastWindow.Show();
            toastWindow.ShowToast(info);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Picks which pair of agreement links is shown.
            bool aiShow = AiPcPlugs.CheckAiPcShow();
            BooksNormal.Visibility = !aiShow ? Visibility.Visible : Visibility.Collapsed;
            BooksAi.Visibility = aiShow ? Visibility.Visible : Visibility.Collapsed;
            // A login in its own process is forced on top. Any Topmost already set is kept.
            Topmost = Topmost || LoginByOut;
            if (LoginByOut)
            {
                Application.Current.MainWindow = this;
            }
            MobileInput.Focus();
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void PasswordSecInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                LoginBtn_Click(sender, e);
            }
        }

        private void LoginTab_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The code tab gives mode 1, and any other tab gives 0.
            LoginMode = sender == CodeTab ? 1 : 0;
        }

        private void CodeSendBtn_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(MobileInput.Text))
            {
                ShowToast("请输入手机号");
                return;
            }
            // Unlike account deletion, there is no resend countdown here.
            UserNet.SendSms(MobileInput.Text, 0);
        }

        private void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            string mobile = MobileInput.Text;
            string password = PasswordSecInput.Password;
            if (string.IsNullOrEmpty(mobile))
            {
                ShowToast("请输入手机号");
                return;
            }
            // The password is needed only in mode 0 and the code only in mode 1.
            if (LoginMode == 0 && string.IsNullOrEmpty(password))
            {
                ShowToast("请输入密码");
                return;
            }
            if (LoginMode == 1 && string.IsNullOrEmpty(CodeInput.Text))
            {
                ShowToast("请输入验证码");
                return;
            }
            if (AgreeCheck.IsChecked != true)
            {
                ShowToast("请先阅读并同意用户协议和隐私政策");
                return;
            }
            UserInfo info = LoginMode == 0 ? UserNet.LoginByPassword(mobile, password, true) : UserNet.LoginBySms(mobile, CodeInput.Text, true);
            // A failed login leaves the window open with its inputs kept.
            if (info == null)
            {
                return;
            }
            UserUtils.UserInfo = info;
            // LoginSet 2 signs in again by itself at the next start (UserUtils.LoginBySave); 1 does not.
            // A code login has no password, so it is kept for this session only (the logout reads this entry).
            UserUtils.SaveLogginInfoByCache(new LogginInfo
            {
                mobile = mobile,
                password = LoginMode == 0 ? password : null,
                LoginSet = LoginMode == 0 && AutoLogin.IsChecked == true ? 2 : 1
            });
            if (LoginByOut)
            {
                // Passes the signed-in user as JSON to the running instance, then ends this
                // process.
                ProMsg.CheckAndSendMsg((string)FindResource("AppName"), 10089, NetWorks.ObjectToJson(info));
                Close();
                Application.Current.Shutdown();
                return;
            }
            // Every MainWindow redraws its user area from the new UserInfo.
            foreach (Window window in Application.Current.Windows)
            {
                if (window is MainWindow)
                {
                    ((MainWindow)window).UpdateUserInfo();
                }
            }
            Close();
        }

        private void RegisterBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GiveWayTo(new RegisterWindow());
        }

        private void ForgetBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GiveWayTo(new PassResetWindow());
        }

        /// <summary>Shows the register or password reset window in this one's place.</summary>
        private void GiveWayTo(RegisterWindow next)
        {
            // The next window takes over LoginByOut and the owner. With no owner in its own
            // process, it is centred on the screen.
            next.LoginByOut = LoginByOut;
            next.Owner = Owner;
            next.WindowStartupLocation = LoginByOut ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            next.Show();
            Close();
        }

        private void UsrBookClick_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProcessUrl.StartPageByUrl("用户协议", NetWorks.BookUrl);
        }

        private void PriClick_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProcessUrl.StartPageByUrl("隐私政策", NetWorks.PriUrl);
        }

        private void AiBookClick_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProcessUrl.StartPageByUrl("AI用户协议", NetWorks.AiBookUrl);
        }

        private void AiPriClick_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProcessUrl.StartPageByUrl("AI隐私政策", NetWorks.AiPriUrl);
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // A process that runs only for signing in ends when the dialog is closed.
            if (LoginByOut)
            {
                Application.Current.Shutdown();
            }
        }
    }
}
