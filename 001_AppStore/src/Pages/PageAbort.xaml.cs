/*
 * Backs the about page: each clickable line either opens a web address from NetWorks in the
 * system's default handler, opens a modeless dialog owned by the application's main window, or
 * asks MainWindow to check for updates or close this page. The account-deletion line and its
 * divider are shown only while UserUtils.UserInfo is set, checked on Loaded and again whenever
 * UpDataUser is called.
 */
using AppStore.Utils;
using AppStore.WinPage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppStore.Pages
{
    /// <summary>
    /// PageAbort.xaml 的交互逻辑
    /// </summary>
    public partial class PageAbort : UserControl
    {
        public PageAbort()
        {
            InitializeComponent();
        }


        private void BookBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // UseShellExecute must be true so the address goes to the shell and opens in its
            // default handler; with it false, Process.Start would try to run the address as an
            // executable file. The other link handlers below rely on the same setting.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(NetWorks.PriUrl) { UseShellExecute = true });
        }

        private void PriBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(NetWorks.AUserPriUrl) { UseShellExecute = true });
        }

        private void DelLine_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DelUserWindow delUser = new DelUserWindow();
            Window win = Application.Current.MainWindow;
            if (win != null)
            {
                // Owning the dialog keeps it above the main window and closes it along with that
                // window; when no main window exists the dialog still opens, just unowned. Show
                // does not block, so the about page stays usable while the dialog is open.
                delUser.Owner = win;
            }
            delUser.Show();
        }

        private void QsLine_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            QsWindow qsWindow = new QsWindow();
            Window win = Application.Current.MainWindow;
            if (win != null)
            {
                qsWindow.Owner = win;
            }
            qsWindow.Show();

        }

        private void ConLine_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WebConWindow conWindow = new WebConWindow();
            Window win = Application.Current.MainWindow;
            if (win != null)
            {
                conWindow.Owner = win;
            }
            conWindow.Show();

        }

        private void FqaLine_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WebFAQWindow faqWindow = new WebFAQWindow();
            Window win = Application.Current.MainWindow;
            if (win != null)
            {
                faqWindow.Owner = win;
            }
            faqWindow.Show();
        }

        private void VersionLine_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The click does nothing when the application has no main window.
            Window win = Application.Current.MainWindow;
            if (win != null)
            {
                (win as MainWindow).CheckUpdate(true);
            }
        }

        public void SetThePriPage(bool AiHasSet)
        {
            // Collapsed, unlike Hidden, also frees the line's layout space, so the lines below
            // move up when AiHasSet is false.
            AipcLine.Visibility = AiHasSet ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            string version = ResUtils.GetVersion();
            // With no version available the label keeps the text it was given in XAML.
            if (version != null) {
                VersionLabel.Text = "v" + version;
            }
            // Hidden keeps the space of the deletion line and divider, so the page layout is the
            // same whether or not a user is logged in.
            DelLine.Visibility = UserUtils.UserInfo == null ? Visibility.Hidden : Visibility.Visible;
            DelDirver.Visibility = UserUtils.UserInfo == null ? Visibility.Hidden : Visibility.Visible;

        }

        public void UpDataUser()
        {
            // Same rule as on Loaded; nothing in this control watches UserUtils.UserInfo, so this
            // must be called after it changes for the lines to follow.
            DelLine.Visibility = UserUtils.UserInfo == null ? Visibility.Hidden : Visibility.Visible;
            DelDirver.Visibility = UserUtils.UserInfo == null ? Visibility.Hidden : Visibility.Visible;
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            // Searches the open windows for the first MainWindow instead of using
            // Application.Current.MainWindow, and stops after asking it to close the about page.
            foreach (Window window in Application.Current.Windows)
            {
                if (window is MainWindow)
                {
                    (window as MainWindow).CloseAboutPage();
                    break;
                }
            }
        }

        private void UserBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(NetWorks.BookUrl) { UseShellExecute = true });
        }

        private void AiUserBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(NetWorks.AiBookUrl) { UseShellExecute = true });
        }

        private void AiPriBook_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(NetWorks.AiPriUrl) { UseShellExecute = true });
        }
    }
}
