/*
 * Each call serializes a small request object to JSON, sends it to a store path through NetWorks,
 * and returns what UserNet.Wait gives back for that task. Single-object replies use
 * CreateTheNetTask and lists use CreateTheNetArrTask. The report calls ignore whatever comes back.
 * Only CheckUpgrade lets the caller ask for a toast; every other call passes false.
 */
using System.Collections.Generic;
using AppStore.Utils;

namespace AppStore.NetWork
{
    /// <summary>
    /// App calls to the store server: the client's upgrade, search, detail, download info, the
    /// exposure/download/install reports and the first-run recommendations.
    /// </summary>
    public static class Apps
    {
        /// <summary>The newer client version, or null when there is none (toast tells why when asked).</summary>
        public static UpdateInfo CheckUpgrade(string mobile, string version, bool toast)
        {
            string body = NetWorks.ObjectToJson(new UpgradeReq { mobile = mobile, version = version });
            return UserNet.Wait(() => NetWorks.CreateTheNetTask<UpdateInfo>("app/checkUpgrade", body, toast));
        }

        public static List<AppInfo> SearchAppBy(string appName)
        {
            // The name is sent as typed; any matching is left to the server.
            string body = NetWorks.ObjectToJson(new AppNameReq { appName = appName });
            return UserNet.Wait(() => NetWorks.CreateTheNetArrTask<AppInfo>("app/search", body, false));
        }

        public static List<StartRcmdAppsRes> GetTheStartAppList(List<string> installedNames, List<int> workIds)
        {
            string body = NetWorks.ObjectToJson(new StartAppsReq { names = installedNames, workIds = workIds });
            return UserNet.Wait(() => NetWorks.CreateTheNetArrTask<StartRcmdAppsRes>("app/startList", body, false));
        }

        public static AppDownloadRes GetTheAppDownInfo(int appId)
        {
            string body = NetWorks.ObjectToJson(new AppReq { appId = appId });
            return UserNet.Wait(() => NetWorks.CreateTheNetTask<AppDownloadRes>("app/downInfo", body, false));
        }

        public static void AppExposure(int appId)
        {
            string body = NetWorks.ObjectToJson(new AppReq { appId = appId });
            // The reply is typed as object and dropped, so the call is made only for its effect on
            // the server.
            UserNet.Wait(() => NetWorks.CreateTheNetTask<object>("app/exposure", body, false));
        }

        public static void ReportDownload(int appId, bool isUpdate, bool arm)
        {
            string body = NetWorks.ObjectToJson(new ReportReq { appId = appId, isUpdate = isUpdate, arm = arm });
            // The download report reads its reply as a string, while the install report reads it
            // as object. Neither value is used.
            UserNet.Wait(() => NetWorks.CreateTheNetTask<string>("sts/appDownload", body, false));
        }

        public static void ReportInstalled(int appId, bool isUpdate, bool arm)
        {
            string body = NetWorks.ObjectToJson(new ReportReq { appId = appId, isUpdate = isUpdate, arm = arm });
            UserNet.Wait(() => NetWorks.CreateTheNetTask<object>("sts/appInstalled", body, false));
        }

        public static AppInfo GetTheAppDetail(int appId)
        {
            string body = NetWorks.ObjectToJson(new AppReq { appId = appId });
            return UserNet.Wait(() => NetWorks.CreateTheNetTask<AppInfo>("app/detail", body, false));
        }
    }

    /// <summary>
    /// The request classes are plain public fields whose names become the JSON keys, so renaming a
    /// field changes what the server receives.
    /// </summary>
    public class UpgradeReq
    {
        public string mobile;
        public string version;
    }

    public class AppNameReq
    {
        public string appName;
    }

    public class AppReq
    {
        public int appId;
    }

    public class ReportReq
    {
        public int appId;
        public bool isUpdate;
        public bool arm;
    }

    public class StartAppsReq
    {
        public List<string> names;
        public List<int> workIds;
    }
}
