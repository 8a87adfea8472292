using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace PCMigrater
{
    /// <summary>
    /// What the pages show of the running migration; the pages bind it, so every change is raised.
    /// The remaining time is estimated from migrateBytes and counted down through MigrateTimeSeconds.
    /// </summary>
    public class MigrateDisplayInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Transfer rate assumed for the time estimate: 10 MiB a second.
        /// </summary>
        public const long EstimatedBytesPerSecond = 10 * 1024 * 1024;

        private static readonly Regex TimeForm = new Regex(@"^(\d+)小时(\d+)分(\d+)秒$");

        public event PropertyChangedEventHandler PropertyChanged;

        private string srcPCName = "";
        private string destPCName = "";
        private long bytes;
        private int timeSeconds;
        private string migrateSize = Bytes2String(0);
        private string finishedSize = Bytes2String(0);
        private string finishedAppNum = "0";
        private string finishedDirectoryNum = "0";
        private string finishedSettingNum = "0";
        private string storeLink = "";

        public string SrcPCName
        {
            get { return srcPCName; }
            set { srcPCName = value; OnPropertyChanged(); }
        }

        public string DestPCName
        {
            get { return destPCName; }
            set { destPCName = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Bytes to migrate; setting it sets MigrateTimeSeconds to the estimate, rounded up.
        /// </summary>
        public long migrateBytes
        {
            get { return bytes; }
            set
            {
                bytes = value;
                OnPropertyChanged();
                MigrateTimeSeconds = (int)((Math.Max(value, 0) + EstimatedBytesPerSecond - 1) / EstimatedBytesPerSecond);
            }
        }

        public int MigrateTimeSeconds
        {
            get { return timeSeconds; }
            set
            {
                timeSeconds = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(MigrateTime));
            }
        }

        /// <summary>
        /// MigrateTimeSeconds as "{h}小时{m}分{s}秒"; a value set in that form sets the seconds.
        /// </summary>
        public string MigrateTime
        {
            get
            {
                return string.Format("{0}小时{1}分{2}秒", timeSeconds / 3600, timeSeconds % 3600 / 60, timeSeconds % 60);
            }
            set
            {
                Match m = TimeForm.Match(value ?? "");
                if (m.Success)
                {
                    MigrateTimeSeconds = int.Parse(m.Groups[1].Value) * 3600 + int.Parse(m.Groups[2].Value) * 60 + int.Parse(m.Groups[3].Value);
                }
            }
        }

        public string MigrateSize
        {
            get { return migrateSize; }
            set { migrateSize = value; OnPropertyChanged(); }
        }

        public string FinishedSize
        {
            get { return finishedSize; }
            set { finishedSize = value; OnPropertyChanged(); }
        }

        public string FinishedAppNum
        {
            get { return finishedAppNum; }
            set { finishedAppNum = value; OnPropertyChanged(); }
        }

        public string FinishedDirectoryNum
        {
            get { return finishedDirectoryNum; }
            set { finishedDirectoryNum = value; OnPropertyChanged(); }
        }

        public string FinishedSettingNum
        {
            get { return finishedSettingNum; }
            set { finishedSettingNum = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Where the new PC gets this program; never null, "" when there is none.
        /// </summary>
        public string StoreLink
        {
            get { return storeLink; }
            set { storeLink = value ?? ""; OnPropertyChanged(); }
        }

        /// <summary>
        /// A size in the largest unit that keeps it at 1 or more, two decimals at most: 1536 gives
        /// "1.5KB", 104857600 gives "100MB".
        /// </summary>
        public static string Bytes2String(long size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;
            while (Math.Abs(value) >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("0.##", CultureInfo.InvariantCulture) + units[unit];
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
