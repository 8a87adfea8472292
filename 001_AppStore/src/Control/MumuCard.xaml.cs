/*
 * Shows the emulator's download, install and start progress in a card and passes NemuPlug's
 * progress reports on to listeners. Callers register a MumuCardCallBack through StartDownloadMumu,
 * StartUpdateMumu or StartMumuPlayer. NemuPlug then reports through MumuInstallCallBack, which
 * moves to the UI thread, updates the text and bar, and notifies every registered listener. One
 * listener list serves all operations, so a listener hears about downloads and starts alike until
 * it is removed or CancelDownload clears the list.
 */
using AppStore.Nemu;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AppStore.Control
{
    /// <summary>
    /// MumuCard.xaml 的交互逻辑
    /// 模拟器下载、安装、启动的进度卡片，把 NemuPlug 的回调在界面线程转给登记的回调
    /// </summary>
    public partial class MumuCard : UserControl
    {
        public delegate void MumuCardCallBack(MumuSate state);

        /// <summary>
        /// Listeners get only the state, not the percentage. AddTheCallBack keeps one entry per
        /// delegate.
        /// </summary>
        private readonly List<MumuCardCallBack> CallBackList = new List<MumuCardCallBack>();

        public MumuCard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 0 未安装，2 有更新，其他 已安装
        /// </summary>
        public int CheckMumuInstall()
        {
            // NOINSTALL is tested first, so the update check only runs when the emulator is
            // installed.
            if (NemuPlug.CheckMumuInstall() == MumuSate.NOINSTALL)
            {
                return 0;
            }
            if (NemuPlug.CheckNeedUp())
            {
                return 2;
            }
            return 1;
        }

        public void StartDownloadMumu(MumuCardCallBack callBack)
        {
            AddTheCallBack(callBack);
            // Shows downloading at 0% at once, before NemuPlug reports anything.
            SetTheState(MumuSate.DOWNING, 0);
            NemuPlug.StartDownloadMumuIf(MumuInstallCallBack);
        }

        public void StartUpdateMumu(MumuCardCallBack callBack)
        {
            // An update takes the same path as a first download.
            StartDownloadMumu(callBack);
        }

        /// <summary>
        /// 启动模拟器
        /// </summary>
        /// <returns>true 已经启动，回调不再登记</returns>
        public bool StartMumuPlayer(MumuCardCallBack callBack)
        {
            // The listener is registered before the call so that reports raised during the start
            // reach it. When the call returns true, it is taken off again and gets no further
            // reports.
            AddTheCallBack(callBack);
            bool started = NemuPlug.StartMumuPlayer(MumuInstallCallBack);
            if (started)
            {
                RemoveTheCallBack(callBack);
            }
            return started;
        }

        public void RemoveTheCallBack(MumuCardCallBack callBack)
        {
            CallBackList.Remove(callBack);
        }

        public void CancelDownload()
        {
            NemuPlug.CancelDownload();
            // After cancelling, the list is emptied and the card shows the preparing text at 0%,
            // since IDEL falls to the default case.
            CallBackList.Clear();
            SetTheState(MumuSate.IDEL, 0);
        }

        private void AddTheCallBack(MumuCardCallBack callBack)
        {
            // Delegates compare by method and target, so adding the same handler twice leaves one
            // entry, which is called once per report.
            if (!CallBackList.Contains(callBack))
            {
                CallBackList.Add(callBack);
            }
        }

        private void MumuInstallCallBack(MumuSate state, int process)
        {
            // Reports may arrive off the UI thread. BeginInvoke queues the update on the card's
            // dispatcher without blocking the reporting thread.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                SetTheState(state, process);
                // The loop runs over a copy, so a listener that calls RemoveTheCallBack while
                // being notified does not break it.
                foreach (MumuCardCallBack callBack in CallBackList.ToArray())
                {
                    callBack(state);
                }
            }));
        }

        private void SetTheState(MumuSate state, int process)
        {
            // States without a case, such as IDEL and NOINSTALL, show the preparing text.
            switch (state)
            {
                case MumuSate.DOWNING:
                    StateText.Text = "正在下载安卓模拟器";
                    break;
                case MumuSate.INSTALLING:
                    StateText.Text = "正在安装安卓模拟器";
                    break;
                case MumuSate.INSTALLED:
                    StateText.Text = "安卓模拟器安装完成";
                    break;
                case MumuSate.STARTING:
                    StateText.Text = "正在启动安卓模拟器";
                    break;
                case MumuSate.STARTSUC:
                    StateText.Text = "安卓模拟器已启动";
                    break;
                case MumuSate.STARTERROR:
                    StateText.Text = "安卓模拟器启动失败";
                    break;
                default:
                    StateText.Text = "正在准备安卓模拟器";
                    break;
            }
            StateProgress.Value = process;
            // A process of 37 sets the bar to 37 and shows "37%". The value is shown as given,
            // with no clamping.
            PecentText.Text = process + "%";
        }
    }
}
