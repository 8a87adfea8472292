using System;
using System.Collections.Generic;

namespace AppStore.NetWork
{
    /// <summary>
    /// App calls to the store server. Placeholder: the calls land with issue #6.
    /// </summary>
    public static class Apps
    {
        public static UpdateInfo CheckUpgrade(string mobile, string version, bool toast)
        {
            throw new NotImplementedException("Apps.CheckUpgrade: issue #6");
        }

        public static List<AppInfo> SearchAppBy(string appName)
        {
            throw new NotImplementedException("Apps.SearchAppBy: issue #6");
        }

        public static List<StartRcmdAppsRes> GetTheStartAppList(List<string> installedNames, List<int> workIds)
        {
            throw new NotImplementedException("Apps.GetTheStartAppList: issue #6");
        }

        public static AppDownloadRes GetTheAppDownInfo(int appId)
        {
            throw new NotImplementedException("Apps.GetTheAppDownInfo: issue #6");
        }

        public static void AppExposure(int appId)
        {
            throw new NotImplementedException("Apps.AppExposure: issue #6");
        }

        public static void ReportDownload(int appId, bool isUpdate, bool arm)
        {
            throw new NotImplementedException("Apps.ReportDownload: issue #6");
        }

        public static void ReportInstalled(int appId, bool isUpdate, bool arm)
        {
            throw new NotImplementedException("Apps.ReportInstalled: issue #6");
        }

        public static AppInfo GetTheAppDetail(int appId)
        {
            throw new NotImplementedException("Apps.GetTheAppDetail: issue #6");
        }
    }
}
