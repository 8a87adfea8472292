using System;

namespace AppStore.Utils
{
    /// <summary>
    /// The screen's resolution and size. Placeholder: lands with issue #9.
    /// </summary>
    internal class MonitorHelper
    {
        public static System.Windows.Size? GetResolution()
        {
            throw new NotImplementedException("MonitorHelper.GetResolution: issue #9");
        }

        public static double GetScreenInch()
        {
            throw new NotImplementedException("MonitorHelper.GetScreenInch: issue #9");
        }
    }
}
