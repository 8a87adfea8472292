using System.Collections.Generic;
using AppStore.Utils;

namespace AppStore.NetWork
{
    /// <summary>
    /// Page data calls to the store server: usage events, the left tabs and the search box's hot words.
    /// </summary>
    public static class PageNet
    {
        public static void EventRecord(int type, int action, string info)
        {
            string body = NetWorks.ObjectToJson(new EventReq { type = type, subType = action, content = info });
            UserNet.Wait(() => NetWorks.CreateTheNetTask<object>("page/event", body, false));
        }

        /// <summary>The server's tabs; null when it cannot be reached (the cached tabs are used then).</summary>
        public static List<PageInfo> GetTabPages()
        {
            string body = NetWorks.GetNormalReqStr(UserUtils.UserInfo?.userToken, false);
            return UserNet.Wait(() => NetWorks.CreateTheNetArrTask<PageInfo>("page/tabs", body, false));
        }

        public static List<string> GetHotWords(string word)
        {
            string body = NetWorks.ObjectToJson(new WordReq { keyword = word });
            return UserNet.Wait(() => NetWorks.CreateTheNetArrTask<string>("page/hotWords", body, false));
        }
    }

    public class EventReq
    {
        public int type;
        public int subType;
        public string content;
    }

    public class WordReq
    {
        public string keyword;
    }
}
