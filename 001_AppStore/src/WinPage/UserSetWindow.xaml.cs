/*
 * Lets the user change their nickname and head image, then save both to the server. Clicking the
 * head zone picks an image file and hands it to ImageClipWindow. HeadImageCreated uploads a path
 * with the tag "head", and UploadFileCompletedHandler stores and shows the returned URL. Saving
 * sends that URL and the nickname through UserNet.UpdateInfo. On success it updates
 * UserUtils.UserInfo, refreshes any open MainWindow and closes this window.
 */
using AppStore.NetWork;
using AppStore.Utils;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AppStore.WinPage
{
    /// <summary>
    /// UserSetWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserSetWindow : Window
    {
        /// <summary>
        /// Null until an upload completes. It is passed to UpdateInfo even when null, but copied
        /// into UserInfo only when set.
        /// </summary>
        string TheHeadUrl;
        public UserSetWindow()
        {
            InitializeComponent();
            // Only the values 1 and 3 replace the window icon; any other value keeps the default
            // one.
            if (PubDef.THESET == 1)
                Icon = new BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/briveria.ico", UriKind.Absolute));
            else if (PubDef.THESET == 3)
                Icon = new BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/rog.ico", UriKind.Absolute));
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void NickNameInput_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void HeadZone_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "(*.jpg,*.png,*.jpeg,*.bmp)|*.jpg;*.png;*.jpeg;*.bmp;";
            openFileDialog.Multiselect = false;

            // ShowDialog returns true only when the user confirms a file.
            bool result = (bool)openFileDialog.ShowDialog();
            if (result)
            {
                // The clip window is shown modelessly and owned by this window, so this handler
                // returns at once and later steps run separately.
                var dialog = new ImageClipWindow();
                dialog.ImageUrl = openFileDialog.FileName;
                dialog.Owner = this;
                dialog.Show();
            }

        }

        /// <summary>
        /// The url must be absolute, or the Uri constructor throws before the preview is set.
        /// </summary>
        public void UploadFileCompletedHandler(string tag, string url)
        {
            TheHeadUrl = url;
            HeadImage.Source = new BitmapImage(new Uri(url, UriKind.Absolute));
        }

        public void HeadImageCreated(string path)
        {
            UploadNet net = new UploadNet("head", UploadFileCompletedHandler);
            net.Upload(path, "", "");

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            IdLabel.Text = "注册账号：" + UserUtils.UserInfo.mobile;
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            string mobileSend;
            // For example, a mobile of "5551234" gives "1234", while one of four characters or
            // fewer is used whole.
            if (UserUtils.UserInfo.mobile.Length > 4)
            {
                mobileSend = UserUtils.UserInfo.mobile.Substring(UserUtils.UserInfo.mobile.Length - 4, 4);
            }
            else
            {
                mobileSend = UserUtils.UserInfo.mobile;
            }
            // An empty nickname falls back to the last four digits of the mobile.
            string nicknameSend = NickNameInput.Text.Length == 0 ? mobileSend : NickNameInput.Text;

            var info = UserNet.UpdateInfo(TheHeadUrl, nicknameSend);
            // A null result leaves the window open and the local user info unchanged.
            if (info != null)
            {

                UserUtils.UserInfo.nickName = nicknameSend;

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



                // The window closes only if a MainWindow is open, after it has been told to
                // refresh.
                foreach (Window window in Application.Current.Windows)
                {
                    if (window is MainWindow)
                    {
                        ((MainWindow)window).UpdateUserInfo();
                        this.Close();
                    }
                }
            }
        }

        private void NickNameInput_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt combinations report Key.System, so SystemKey gives the real key. Blocking Tab,
            // Up and Down stops keyboard focus from moving between controls.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;

            switch (key)
            {
                case Key.Tab:
                case Key.Up:
                case Key.Down:
                    e.Handled = true;
                    break;
            }
        }
    }
}
