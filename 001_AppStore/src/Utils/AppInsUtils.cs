using System;
using System.Collections.Generic;
using AppStore.NetWork;

namespace AppStore.Utils
{
    /// <summary>
    /// Installed apps, the ignore list and the saved download list. Placeholder: the work lands
    /// with issue #7.
    /// </summary>
    internal class AppInsUtils
    {
        public static List<AppInfoIgno> TheAppInfoIgonList = new List<AppInfoIgno>();

        public static List<AppInfoMap> TheAppInfoMaps;

        public static AppHasData TheAppHasData;

        public static bool CheckVersionNew(string version, string other)
        {
            throw new NotImplementedException("AppInsUtils.CheckVersionNew: issue #7");
        }

        public static List<AppInfoRes> GetTheAppsFromRes(bool cached = true)
        {
            throw new NotImplementedException("AppInsUtils.GetTheAppsFromRes: issue #7");
        }

        public static AppHasData GetTheAppHasData(bool refresh)
        {
            throw new NotImplementedException("AppInsUtils.GetTheAppHasData: issue #7");
        }

        public static bool CheckHasInstalled(string name)
        {
            throw new NotImplementedException("AppInsUtils.CheckHasInstalled: issue #7");
        }

        public static void GetNameMapping()
        {
            throw new NotImplementedException("AppInsUtils.GetNameMapping: issue #7");
        }

        public static void RefreshTheStartMenuList()
        {
            throw new NotImplementedException("AppInsUtils.RefreshTheStartMenuList: issue #7");
        }

        public static string GetTheStartUpPath(string name)
        {
            throw new NotImplementedException("AppInsUtils.GetTheStartUpPath: issue #7");
        }

        public static string GetReakPathFromTarget(string lnk)
        {
            throw new NotImplementedException("AppInsUtils.GetReakPathFromTarget: issue #7");
        }

        public static void SaveheDownloadAppsSetting()
        {
            throw new NotImplementedException("AppInsUtils.SaveheDownloadAppsSetting: issue #7");
        }

        public static List<AppInfo> GetTheDownloadAppsFromCache()
        {
            throw new NotImplementedException("AppInsUtils.GetTheDownloadAppsFromCache: issue #7");
        }

        public static void SaveTheDownloadApps(List<AppInfo> apps)
        {
            throw new NotImplementedException("AppInsUtils.SaveTheDownloadApps: issue #7");
        }

        public static bool CheckForSpeAppByInstall(string name)
        {
            throw new NotImplementedException("AppInsUtils.CheckForSpeAppByInstall: issue #7");
        }

        public static string[] GetTheUninstallPath(string name)
        {
            throw new NotImplementedException("AppInsUtils.GetTheUninstallPath: issue #7");
        }
    }
}
