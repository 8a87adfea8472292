/*
 * Settings page that binds a shared settings object to radio buttons, a checkbox and a
 * download-folder picker. Each change handler writes a numeric code into SettingUtils.TheSettings
 * and then assigns the object back to itself, so that the property setter runs with the changed
 * object. UserControl_Loaded reads the same codes back to check the controls. A newly picked
 * folder is validated before it is stored, and the free-space label is then refreshed. Update
 * checks, the about page and toasts are passed on to MainWindow.
 */
using AppStore.Utils;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppStore.Pages
{
    public partial class PageSet : UserControl
    {
        public PageSet()
        {
            InitializeComponent();
        }

        private void RadioDelAf_Checked(object sender, RoutedEventArgs e)
        {
            // PackageDel uses the codes 0, 1 and 2, which must match the comparisons in
            // UserControl_Loaded.
            SettingUtils.TheSettings.PackageDel = 0;
            // Setting the field alone only changes the object. The self-assignment sends the same
            // object through the TheSettings setter, and each handler here relies on that.
            SettingUtils.TheSettings = SettingUtils.TheSettings;
        }

        private void RadioDelWeek_Checked(object sender, RoutedEventArgs e)
        {
            SettingUtils.TheSettings.PackageDel = 1;
            SettingUtils.TheSettings = SettingUtils.TheSettings;
        }

        private void RadioDelNo_Checked(object sender, RoutedEventArgs e)
        {
            SettingUtils.TheSettings.PackageDel = 2;
            SettingUtils.TheSettings = SettingUtils.TheSettings;
        }

        private void RadioCloseMin_Checked(object sender, RoutedEventArgs e)
        {
            // ClosePathX uses 1 for minimize and 0 for exit, matching UserControl_Loaded.
            SettingUtils.TheSettings.ClosePathX = 1;
            SettingUtils.TheSettings = SettingUtils.TheSettings;
        }

        private void RadioCloseExit_Checked(object sender, RoutedEventArgs e)
        {
            SettingUtils.TheSettings.ClosePathX = 0;
            SettingUtils.TheSettings = SettingUtils.TheSettings;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SettingUtils.TheSettings.AutoUpdate = 1;
            SettingUtils.TheSettings = SettingUtils.TheSettings;
        }

        private void AutoUpdate_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingUtils.TheSettings.AutoUpdate = 0;
            SettingUtils.TheSettings = SettingUtils.TheSettings;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var settings = SettingUtils.TheSettings;
            // The stored path may use forward slashes, so they are shown as backslashes.
            DownloadPath.Text = settings.DownloadPath.Replace("/", "\\");
            // Each button is set by an equality test, so a PackageDel value outside 0–2 leaves all
            // three unchecked. Checking a button here raises its Checked handler, which writes the
            // same value back.
            RadioDelAf.IsChecked = settings.PackageDel == 0;
            RadioDelWeek.IsChecked = settings.PackageDel == 1;
            RadioDelNo.IsChecked = settings.PackageDel == 2;
            AutoUpdate.IsChecked = settings.AutoUpdate == 1;
            RadioCloseMin.IsChecked = settings.ClosePathX == 1;
            RadioCloseExit.IsChecked = settings.ClosePathX == 0;
            ShowTheDriveSize();
        }

        public void SetTheUpFlag(bool set)
        {
            // Collapsed is used rather than Hidden, so the badge takes no layout space when it is
            // off.
            HasUpFlag.Visibility = set ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowTheDriveSize()
        {
            // The label update is queued on the UI dispatcher, so it runs on the UI thread after
            // the current work.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                // The drive comes from the path's first character, so the path is expected to
                // start with a drive letter.
                var drive = new System.IO.DriveInfo(SettingUtils.TheSettings.DownloadPath.Substring(0, 1));
                long freeBytes = drive.AvailableFreeSpace;
                var text = "当前目录所在磁盘分区可用空间：";
                // Division by 2^30 gives whole GiB, and the remainder gives two truncated
                // decimals. For example, 5,905,580,032 bytes gives 5 and 536,870,912×100/2^30 =
                // 50, shown as "5.50G".
                text += (freeBytes / 1073741824L).ToString() + "." + (freeBytes % 1073741824L * 100L / 1073741824L).ToString("D2") + "G";
                SizeReseLabel.Text = text;
            }
            ));
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var cur = Application.Current.MainWindow;
            if (cur != null)
            {
                ((MainWindow)cur).CheckUpdate(true);
            }
        }

        public void ScrollTop()
        {
            this.ScrollViewer.ScrollToTop();
        }

        /// <summary>
        /// This re-syncs the checkbox after AutoUpdate changes elsewhere. Setting IsChecked raises
        /// the Checked or Unchecked handler, which stores the same value again.
        /// </summary>
        public void UpdateTheAutoUpdate()
        {
            var settings = SettingUtils.TheSettings;
            this.AutoUpdate.IsChecked = (settings.AutoUpdate == 1);
        }

        private void EditBtn_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog pathDialog = new CommonOpenFileDialog
            {
                InitialDirectoryShellContainer = null,
                InitialDirectory = SettingUtils.TheSettings.DownloadPath.Replace("/", "\\"),
                IsFolderPicker = true
            };
            if (pathDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // An empty or null result means the folder is accepted. Any other text is shown as
                // a toast, and the setting is left unchanged.
                string notice = Files.CheckDownloadPath(pathDialog.FileName);
                if (string.IsNullOrEmpty(notice))
                {
                    DownloadPath.Text = pathDialog.FileName;
                    SettingUtils.TheSettings.DownloadPath = pathDialog.FileName;
                    SettingUtils.TheSettings = SettingUtils.TheSettings;
                    ShowTheDriveSize();
                }
                else
                {
                    ((MainWindow)Application.Current.MainWindow).ShowToast(notice);
                }
            }
        }

        private void DirSetBtn_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute opens the folder through the shell instead of trying to run the path
            // as a program.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(SettingUtils.TheSettings.DownloadPath) { UseShellExecute = true });
        }

        private void AboutBtn_Click(object sender, RoutedEventArgs e)
        {
            // This searches every open window for a MainWindow instead of relying on
            // Application.Current.MainWindow.
            foreach (var item in Application.Current.Windows)
            {
                if (item is MainWindow)
                {
                    (item as MainWindow).ShowAboutPage();
                }
            }
        }

        /// <summary>
        /// This does the same as TextBlock_MouseLeftButtonDown and asks MainWindow for an update
        /// check with true.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var cur = Application.Current.MainWindow;
            if (cur != null)
            {
                ((MainWindow)cur).CheckUpdate(true);
            }
        }
    }
}
