using System.Windows;

namespace AppStore
{
    public partial class App : Application
    {
        public int msgId;

        public string msgStr;

        public bool ExitFlag;

        public void SetNotifyIcon()
        {
        }

        public void CloseReal()
        {
        }
    }
}
