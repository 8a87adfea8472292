using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;

namespace AppStore.NetWork
{
    /// <summary>
    /// One row of the app lists bound in My apps and the download card.
    /// </summary>
    [DataContract]
    public class AppListInfo : INotifyPropertyChanged
    {
        private int popState;

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember(Name = "appId")]
        public int appId { get; set; }
        [DataMember(Name = "appName")]
        public string appName { get; set; }
        [DataMember(Name = "versionNo")]
        public string versionNo { get; set; }
        [DataMember(Name = "iconImg")]
        public string iconImg { get; set; }
        [DataMember(Name = "appType")]
        public int appType { get; set; }
        /// <summary>The app's download/install state, percent and speed text (AppInfo's), shown per row.</summary>
        public int State { get; set; }
        public int upPercent { get; set; }
        public string PeaceStr { get; set; }
        [DataMember(Name = "PopState")]
        public int PopState
        {
            get { return popState; }
            set
            {
                popState = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PopState)));
            }
        }

        /// <summary>
        /// Refills a bound list from the apps. Worker threads call it too, so the work runs on the
        /// dispatcher (inline when already there or when no application runs).
        /// </summary>
        public static void ResetShowAppList(BindingList<AppListInfo> showList, List<AppInfo> apps)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() => ResetShowAppList(showList, apps));
                return;
            }
            showList.Clear();
            foreach (var app in apps)
            {
                showList.Add(new AppListInfo
                {
                    appId = app.appId,
                    appName = app.appName,
                    versionNo = app.versionNo,
                    iconImg = app.iconImg,
                    appType = app.appType,
                    State = app.State,
                    upPercent = app.upPercent,
                    PeaceStr = app.PeaceStr
                });
            }
        }
    }
}
