/*
 * Shows the signed-in user's profile from UserUtils.UserInfo and lets the user rename, change the
 * avatar and log out. Each change is sent through UserNet, and then the owning MainWindow is asked
 * to refresh. A new avatar goes through three steps: the file picker opens an ImageClipWindow
 * owned by this window, HeadImageCreated uploads the resulting local file, and
 * UploadFileCompletedHandler receives the URL and saves it with the current nickname. The window
 * expects UserUtils.UserInfo to be set when it loads and its Owner to be a MainWindow.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using System.Windows.Threading;
using AppStore.NetWork;
using AppStore.NetWork.HttpBean;
using AppStore.Utils;

namespace AppStore.WinPage
{
    /// <summary>
    /// Interaction logic for UserInfoWindow.xaml
    /// </summary>
    public partial class UserInfoWindow : Window
    {
        public UserInfoWindow()
        {
            this.InitializeComponent();
            if (PubDef.THESET == 1)
            {
                this.Icon = new BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/briveria.ico"));
            }
            else if (PubDef.THESET == 3)
            {
                this.Icon = new BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/rog.ico"));
            }
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void NickNameInput_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        /// <summary>
        /// Avatar URL sent with every save. It is null until one is loaded or uploaded, and while
        /// it is null the local profile's headImg is left unchanged.
        /// </summary>
        String TheHeadUrl;

        private void HeadZone_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = "(*.jpg,*.png,*.jpeg,*.bmp,*.gif)|*.jpg;*.png;*.jpeg;*.bmp;*.gif|All files(*.*)|*.*";
            ofd.Multiselect = false;
            // Only one image can be chosen, and the clipping window is shown without blocking only
            // after a file is picked.
            bool result = (bool)ofd.ShowDialog();
            if (result)
            {
                ImageClipWindow window = new ImageClipWindow();
                window.ImageUrl = ofd.FileName;
                window.Owner = this;
                window.Show();
            }
        }

        public void UploadFileCompletedHandler(String tag,String url)
        {
            TheHeadUrl = url;
            // The URL must be absolute, or building the Uri throws before the save.
            this.HeadImage.Source = new BitmapImage(new Uri(url, UriKind.Absolute));
            this.SaveChanged();
        }

        /// <summary>
        /// Both the avatar path and the nickname path end here, and each sends both values: an
        /// avatar upload resends the label's nickname, and a rename resends TheHeadUrl. A null
        /// result leaves the local profile untouched and the main window is not refreshed.
        /// </summary>
        private void SaveChanged()
        {

            //保存修改
            UserInfo info = UserNet.UpdateInfo(TheHeadUrl, this.NickNameLabel.Text);
            if (info != null)
            {
                UserUtils.UserInfo.nickName = this.NickNameLabel.Text;
                if (TheHeadUrl != null)
                {
                    try
                    {
                        UserUtils.UserInfo.headImg = TheHeadUrl;
                    }
                    catch
                    {

                    }
                }
                (this.Owner as MainWindow).UpdateUserInfo();
            }
        }

        public void HeadImageCreated(String path)
        {

            // The tag "head" and this window's completion handler go to the uploader, whose result
            // arrives in UploadFileCompletedHandler.
            UploadNet net = new UploadNet("head", this.UploadFileCompletedHandler);
            net.Upload(path, "", "");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.IdLabel.Text = "注册账号：" + UserUtils.UserInfo.mobile;
            this.NickNameLabel.Text = UserUtils.UserInfo.nickName;
            this.NickNameInput.Text = UserUtils.UserInfo.nickName;
            if (UserUtils.UserInfo.headImg != null)
            {
                try
                {
                    // TheHeadUrl is set before the Uri is built, so a malformed stored URL is
                    // still resent on later saves while the image keeps its default.
                    TheHeadUrl = UserUtils.UserInfo.headImg;
                    this.HeadImage.Source = new BitmapImage(new Uri(TheHeadUrl, UriKind.Absolute));
                }
                catch
                {

                }
            }
            // LoginSet 2 shows the CancelAuto checkbox and grows the dialog by 40 units, from 312
            // to 352, to fit it.
            if (UserUtils.LogginInfoSet != null && UserUtils.LogginInfoSet.info != null &&  UserUtils.LogginInfoSet.info.LoginSet == 2)
            {
                this.CancelAuto.Visibility = Visibility.Visible;
                this.Dialog.Height = 352;
            }
            else
            {
                this.CancelAuto.Visibility = Visibility.Hidden;
                this.Dialog.Height = 312;
            }
        }

        private void QuitBtn_Click(object sender, RoutedEventArgs e)
        {
            // Nothing changes locally unless the logout call returns a result; if it returns null,
            // the window stays open.
            LogoutInfo info = UserNet.Logout(UserUtils.UserInfo.mobile);
            if (info != null)
            {
                UserUtils.UserInfo = null;
                LogginInfo loginInfo = UserUtils.LogginInfoSet?.info;
                // LoginSet is lowered to 1 only when it is 2 and the box is ticked. The login
                // info, possibly null, is saved to the cache either way.
                if (loginInfo != null && loginInfo.LoginSet == 2)
                {
                    if (this.CancelAuto.IsChecked.Value)
                    {
                        loginInfo.LoginSet = 1;
                    }
                }
                UserUtils.SaveLogginInfoByCache(loginInfo);
                (this.Owner as MainWindow).UpdateUserInfo();
                this.Close();
            }
        }

        private void EnterEditMode()
        {
            this.EditLine.Visibility = Visibility.Visible;
            this.LabelLine.Visibility = Visibility.Hidden;
            this.QuitBtn.Visibility = Visibility.Hidden;
            this.SaveBtn.Visibility = Visibility.Visible;
            // Copying the text and focusing the box are queued to run after this handler returns,
            // once the edit line has been made visible.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                this.NickNameInput.Text = this.NickNameLabel.Text;
                this.NickNameInput.Focus();
            }));
        }

        private void LabelLine_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.EnterEditMode();
        }

        private void NickNameInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key commits; the Save button takes the same path.
            if (e.Key == Key.Return)
            {
                this.SaveNameEdit();
            }
        }

        private void SaveNameEdit()
        {
            // View mode is restored whatever was typed. An empty name discards the edit, keeping
            // the old label and sending nothing.
            this.EditLine.Visibility = Visibility.Hidden;
            this.LabelLine.Visibility = Visibility.Visible;
            this.QuitBtn.Visibility = Visibility.Visible;
            this.SaveBtn.Visibility = Visibility.Hidden;
            if (this.NickNameInput.Text.Length > 0)
            {
                this.NickNameLabel.Text = this.NickNameInput.Text;
                this.SaveChanged();
            }
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            this.SaveNameEdit();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void NameEditBtn_Click(object sender, RoutedEventArgs e)
        {
            this.EnterEditMode();
        }
    }
}
