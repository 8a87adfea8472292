/*
 * Holds the state of the "My apps" page as int properties that raise PropertyChanged on every set,
 * so the page's bindings follow the tab, network state, counts and login flag.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AppStore.Utils
{
    /// <summary>
    /// State of the My apps page (its DataContext): selected tab (0 update, 1 uninstall, 2 sync,
    /// 3 Android), ignore tab look, network state (0 ok, 1 error, 2 loading), counts and login.
    /// </summary>
    public class PageTabData : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields of the properties below, each holding one of the codes or counts listed
        /// above.
        /// </summary>
        private int pageTabIndex, ignoTabSel, netError, ignoCount, noPageAppCount, upPageAppCount, anroidAppCount, hasLogin;

        public event PropertyChangedEventHandler PropertyChanged;

        public int PageTabIndex { get { return pageTabIndex; } set { Set(ref pageTabIndex, value); } }
        public int IgnoTabSel { get { return ignoTabSel; } set { Set(ref ignoTabSel, value); } }
        public int NetError { get { return netError; } set { Set(ref netError, value); } }
        public int IgnoCount { get { return ignoCount; } set { Set(ref ignoCount, value); } }
        public int NoPageAppCount { get { return noPageAppCount; } set { Set(ref noPageAppCount, value); } }
        public int UpPageAppCount { get { return upPageAppCount; } set { Set(ref upPageAppCount, value); } }
        public int AnroidAppCount { get { return anroidAppCount; } set { Set(ref anroidAppCount, value); } }
        public int HasLogin { get { return hasLogin; } set { Set(ref hasLogin, value); } }

        /// <summary>
        /// Raises the event even when the value is unchanged. CallerMemberName supplies the name of
        /// the property that called it.
        /// </summary>
        private void Set(ref int field, int value, [CallerMemberName] string property = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
