/*
 * FAQ window that sets its title and loads the absolute NetWorks.FaqUrl into the inherited
 * browser.
 */
using AppStore.Utils;
using System;

namespace AppStore.WinPage
{
    class WebFAQWindow : WebBaseWindow
    {
        protected override void Window_Set()
        {
            TitleLabel.Text = "常见问题";
            BookBrowser.Source = new Uri(NetWorks.FaqUrl, UriKind.Absolute);
        }
    }
}
