using System;
using System.Windows.Controls;
using AppStore.Nemu;

namespace AppStore.Control
{
    /// <summary>
    /// Progress card for the emulator's download, install and start. Placeholder: lands with
    /// issue #8.
    /// </summary>
    public partial class MumuCard : UserControl
    {
        public delegate void MumuCardCallBack(MumuSate state);

        /// <summary>
        /// 0 not installed, 2 update available, anything else installed.
        /// </summary>
        public int CheckMumuInstall()
        {
            throw new NotImplementedException("MumuCard.CheckMumuInstall: issue #8");
        }

        public void StartDownloadMumu(MumuCardCallBack callBack)
        {
            throw new NotImplementedException("MumuCard.StartDownloadMumu: issue #8");
        }

        public void StartUpdateMumu(MumuCardCallBack callBack)
        {
            throw new NotImplementedException("MumuCard.StartUpdateMumu: issue #8");
        }

        /// <summary>
        /// True when the emulator already runs.
        /// </summary>
        public bool StartMumuPlayer(MumuCardCallBack callBack)
        {
            throw new NotImplementedException("MumuCard.StartMumuPlayer: issue #8");
        }

        public void RemoveTheCallBack(MumuCardCallBack callBack)
        {
            throw new NotImplementedException("MumuCard.RemoveTheCallBack: issue #8");
        }

        public void CancelDownload()
        {
            throw new NotImplementedException("MumuCard.CancelDownload: issue #8");
        }
    }
}
