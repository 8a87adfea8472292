/*
 * Asks the user to confirm an uninstall as a dialog: the app's info becomes the DataContext on
 * load, Confirm closes with DialogResult true and Cancel with false, so a caller using ShowDialog
 * reads the choice from its return value.
 */
using System.Windows;
using System.Windows.Input;
using AppStore.NetWork;
using AppStore.Utils;

namespace AppStore.WinPage
{
    public partial class UninstallWindow : Window
    {
        /// <summary>
        /// Set before the window loads; Window_Loaded binds whatever it holds, null included.
        /// </summary>
        public AppInfo appInfo = null;
        public UninstallWindow()
        {
            InitializeComponent();
            if (PubDef.THESET == 1)
            {
                Icon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/MelvoTo;component/Resource/briveria.ico"));
            }
            else if (PubDef.THESET == 3)
            {
                Icon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/MelvoTo;component/Resource/rog.ico"));
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = appInfo;
        }
        
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt-modified keys arrive as Key.System, so SystemKey is read instead; Tab, Up and
            // Down are swallowed either way, keeping keyboard focus from moving between controls.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.Tab || key == Key.Up || key == Key.Down)
            {
                e.Handled = true;
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
