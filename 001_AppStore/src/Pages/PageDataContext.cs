/*
 * Holds one shared PageTabData for the page tabs: GetThePageDataContext creates it on first call
 * with every counter at zero and HasLogin as 1 or 0 from UserUtils.UserInfo, and the static
 * setters then change that same object. The setters read the field directly, so they throw
 * NullReferenceException if called before GetThePageDataContext.
 */
using AppStore.Utils;

namespace AppStore.Pages
{
    public class PageDataContext
    {
        private static PageTabData ThePageTabData;
        public static PageTabData GetThePageDataContext() {
            if (ThePageTabData ==null) {
                ThePageTabData = new PageTabData {
                    PageTabIndex=0,
                    IgnoTabSel=0,
                    NetError=0,
                    IgnoCount=0,
                    NoPageAppCount=0,
                    UpPageAppCount=0,
                    AnroidAppCount=0,
                    HasLogin=UserUtils.UserInfo!=null? 1:0
                    };

            }
            return ThePageTabData;
        }
        public static void SetAnroidAppCount(int count)
        {
            ThePageTabData.AnroidAppCount = count;
        }
        public static void SetThePageIndex(int index) { ThePageTabData.PageTabIndex = index; }

        public static void UpdateTheUserInfo() {  ThePageTabData.HasLogin=UserUtils.UserInfo!=null? 1:0; }

        public static void SetNetError(int err) { ThePageTabData.NetError = err; }
        public static void SetIgnoTabSel(int index, bool fromLeave) 
        {
            // Once IgnoTabSel is 2, a call with fromLeave true leaves it at 2; for example
            // SetIgnoTabSel(0, true) keeps 2 while SetIgnoTabSel(0, false) sets 0.
            if (ThePageTabData.IgnoTabSel == 2 && fromLeave) { return; }
            ThePageTabData.IgnoTabSel = index; 
        }
        public static void SetIgnoCount(int count) { ThePageTabData.IgnoCount = count; }
        public static void SetNoPageAppCount(int count) { ThePageTabData.NoPageAppCount = count; }
        public static void SetUpPageAppCount(int count) { ThePageTabData.UpPageAppCount = count; }

    }
}
