/*
 * Shows a short message in this window and closes the window after a countdown. Callers on any
 * thread can use the public Show methods because the display work is queued on the application
 * dispatcher. ShowToast and ShowToastTop only pick the tick interval and placement, ShowToastReal
 * sets the text and starts a fresh timer, and ToastTimer_Tick counts down and closes the window.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace AppStore.WinPage
{
    public partial class ToastWindow : Window
    {
        //提示框倒计时
        DispatcherTimer ToastTimer;
        int TicksLeft;
        /// <summary>
        /// Timer interval in milliseconds. It is never reset, so a value set by one call carries
        /// over to later calls that don't set their own.
        /// </summary>
        int TimeTicks = 500;

        public ToastWindow()
        {
            this.InitializeComponent();
        }

        public void ShowToastTop(String toast)
        {
            TimeTicks = 5000;
            // ShowToast never resets this alignment, so later toasts in this window also stay at
            // the top.
            ToastG.VerticalAlignment = VerticalAlignment.Top;
            ShowToastReal(toast);
        }

        public void ShowToast(string toast)
        {
            if (toast.Equals("应用关闭中，请稍候..."))
            {
                TimeTicks = 2000;
            }
            else if (toast.Contains("安全"))
            {
                TimeTicks = 15000;
            }
            ShowToastReal(toast);
        }

        private void ShowToastReal(string toast)
        {
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                this.Toast.Text = toast;
                this.ToastG.Visibility = System.Windows.Visibility.Visible;
                this.Activate();
                if (ToastTimer != null)
                {
                    ToastTimer.Stop();
                }
                // Each call stops the old timer, makes a new one and puts TicksLeft back to 1, so
                // a new message restarts the full countdown.
                this.ToastTimer = new DispatcherTimer();
                this.ToastTimer.Interval = new TimeSpan(0, 0, 0, 0, TimeTicks);
                this.ToastTimer.Tick += this.ToastTimer_Tick;
                this.ToastTimer.Start();
                this.TicksLeft = 1;
            }));
        }

        public void ToastTimer_Tick(object sender, EventArgs e)
        {
            // TicksLeft starts at 1, so the first tick only decrements and the second closes the
            // window. A toast therefore stays up about two intervals: 500 ms gives about 1 s, and
            // ShowToastTop's 5000 gives about 10 s.
            if (this.TicksLeft == 0)
            {
                this.ToastTimer.Stop();
                this.ToastTimer = null;
                this.Close();
            }
            else
            {
                this.TicksLeft--;
            }

            // Apart from the countdown, any tick closes the toast once there is no application or
            // no main window, or the main window is minimized.
            if (Application.Current == null || Application.Current.MainWindow == null || Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                this.Close();
            }
        }
    }
}
