/*
 * Shows user notices on the WPF UI thread from any calling thread. Each method queues a delegate
 * on the application dispatcher and returns at once. The delegate checks which window type is the
 * main window and passes the call on. If no application or matching window exists, nothing
 * happens.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using AppStore.WinPage;

namespace AppStore.Utils;

internal class MessageUtils
{
    public static void ShowErrTimeWindow()
    {
        if (global::System.Windows.Application.Current == null)
        {
            return;
        }
        // The delegate runs later, so Application.Current is checked again inside it in case the
        // application has shut down.
        global::System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
        {
            if (global::System.Windows.Application.Current != null && global::System.Windows.Application.Current.MainWindow is MainWindow mainWindow)
            {
                mainWindow.DealTimeErr();
            }
        });
    }

    public static void ShowToast(string info, bool doCheckVisibel = false)
    {
        if (global::System.Windows.Application.Current == null)
        {
            return;
        }
        global::System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
        {
            if (global::System.Windows.Application.Current != null)
            {
                Window mainWindow = global::System.Windows.Application.Current.MainWindow;
                // When doCheckVisibel is false, a hidden MainWindow fails this test and matches
                // neither later branch, so the toast is dropped; passing true shows it even while
                // the window is hidden.
                if (mainWindow is MainWindow mainWindow2 && (doCheckVisibel || mainWindow2.Visibility == Visibility.Visible))
                {
                    mainWindow2.ShowToast(info);
                }
                else if (mainWindow is RegisterWindow registerWindow)
                {
                    registerWindow.ShowToast(info);
                }
                else if (mainWindow is LoginWindow loginWindow)
                {
                    loginWindow.ShowToast(info);
                }
            }
        });
    }
}
