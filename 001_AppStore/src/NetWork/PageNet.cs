using System;
using System.Collections.Generic;

namespace AppStore.NetWork
{
    /// <summary>
    /// Page data calls to the store server. Placeholder: the calls land with issue #6.
    /// </summary>
    public static class PageNet
    {
        public static void EventRecord(int type, int action, string info)
        {
            throw new NotImplementedException("PageNet.EventRecord: issue #6");
        }

        public static List<PageInfo> GetTabPages()
        {
            throw new NotImplementedException("PageNet.GetTabPages: issue #6");
        }

        public static List<string> GetHotWords(string word)
        {
            throw new NotImplementedException("PageNet.GetHotWords: issue #6");
        }
    }
}
