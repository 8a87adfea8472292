using System;

namespace AppStore.WinPage
{
    /// <summary>
    /// Feedback, opened from About: the store's feedback page, next to the FAQ and contact pages.
    /// </summary>
    class QsWindow : WebBaseWindow
    {
        public static string QsUrl = PubDef.BaseRealUrl + "/as/web/h5/feedback.html";

        protected override void Window_Set()
        {
            TitleLabel.Text = "意见反馈";
            BookBrowser.Source = new Uri(QsUrl, UriKind.Absolute);
        }
    }
}
