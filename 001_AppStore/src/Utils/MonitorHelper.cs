using System;
using System.Management;
using System.Runtime.InteropServices;

namespace AppStore.Utils
{
    /// <summary>
    /// The primary screen's resolution in pixels and its diagonal in inches, for the PC helper page.
    /// </summary>
    internal class MonitorHelper
    {
        private const int HORZSIZE = 4;
        private const int VERTSIZE = 6;
        private const int DESKTOPVERTRES = 117;
        private const int DESKTOPHORZRES = 118;

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        private static int GetCaps(int index)
        {
            IntPtr hdc = GetDC(IntPtr.Zero);
            try
            {
                return GetDeviceCaps(hdc, index);
            }
            finally
            {
                ReleaseDC(IntPtr.Zero, hdc);
            }
        }

        /// <summary>
        /// Physical pixels, whatever the display scaling.
        /// </summary>
        public static System.Windows.Size? GetResolution()
        {
            return new System.Windows.Size(GetCaps(DESKTOPHORZRES), GetCaps(DESKTOPVERTRES));
        }

        /// <summary>
        /// The diagonal to one decimal, from the monitor's own size (EDID, in cm, through WMI);
        /// where the monitor gives none, from the size the display driver reports in mm.
        /// </summary>
        public static double GetScreenInch()
        {
            double widthCm = 0;
            double heightCm = 0;
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM WmiMonitorBasicDisplayParams");
                foreach (ManagementObject mo in searcher.Get())
                {
                    widthCm = Convert.ToDouble(mo["MaxHorizontalImageSize"]);
                    heightCm = Convert.ToDouble(mo["MaxVerticalImageSize"]);
                    break;
                }
            }
            catch
            {
            }
            if (widthCm <= 0 || heightCm <= 0)
            {
                widthCm = GetCaps(HORZSIZE) / 10.0;
                heightCm = GetCaps(VERTSIZE) / 10.0;
            }
            return Math.Round(Math.Sqrt(widthCm * widthCm + heightCm * heightCm) / 2.54, 1);
        }
    }
}
