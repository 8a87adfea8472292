/*
 * Shows a consent window for the user agreement and privacy policy. Confirming stores Agreen = "1"
 * in the user settings, saves them, opens SplashWindow and closes this window, while cancelling
 * shuts the whole application down; the two links open their pages through ProcessUrl, and
 * dragging on the grid moves the window.
 */
using AppStore.Utils;
using System;
using System.Windows;
using System.Windows.Input;

namespace AppStore.WinPage
{
    public partial class PemissionWindow : Window
    {
        public PemissionWindow()
        {
            InitializeComponent();
            // THESET 1 and 3 each swap in their own icon; any other value keeps the icon set in
            // XAML.
            if (PubDef.THESET == 1)
            {
                Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/briveria.ico"));
            }
            else if (PubDef.THESET == 3)
            {
                Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/rog.ico"));
            }
        }
        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.Agreen = "1";
            // Save writes the flag to the stored user settings; setting the property alone would
            // only change it in memory.
            Properties.Settings.Default.Save();
            SplashWindow win = new SplashWindow();
            win.Show();
            this.Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void UsrBookLink_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProcessUrl.StartPageByUrl("用户协议", NetWorks.BookUrl);
        }

        private void PriBookLink_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProcessUrl.StartPageByUrl("隐私政策", NetWorks.PriUrl);
        }

        private void Grid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A window left of x = 10 (but not at -32000) is pulled to 10 and made 40 narrower,
            // e.g. Left 0, Width 1300 becomes Left 10, Width 1260; otherwise MinWidth is fixed at
            // 1246. Top and Height follow the same rule below.
            if (Left < 10 && Left != -32000)
            {
                this.Left = 10;
                this.Width = this.Width - 40;
            }
            else
            {
                this.MinWidth = 1246;
			}
			if (Top < 10 && Top != -32000)
			{
				this.Top = 10;
				this.Height = this.Height - 40;
			}
			else
			{
				this.MinHeight = 728;
			}
			Activate();
			// Topmost is set and then cleared in a queued dispatcher call, which brings the window
			// to the front once without keeping it above other windows.
			Topmost = true;
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
			{
				Topmost = false;
			}));
		}
	}
}
