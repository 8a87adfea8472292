/*
 * Purchase-manual web window that shows name as its title and opens url. url must be an absolute
 * URI string.
 */
using System;

namespace AppStore.WinPage
{
    //购买手册
    class WebBookWindow : WebBaseWindow
    {
        public string name;
        public string url;

        protected override void Window_Set()
        {
            TitleLabel.Text = name;
            BookBrowser.Source = new Uri(url, UriKind.Absolute); 
        }
    }
}
