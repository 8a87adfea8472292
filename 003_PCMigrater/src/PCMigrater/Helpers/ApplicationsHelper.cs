using System;
using System.Collections.Generic;

namespace PCMigrater.Helpers
{
    /// <summary>
    /// The installed programs and the chosen ones' list in the store; the behaviour lands with issue #4.
    /// </summary>
    public static class ApplicationsHelper
    {
        public class StoreApplicationInfo
        {
            public string name;
            public string description;
        }

        public static List<StoreApplicationInfo> getAllApplications()
        {
            throw new NotImplementedException("getAllApplications: issue #4");
        }

        public static void getSelectedApplicationUserData(MigrateInfo info)
        {
            throw new NotImplementedException("getSelectedApplicationUserData: issue #4");
        }

        public static void saveSelectedApplications(MigrateInfo info, string store)
        {
            throw new NotImplementedException("saveSelectedApplications: issue #4");
        }

        public static int doInstallableApplicationsAction(string store)
        {
            throw new NotImplementedException("doInstallableApplicationsAction: issue #4");
        }
    }
}
