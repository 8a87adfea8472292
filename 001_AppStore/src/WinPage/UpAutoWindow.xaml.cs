/*
 * Offers an update file that is already on disk. The caller sets FilePath and UpdateInfo before
 * showing the window, and Window_Loaded fills in the version, size and change log. The buttons
 * either launch the file at FilePath or dismiss the window. When UpdateInfo.isEnforced is 1, the
 * close button is hidden, and both cancelling and a successful launch shut down the whole
 * application instead of only this window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AppStore.NetWork;

namespace AppStore.WinPage
{
    /// <summary>
    /// Interaction logic for UpAutoWindow.xaml
    /// </summary>
    public partial class UpAutoWindow : Window
    {
        public String FilePath;
        public UpdateInfo UpdateInfo;

        public UpAutoWindow()
        {
            this.InitializeComponent();
            // For THESET values 1 and 3 a packaged icon replaces the window's default; any other
            // value keeps the icon from the XAML.
            if (PubDef.THESET == 1)
            { 
                this.Icon = new BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/briveria.ico"));
            }
            else if (PubDef.THESET == 3)
            {
                this.Icon = new BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/rog.ico"));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (UpdateInfo != null) 
            { 
                this.VersionLabel.Text = "版本：V" + UpdateInfo.versionName;
                this.SizeLabel.Text = "大小：" + UpdateInfo.sizeStr;
                // A single Replace pass collapses each pair of newlines, so "a\n\nb" becomes
                // "a\nb", while four newlines in a row become two.
                this.ChangeLog.Text = UpdateInfo.changeLog.Replace("\n\n", "\n");
                if (UpdateInfo.isEnforced == 1)
                {
                    this.CloseBtn.Visibility = Visibility.Hidden;
                }
            }
        }

       private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Window_Loaded, this does not check UpdateInfo for null, so it must be set
            // before the button can be clicked.
            if (this.UpdateInfo.isEnforced == 1)
            {
                (Application.Current as App).CloseReal();
                return;
            }
            this.Close();
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            try { 
                // With UseShellExecute the shell opens FilePath, including through its file
                // association. If the start throws, the catch returns before any close.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(this.FilePath) { UseShellExecute = true });
            }catch
            {
                // Not started: the window stays, to try again or cancel.
                return;
            }
            if (this.UpdateInfo.isEnforced == 1)
            {
                (Application.Current as App).CloseReal();
                return;
            }
            this.Close();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
