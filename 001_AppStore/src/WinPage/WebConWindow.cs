/*
 * "Contact us" window that sets its title and loads NetWorks.ConUrl into the base window's
 * browser.
 */
using AppStore.Utils;
using System;
using System.Windows;

namespace AppStore.WinPage
{
    class WebConWindow : WebBaseWindow
    {
        protected override void Window_Set()
        {
            TitleLabel.Text = "联系我们";
            BookBrowser.Source = new Uri(NetWorks.ConUrl, UriKind.Absolute);
        }
    }
}
