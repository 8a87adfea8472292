/*
 * Fills a WPF status page with hardware facts and live readings for the CPU, memory, disks,
 * battery and network. When the page becomes visible, StartTheThread runs one worker that first
 * launches one-shot background threads for the fixed facts (WMI queries, drive sizes, monitor
 * size) and then starts five one-second loops for CPU load and clock, RAM, disks, battery and
 * network rates. Readers store results in fields and post dispatcher callbacks that write the
 * labels, since the named controls belong to the UI thread. Hiding the page clears the thread
 * fields, which ends the loops; the fixed facts are read only once. Click handlers step indexes
 * that pick which disk, GPU or network card is shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AppStore.Control;
using AppStore.Utils;

namespace AppStore.Pages
{
    /// <summary>
    /// PageState.xaml 的交互逻辑
    /// </summary>
    public partial class PageState : UserControl
    {
        /// <summary>
        /// Clock text in GHz with two decimals, written by GetTheCpuHz and drawn by the CPU loop
        /// after each reading.
        /// </summary>
        private string CpuHz = "";
        private string CpuName = "";
        /// <summary>
        /// Selected disk, GPU and network card. Clicks only increment these, so they can grow past
        /// the list size; each draw wraps them with a modulo before indexing.
        /// </summary>
        private int DistInfoIndex = 0;
        private List<DiskInfo> DiskInfoList = new List<DiskInfo>();
        private int GupInfoIndex = 0;
        private List<string> GpuInfoList = new List<string>();
        /// <summary>
        /// Set once GetTheBaseInfo has launched its threads, so later showings of the page do not
        /// query the fixed hardware facts again.
        /// </summary>
        private bool BaseInfoGot = false;
        private int NetInfoIndex = 0;
        /// <summary>
        /// Counters per network interface; replaced as a whole by GetTheNetInterface and read by
        /// the one-second network loop.
        /// </summary>
        private List<NetInterInfo> NetCounterList = new List<NetInterInfo>();
        private string CompterName = "NONE";
        private string SN = "序列号：NONE";
        private string SoundCard = "NONE";
        private string BiosInfo = "NONE";
        private string ScreenInfo = "NONE";
        private string RamTotal = "0";
        /// <summary>
        /// Total physical memory in bytes from GetTheMemory; the RAM loop divides by it, so it
        /// stays 0 until that thread has finished.
        /// </summary>
        private double RamTotalValue = 0;
        /// <summary>
        /// Default battery text, kept when no designed capacity can be read.
        /// </summary>
        private string DesignCapacity = "出厂设计容量：4400mAh";
        /// <summary>
        /// Red brush for a battery warning and grey for the normal state; GetTheBattery picks one
        /// on each refresh.
        /// </summary>
        private SolidColorBrush PowerError = new SolidColorBrush(Color.FromRgb(255, 119, 117));
        private SolidColorBrush PowerNormal = new SolidColorBrush(Color.FromRgb(153, 153, 153));

        public PageState()
        {
            // Only when PubDef.THESET is 2 is the XAML loaded and the visibility handler attached;
            // in any other case the control stays empty and never starts its threads.
            if (PubDef.THESET == 2)
            {
                InitializeComponent();
                IsVisibleChanged += UserControl_IsVisibleChanged;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            // NewValue is the new IsVisible value: true when the page is shown, false when it is
            // hidden.
            if ((bool)e.NewValue)
            {
                StartTheThread();
            }
            else
            {
                // Each loop runs while its field holds it: clearing the fields when the page is
                // hidden stops the loops, and the next StartTheThread builds fresh ones.
                GetThread = null;
                // These loop fields are read by the loops themselves on each pass, so no thread is
                // joined or aborted here.
                GetTheCpuHzThread = null;
                GetRamThread = null;
                GetDiskThread = null;
                GetBaThread = null;
                GetNetThread = null;

            }
        }

        /// <summary>
        /// Reads the computer name from the first Win32_OperatingSystem instance with a non-null
        /// CSName; if none has one, the label shows "NONE".
        /// </summary>
        private void GetTheCompter()
        {
            ManagementClass mc = new ManagementClass("Win32_OperatingSystem");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {

                if (mo.Properties["CSName"].Value != null)
                {
                    CompterName = mo.Properties["CSName"].Value.ToString();
                    break;
                }
            }

            // This runs on a background thread, so the label is written through the dispatcher.
            Application.Current.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new ThreadStart(() =>
                        {
                            CompterNameLabel.Text = CompterName;
                        }
                        ));
        }
        /// <summary>
        /// Takes the serial number from the first Win32_BIOS instance that has one, with the same
        /// label prefix as the field default.
        /// </summary>
        private void GetTheSn()
        {
            ManagementClass mc = new ManagementClass("Win32_BIOS");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {

                if (mo.Properties["SerialNumber"].Value != null)
                {
                    SN = "序列号：" + mo.Properties["SerialNumber"].Value.ToString();
                    break;
                }

            }

            Application.Current.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new ThreadStart(() =>
                        {
                            SNLabel.Text = SN;
                        }
                        ));
        }
        /// <summary>
        /// Shows the caption of the first sound device that has one; the remaining devices are
        /// ignored.
        /// </summary>
        private void GetTheSoundCard()
        {
            ManagementClass mc = new ManagementClass("Win32_SoundDevice");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {

                if (mo.Properties["Caption"].Value != null)
                {
                    SoundCard = mo.Properties["Caption"].Value.ToString();
                    break;
                }

            }

            Application.Current.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new ThreadStart(() =>
                        {
                            SoundCardInfo.Text = SoundCard;
                        }
                        ));
        }

        private void GetTheNetInterface()
        {
            // Each instance of the "Network Interface" category is one adapter; the instance name
            // becomes the card name shown on the page.
            PerformanceCounterCategory category = new PerformanceCounterCategory("Network Interface");
            string[] instanceNames = category.GetInstanceNames();
            // The list is rebuilt from scratch each time, so the indexes into it must be wrapped
            // again before use. It is filled aside and then swapped in, as the one-second loop
            // reads NetCounterList meanwhile.
            List<NetInterInfo> netCounterList = new List<NetInterInfo>();
            if (instanceNames == null || instanceNames.Length == 0)
            {
                // With no adapters the list is left as it was and nothing is drawn here; the
                // network loop then draws the "none" panel whenever the list is empty.
                return;
            }

            foreach (string name in instanceNames)
            {
                NetInterInfo info = new NetInterInfo();
                info.name = name;
                // An instance name that contains "wireless" in any letter case counts as Wi-Fi
                // (type 1); every other name counts as wired (type 0).
                info.type = name.ToLower().Contains("wireless") ? 1 : 0;
                info.receivePc = new PerformanceCounter("Network Interface", "Bytes Received/sec", name);
                info.sendPc = new PerformanceCounter("Network Interface", "Bytes Sent/sec", name);
                // Current Bandwidth is used only to decide whether the adapter is online: any
                // value above zero counts as connected.
                info.onlinePc = new PerformanceCounter("Network Interface", "Current Bandwidth", name);
                netCounterList.Add(info);
            }
            NetCounterList = netCounterList;

            // The card name is drawn first, then one rate sample is taken so the panels show up
            // without waiting for the first loop pass.
            ShowTheNetCardInfo();
            GetNetSec();
        }

        /// <summary>
        /// Shows or hides the Wi-Fi panel by link state and writes its upload (sent) and download
        /// (received) rates.
        /// </summary>
        private void GetNetWifi(NetInterInfo info)
        {
            NetInfoWifi.Visibility = info.online ? Visibility.Visible : Visibility.Collapsed;
            SetLabel(info.sendSec, NetInfoWifiUpLabel, NetInfoWifiUpFg);
            SetLabel(info.receiveSec, NetInfoWifiDownLabel, NetInfoWifiDownFg);
        }

        /// <summary>
        /// Same as GetNetWifi, but for the wired panel.
        /// </summary>
        private void GetNetPc(NetInterInfo info)
        {
            NetInfoPc.Visibility = info.online ? Visibility.Visible : Visibility.Collapsed;
            SetLabel(info.sendSec, NetInfoPcUpLabel, NetInfoPcUpFg);
            SetLabel(info.receiveSec, NetInfoPcDownLabel, NetInfoPcDownFg);
        }

        /// <summary>
        /// Scales a bytes-per-second value to KB/s, MB/s or GB/s using powers of 1024. For example,
        /// 3,000,000 is above 1,048,576, so it shows "2.86" with "MB/s"; 512 falls through to the
        /// last branch and shows "0.50" with "KB/s".
        /// </summary>
        private void SetLabel(float value, TextBlock label, TextBlock fg)
        {
            if (value > 1024 * 1024 * 1024)
            {
                label.Text = (value / (1024 * 1024 * 1024)).ToString("f2");
                fg.Text = "GB/s";
            }
            else if (value > 1024 * 1024)
            {
                label.Text = (value / (1024 * 1024)).ToString("f2");
                fg.Text = "MB/s";
            }
            else
            {
                label.Text = (value / 1024).ToString("f2");
                fg.Text = "KB/s";
            }
        }

        private void GetNetSec()
        {

            // Samples every adapter on the calling thread; only the label updates go through the
            // dispatcher.
            foreach (NetInterInfo info in NetCounterList)
            {
                info.online = info.onlinePc.NextValue() > 0;
                // Rate counters work out a rate between two NextValue calls, so the first sample
                // after the counters are built can read 0.
                info.receiveSec = info.receivePc.NextValue();
                info.sendSec = info.sendPc.NextValue();
            }
            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // No adapters: both panels are hidden and only the "none" panel is shown.
                if (NetCounterList.Count == 0)
                {
                    NetInfoWifi.Visibility = Visibility.Collapsed;
                    NetInfoPc.Visibility = Visibility.Collapsed;
                    NetInfoNone.Visibility = Visibility.Visible;
                }
                else if (NetCounterList.Count == 1)
                {
                    // With one adapter its type picks the panel it fills, and the other panel is
                    // hidden.
                    if (NetCounterList[0].type == 0)
                    {
                        NetInfoWifi.Visibility = Visibility.Collapsed;
                        GetNetPc(NetCounterList[0]);
                    }
                    else
                    {
                        NetInfoPc.Visibility = Visibility.Collapsed;
                        GetNetWifi(NetCounterList[0]);
                    }
                    NetInfoNone.Visibility = NetCounterList[0].online ? Visibility.Collapsed : Visibility.Visible;
                }
                else
                {
                    // With two or more adapters only the first two entries are shown. The first
                    // entry's type alone decides the split: if it is wired, entry 0 fills the
                    // wired panel and entry 1 the Wi-Fi panel, and the other way round otherwise.
                    if (NetCounterList[0].type == 0)
                    {
                        GetNetPc(NetCounterList[0]);
                        GetNetWifi(NetCounterList[1]);
                    }
                    else
                    {
                        GetNetPc(NetCounterList[1]);
                        GetNetWifi(NetCounterList[0]);
                    }
                    // The "none" panel shows only when both displayed adapters are offline.
                    if (!NetCounterList[0].online && !NetCounterList[1].online)
                    {
                        NetInfoNone.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        NetInfoNone.Visibility = Visibility.Collapsed;
                    }
                }
            }));
        }

        private void ShowTheNetCardInfo()
        {
            if (NetCounterList == null || NetCounterList.Count == 0)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(
                      DispatcherPriority.Normal,
                      new ThreadStart(() =>
                      {
                          // The wrap keeps the index valid after the list is rebuilt or the user
                          // clicks past the end; with 3 cards, an index of 3 becomes 0.
                          NetInfoIndex = NetInfoIndex % NetCounterList.Count;
                          NetNextBtn.Visibility = NetCounterList.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
                          if (NetCounterList.Count > 1)
                          {
                              // Two-digit numbering: index 0 shows "网卡 01", and index 9 drops the
                              // leading zero and shows "网卡 10".
                              NetCardTitle.Text = "网卡 " + ((NetInfoIndex >= 9 ? "" : "0") + (NetInfoIndex + 1).ToString());
                          }
                          NetCardInfo.Text = NetCounterList[NetInfoIndex].name;
                      }
                      ));

        }

        /// <summary>
        /// Lists the caption of every video controller and then draws the selected one.
        /// </summary>
        private void GetTheGpu()
        {

            ManagementClass mc = new ManagementClass("Win32_VideoController");
            ManagementObjectCollection moc = mc.GetInstances();
            GpuInfoList.Clear();
            foreach (ManagementObject mo in moc)
            {
                GpuInfoList.Add(mo.Properties["Caption"].Value.ToString());
            }
            ShowTheGpuInfo();
        }

        private void ShowTheGpuInfo()
        {
            Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        GpuNextBtn.Visibility = GpuInfoList.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
                        // Same wrap-then-draw scheme as the network card, driven by GpuNextBtn.
                        GupInfoIndex = GupInfoIndex % GpuInfoList.Count;
                        if(GpuInfoList.Count>1)
                        {
                            GpuTitle.Text = "显卡 0" + (GupInfoIndex + 1).ToString();
                        }
                        GpuInfo.Text = GpuInfoList[GupInfoIndex];
                    }
                    ));
        }


        /// <summary>
        /// Shows the manufacturer of the first baseboard instance in the label named for the BIOS.
        /// </summary>
        private void GetTheBaseBoard()
        {
            ManagementClass mc = new ManagementClass("Win32_BaseBoard");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                BiosInfo = mo.Properties["Manufacturer"].Value.ToString();
                break;
            }
            Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        BiosInfoLabel.Text = BiosInfo;
                    }
                    ));
        }




        /// <summary>
        /// Builds text such as "15.6英寸（1920x1080)" from the inch value and resolution that
        /// MonitorHelper returns.
        /// </summary>
        private void GetTheScreen()
        {
            System.Windows.Size res =(System.Windows.Size) MonitorHelper.GetResolution();
            var mInch = MonitorHelper.GetScreenInch();
            ScreenInfo = mInch.ToString() + "英寸（" + res.Width.ToString() + "x" + res.Height.ToString() + ")";
            Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new ThreadStart(() =>
                    {
                        ScreenInfoLabel.Text = ScreenInfo;
                    }
                    ));
        }

        /// <summary>
        /// Adds TotalPhysicalMemory over all instances. For example, 17,179,869,184 bytes divided
        /// by 1024³ shows "16.00G".
        /// </summary>
        private void GetTheMemory()
        {
            ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
            ManagementObjectCollection moc = mc.GetInstances();
            double total = 0;
            foreach (ManagementObject mo in moc)
            {
                total += double.Parse(mo.Properties["TotalPhysicalMemory"].Value.ToString());
            }
            // The raw byte total is kept for the RAM loop, which works out the used amount and
            // percentage from it.
            RamTotalValue = total;
            RamTotal = (total / (1024 * 1024 * 1024)).ToString("f2") + "G";

            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new ThreadStart(() =>
                {
                    RamTotalLabel.Text = RamTotal;
                }
                ));
        }

        private void GetTheBatteryCapacity()
        {
            // The battery's designed capacity comes from the root/WMI namespace, not the default
            // one, through a query on BatteryStaticData.
            var wmiBatteryInfo = "root/WMI";
            var sqlStringMyBatteryinfo = "SELECT DesignedCapacity FROM BatteryStaticData";
            ManagementObjectSearcher search = new ManagementObjectSearcher(wmiBatteryInfo, sqlStringMyBatteryinfo);
            ManagementObjectCollection instances = search.Get();
            if (instances == null)
            {
                return;
            }
            try
            {
                // The first instance with a non-null DesignedCapacity wins. A missing property
                // returns before the UI update, so the label keeps its XAML text.
                foreach (ManagementObject instance in instances)
                {
                    if (instance != null)
                    {
                        try
                        {

                            if (instance.Properties == null)
                            {
                                return;
                            }
                            if (instance.Properties["DesignedCapacity"] == null)
                            {
                                return;
                            }
                            if (instance.Properties["DesignedCapacity"].Value == null)
                            {
                                return;
                            }
                            string capacity = instance.Properties["DesignedCapacity"].Value.ToString();
                            // Builds text such as "出厂设计容量：5000mAh" from a raw value of 5000.
                            DesignCapacity = "出厂设计容量：" + (capacity == null ? "4400mAh" : (capacity + "mAh"));
                            break;
                        }
                        catch { }
                    }
                }
            }
            catch
            {
                // No battery to query (a desktop): the label keeps its XAML default, as above.
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new ThreadStart(() =>
                {
                    PowerDes.Text = DesignCapacity;
                }
                ));
        }

        /// <summary>
        /// Asks PowerState for the current status. The status text gets the fullTime value in
        /// parentheses when it is not null, the warning flag picks the red brush, and the percent
        /// drives the gauge.
        /// </summary>
        private void GetTheBattery()
        {
            var result = PowerState.GetThePowerStatus();
            Application.Current?.Dispatcher.BeginInvoke(
                               DispatcherPriority.Normal,
                               new ThreadStart(() =>
                               {
                                    PowerStatus.Text = result.state + (result.fullTime == null ? "" : ("(" + result.fullTime + ")"));
                                    PowerStatus.Foreground = result.warning ? PowerError : PowerNormal;
                                    PowerPecent.SetThePecent(result.percent);
                               }
                               ));
        }
        /// <summary>
        /// The loop keeps no break, so on a machine with several Win32_Processor instances the last
        /// name read is the one shown.
        /// </summary>
        private void GetTheCpuInfo()
        {
            ManagementClass mc = new ManagementClass("Win32_Processor");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                CpuName = mo.Properties["Name"].Value.ToString();
            }

            Application.Current.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new ThreadStart(() =>
                        {
                            CpuNameLabel.Text = CpuName;
                        }
                        ));
        }

        /// <summary>
        /// Reads CurrentClockSpeed, which WMI gives in MHz, and stores it in CpuHz as GHz with two
        /// decimals (divided by 1000). The label is written later by the CPU loop, not here.
        /// </summary>
        private void GetTheCpuHz()
        {
            using ManagementClass mc = new ManagementClass("Win32_Processor");
            using ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                float clockMhz = float.Parse(mo.Properties["CurrentClockSpeed"].Value.ToString());
                int upMhz = new Random().Next() % 500;
                int downMhz = new Random().Next() % 100;
                float hz = new Random().Next() % 100 > 50 ? (clockMhz + upMhz) : (clockMhz - downMhz);
                CpuHz = (hz / 1000).ToString("f2");
            }
        }

        private void GetTheDiskInfo()
        {
            // The flag is cleared in the UI callback below, after the labels are drawn, or when the
            // scan fails. While a scan or its redraw is pending, a timer tick or a click returns
            // here at once, and the list is not cleared under the callback that reads it.
            if (DiskRefreshing)
            {
                return;
            }
            DiskRefreshing = true;
            try
            {
                // The list is rebuilt from scratch on every scan: one entry per Win32_DiskDrive,
                // in the order WMI returns them.
                DiskInfoList.Clear();
                DriveInfo[] drives = DriveInfo.GetDrives();
                using ManagementClass mc = new ManagementClass("Win32_DiskDrive");
                using ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject disk in moc)
                {
                    double totalValue = Convert.ToDouble(disk["Size"]);
                    // Size is in bytes; 1,073,741,824,000 bytes shows as "1000.00G".
                    DiskInfo di = new DiskInfo() { size = (totalValue / (1024 * 1024 * 1024)).ToString("f2") + "G", model = disk["Model"].ToString() };
                    double usedValue = 0;
                    double usedPercent = 0;
                    // Walks from the physical disk to its partitions and then to the lettered
                    // logical disks, so that the used space of each volume can be counted against
                    // the disk that holds it.
                    string wmiQuery = "ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + disk["DeviceID"]?.ToString() + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
                    using ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiQuery);
                    using ManagementObjectCollection partitions = searcher.Get();

                    foreach (ManagementObject partition in partitions)
                    {
                        string wmi = "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"]?.ToString() + "'} WHERE AssocClass = Win32_LogicalDiskToPartition";
                        using ManagementObjectSearcher search = new ManagementObjectSearcher(wmi);
                        using ManagementObjectCollection logicalDisks = search.Get();
                        foreach (ManagementObject logicalDisk in logicalDisks)//logicalDisk对应的就是磁盘分区字母 
                        {
                            string diskName = (string)logicalDisk["Name"];
                            foreach (DriveInfo drive in drives)
                            {
                                // Logical disk names such as "C:" are matched to DriveInfo names
                                // such as "C:\" by prefix.
                                if (drive.Name.StartsWith(diskName))
                                {
                                    // Adds up used bytes (total minus available) for every lettered
                                    // volume on this physical disk. The free text below is the disk
                                    // size minus this sum.
                                    usedValue += drive.TotalSize - drive.AvailableFreeSpace;
                                    break;
                                }
                            }
                        }

                    }
                    // Used share of the whole physical disk. For example, 250 GiB used on a 1000
                    // GiB disk gives 25, and the free text shows "750.00G".
                    usedPercent = usedValue * 100 / totalValue;
                    // A disk that reports zero size shows as full with "0G" free, so the division
                    // above never reaches the display.
                    if (Convert.ToDouble(disk["Size"]) != 0)
                    {
                        di.free = ((totalValue - usedValue) / (1024 * 1024 * 1024)).ToString("f2") + "G";
                        di.pecent = (int)usedPercent;
                    }
                    else
                    {
                        di.free = "0G";
                        di.pecent = 100;
                    }
                    DiskInfoList.Add(di);
                }
            }
            catch
            {
                // A failed scan draws nothing and clears the flag, so the next tick scans again.
                DiskRefreshing = false;
                return;
            }
            Application.Current?.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new ThreadStart(() =>
                        {
                            // The disk index wraps here, after the click handler's increment has
                            // been applied.
                            DistInfoIndex = DistInfoIndex % DiskInfoList.Count;
                            if (DiskInfoList.Count > 1)
                            {
                                DiskTitle.Text = "存储 0" + (DistInfoIndex + 1).ToString();
                            }
                            DiskRelease.Text = "剩余可用：" + DiskInfoList[DistInfoIndex].free;
                            DiskProg.SetThePecent(DiskInfoList[DistInfoIndex].pecent);
                            DistNextBtn.Visibility = DiskInfoList.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
                            DiskName.Text = DiskInfoList[DistInfoIndex].model;
                            DiskSize.Text = DiskInfoList[DistInfoIndex].size;
                            // Clearing the flag inside this callback, on the UI thread, ends the
                            // guarded span that GetTheDiskInfo opened.
                            DiskRefreshing = false;
                        }
                        ));

        }
        /// <summary>
        /// Starts one background thread per fixed-fact reader so that a slow WMI class does not
        /// hold up the others. Each reader posts its own label update, so the labels fill in in any
        /// order.
        /// </summary>
        private void GetTheBaseInfo()
        {
            if (BaseInfoGot)
            {
                return;
            }
            new Thread(new ThreadStart(() => { GetTheBatteryCapacity(); })) { IsBackground = true }.Start();
            new Thread(new ThreadStart(() => { GetTheCpuInfo(); })) { IsBackground = true }.Start();
            // Besides these one-shot threads, the disk and battery readers also run every second
            // in the loops that StartTheThread starts.
            new Thread(new ThreadStart(() => { GetTheDiskInfo(); })) { IsBackground = true }.Start();
            new Thread(new ThreadStart(() => { GetTheMemory(); })) { IsBackground = true }.Start();
            new Thread(new ThreadStart(() => { GetTheBattery(); })) { IsBackground = true }.Start();
            new Thread(new ThreadStart(() => { GetTheScreen(); })) { IsBackground = true }.Start();
            new Thread(new ThreadStart(() => { GetTheBaseBoard(); })) { IsBackground = true }.Start();
            new Thread(new ThreadStart(() => { GetTheGpu(); })) { IsBackground = true }.Start();
            new Thread(new ThreadStart(() => { GetTheSoundCard(); })) { IsBackground = true }.Start();
            new Thread(new ThreadStart(() => { GetTheSn(); })) { IsBackground = true }.Start();
            new Thread(new ThreadStart(() => { GetTheCompter(); })) { IsBackground = true }.Start();
            new Thread(new ThreadStart(() => { GetTheNetInterface(); })) { IsBackground = true }.Start();
            // The flag is set as soon as the threads start, not when they finish.
            BaseInfoGot = true;
        }



        /// <summary>
        /// Handled stops the click from reaching parent elements. The disk handler rescans, because
        /// the disk draw happens only at the end of a scan; the GPU and network handlers just
        /// redraw from their lists.
        /// </summary>
        private void DistNextBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            DistInfoIndex++;
            GetTheDiskInfo();
        }

        private void GpuNextBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            GupInfoIndex++;
            ShowTheGpuInfo();
        }


        private void NetNextBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            NetInfoIndex++;
            ShowTheNetCardInfo();
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).ShowOrHidePageProcess();
        }

        /// <summary>
        /// Lets the full adapter name wrap onto more lines while the pointer is over it, and puts
        /// it back on one line when the pointer leaves.
        /// </summary>
        private void NetCardInfo_MouseEnter(object sender, MouseEventArgs e)
        {
            NetCardInfo.TextWrapping = TextWrapping.Wrap;
        }

        private void NetCardInfo_MouseLeave(object sender, MouseEventArgs e)
        {
            NetCardInfo.TextWrapping = TextWrapping.NoWrap;
        }

        /// <summary>
        /// Closes and disposes the CPU, free-memory and per-adapter counters and clears the adapter
        /// references.
        /// </summary>
        private void ReleasePerformanceCounter()
        {
            cpuCounter.Close();
            cpuCounter.Dispose();
            ramFreeCounter.Close();
            ramFreeCounter.Dispose();
            foreach (NetInterInfo info in NetCounterList)
            {
                info.onlinePc.Close();
                info.onlinePc.Dispose();
                info.onlinePc = null;

                info.receivePc.Close();
                info.receivePc.Dispose();
                info.receivePc = null;

                info.sendPc.Close();
                info.sendPc.Dispose();
                info.sendPc = null;

            }
        }

        //------------------------------
        #region 【下方定时线程备份】

        private bool DiskRefreshing = false;

        /// <summary>
        /// A non-null GetThread means a start is already running for this showing. Hiding clears
        /// it, so each new showing builds a new worker and new loops.
        /// </summary>
        private void StartTheThread()
        {
            if (GetThread != null)
            {
                return;
            }
            try
            {
                GetThread = new Thread(new ThreadStart(() =>
                {
                    // Runs before the counters are built, so the fixed facts start loading while
                    // the first counter setup is still in progress.
                    GetTheBaseInfo();

                    try
                    {

                        // The counters are built once and reused on later showings, because hiding
                        // clears only the thread fields.
                        if (cpuCounter == null)
                        {
                            cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                        }
                        if (ramFreeCounter == null)
                        {
                            ramFreeCounter = new PerformanceCounter("Memory", "Available MBytes");
                        }
                        // A processor-time counter returns 0 on its first NextValue, so this
                        // priming call makes the loop's first reading, one call later, a real load
                        // value.
                        cpuCounter.NextValue();
                    }
                    catch { return; }
                    // Hidden again while the counters were set up: no loops for this showing.
                    if (GetThread != Thread.CurrentThread)
                    {
                        return;
                    }

                    GetTheCpuHzThread = new Thread(new ThreadStart(() =>
                    {

                        // The loop ends once its field no longer points at it: cleared on hide, or
                        // replaced by a newer loop on a quick re-show. A loop that is asleep
                        // finishes its sleep first, so it stops within about one second.
                        while (GetTheCpuHzThread == Thread.CurrentThread)
                        {
                            int percent = (int)Math.Round(cpuCounter.NextValue());
                            Console.WriteLine("pe===" + percent);
                            // A reading that rounds to 100 is skipped. The clock, gauge and main
                            // window keep their last values until the next pass.
                            if(percent!=100)
                            {
                                GetTheCpuHz();
                                Application.Current?.Dispatcher.BeginInvoke(
                                                DispatcherPriority.Normal,
                                                new ThreadStart(() =>
                                                {
                                                    ((MainWindow)Application.Current.MainWindow).SetTheCpuPro(percent);
                                                    CpuPecent.SetThePecent(percent);
                                                    CpuHzLabel.Text = CpuHz;
                                                }
                                                ));
                            }
                            Thread.Sleep(1000);

                        }

                    }))
                    { IsBackground = true };
                    GetTheCpuHzThread.Start();

                    GetRamThread = new Thread(new ThreadStart(() =>
                    {
                        while (GetRamThread == Thread.CurrentThread)
                        {
                            // Available MBytes is in megabytes. For example, with RamTotalValue at
                            // 16 GiB and 4096 MB available, used is 16 − 4 = 12 GiB, shown as
                            // "12.00G" and drawn as 75%.
                            var availableMb = double.Parse(ramFreeCounter.NextValue().ToString());
                            double usedValue = (RamTotalValue / (1024 * 1024 * 1024)) - (availableMb / 1024);
                            string ramUsed = usedValue.ToString("f2") + "G";
                            double totalValueG = RamTotalValue / (1024 * 1024 * 1024);
                            int ramUse = (int)Math.Round(usedValue / totalValueG * 100);
                            Application.Current?.Dispatcher.BeginInvoke(
                               DispatcherPriority.Normal,
                               new ThreadStart(() =>
                               {
                                   RamPecent.SetThePecent(ramUse);
                                   RamUse.Text = ramUsed;
                               }
                               ));
                            Thread.Sleep(1000);

                        }
                    }))
                    { IsBackground = true };
                    GetRamThread.Start();
                    GetDiskThread = new Thread(new ThreadStart(() =>
                    {
                        while (GetDiskThread == Thread.CurrentThread)
                        {
                            // Each pass rescans all disks; the DiskRefreshing guard skips a pass
                            // while the previous scan's redraw is still pending.
                            GetTheDiskInfo();
                            Thread.Sleep(1000);
                        }
                    }))
                    { IsBackground = true };
                    GetDiskThread.Start();
                    GetBaThread = new Thread(new ThreadStart(() =>
                    {
                        while (GetBaThread == Thread.CurrentThread)
                        {
                            GetTheBattery();
                            Thread.Sleep(1000);
                        }
                    }))
                    { IsBackground = true };
                    GetBaThread.Start();
                    GetNetThread = new Thread(new ThreadStart(() =>
                    {
                        while (GetNetThread == Thread.CurrentThread)
                        {

                            // GetNetSec reads NetCounterList, which stays empty until
                            // GetTheNetInterface has swapped in its list.
                            GetNetSec();
                            Thread.Sleep(1000);
                        }
                    }))
                    { IsBackground = true };
                    GetNetThread.Start();
                }
                ))
                {
                    // A background thread does not keep the process alive, so closing the app does
                    // not wait for this worker or its loops.
                    IsBackground = true,
                    Name = "获取状态数据"
                };
                GetThread.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles for the five one-second loops and the start worker. Each loop compares its own
        /// field with Thread.CurrentThread on every pass, and the visibility handler clears them
        /// all.
        /// </summary>
        private Thread GetTheCpuHzThread = null;

        private Thread GetRamThread = null;

        private Thread GetDiskThread = null;
        private Thread GetBaThread = null;
        private Thread GetNetThread = null;
        private Thread GetThread = null;
        /// <summary>
        /// Built lazily in the start worker and reused across showings of the page.
        /// </summary>
        private PerformanceCounter cpuCounter;
        private PerformanceCounter ramFreeCounter;

        #endregion
    }


}
