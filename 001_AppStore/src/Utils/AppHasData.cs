/*
 * Plain holder for two AppInfo lists, a counter and a flag, starting as null, zero and false.
 */
using System.Collections.Generic;
using AppStore.NetWork;

namespace AppStore.Utils
{
    public class AppHasData
    {
        public List<AppInfo> deviceApps = null;
        public List<AppInfo> myApps = null;
        public int needUpCount = 0;
        public bool fromServer = false;
    }
}
