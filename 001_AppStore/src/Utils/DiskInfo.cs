using System.Diagnostics;

namespace AppStore.Utils
{
    /// <summary>
    /// A physical disk as the PC helper page shows it.
    /// </summary>
    public class DiskInfo
    {
        public string size;
        public string model;
        public string free;
        public int pecent;
    }

    /// <summary>
    /// A network interface with its counters (type 0 wired, 1 wireless) and last readings.
    /// </summary>
    public class NetInterInfo
    {
        public string name;
        public int type;
        public PerformanceCounter receivePc;
        public PerformanceCounter sendPc;
        public PerformanceCounter onlinePc;
        public bool online;
        public float receiveSec;
        public float sendSec;
    }
}
