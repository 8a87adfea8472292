/*
 * Reports the machine's battery as a BatteryResult holding a display text, a warning flag, a
 * charge percent and a full-charge note. GetThePowerStatus is the entry point: it lazily creates
 * the single shared BatteryResult, reads the native battery state through CallNtPowerInformation
 * into SYSTEM_BATTERY_STATE, and derives the percent and a status index from AC power, charge rate
 * and capacity. When the native data reports zero maximum capacity, it falls back to
 * GetTheBattery, which reads the WMI Win32_Battery class instead. Both paths pick text and warning
 * from two parallel arrays by the same index and overwrite fields of the one shared object, so
 * every caller receives the same instance.
 */
using AppStore.WinPage;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

namespace AppStore.Utils
{
    class PowerState
    {
        /// <summary>
        /// Status texts indexed directly by a status number from 0 to 11. GetTheBattery uses the
        /// WMI BatteryStatus value as the index, while GetThePowerStatus uses an index it picks
        /// itself, from 2 to 6.
        /// </summary>
        private static readonly String[] BatteryStatusStr =
            new String[] { "", "正在使用电池", "已接通电源，未在充电",
                "正在使用电池", "电量低，请接通电源", "电量极低，请尽快接通电源",
                "正在充电", "正在充电", "正在充电", "正在充电",
                "未检测到电池", "正在充电"
            };

        /// <summary>
        /// Runs parallel to BatteryStatusStr with the same index; true marks the statuses shown as
        /// warnings, which here are indexes 4, 5 and 10.
        /// </summary>
        private static readonly Boolean[] BatteryStatusColor =
            new Boolean[] { false, false, false,
                false, true, true,
                false, false, false, false,
                true, false
            };

        /// <summary>
        /// Result handed to callers; only GetThePowerStatus sets fullTime, either to a full-charge
        /// text or to null.
        /// </summary>
        public class BatteryResult
        {
            public string state;
            public bool warning;
            public Int32 percent;
            public string fullTime;
        }

        /// <summary>
        /// Shared result reused on every call. GetThePowerStatus creates it, so GetTheBattery must
        /// not run before that first creation.
        /// </summary>
        private static BatteryResult TheBatteryResult;

        [DllImport("powrprof.dll")]
        private static extern UInt32 CallNtPowerInformation(
            Int32 InformationLevel,
            IntPtr lpInputBuffer,
            Int32 nInputBufferSize,
            IntPtr lpOutputBuffer,
            Int32 nOutputBufferSize
        );

        /// <summary>
        /// Managed mirror of the native battery state. Field order and sizes must match it, because
        /// PtrToStructure copies the buffer into the fields in declaration order.
        /// </summary>
        private struct SYSTEM_BATTERY_STATE
        {
            public byte AcOnLine;
            public byte BatteryPresent;
            public byte Charging;
            public byte Discharging;
            public byte spare1;
            public byte spare2;
            public byte spare3;
            public byte spare4;
            public UInt32 MaxCapacity;
            public UInt32 RemainingCapacity;
            public Int32 Rate;
            public UInt32 EstimatedTime;
            public UInt32 DefaultAlert1;
            public UInt32 DefaultAlert2;
        }

        private static List<long> RatePe = new List<long>();
        private static double LastFullTime = 0;

        /// <summary>
        /// Fallback reader that takes only the first Win32_Battery instance and writes its percent,
        /// text and warning into the shared result. With no instance, the result comes back
        /// unchanged, and fullTime always keeps whatever the previous call left.
        /// </summary>
        private static BatteryResult GetTheBattery()
        {
            using System.Management.ManagementClass managementClass = new System.Management.ManagementClass("Win32_Battery");
            using System.Management.ManagementObjectCollection instances = managementClass.GetInstances();
            foreach (System.Management.ManagementObject item in instances)
            {
                int BatteryStatus = int.Parse(item.Properties["BatteryStatus"].Value.ToString());
                // 3 is fully charged, which is on AC and not charging: entry 3 is the on-battery text.
                String BatteryStatusStr = PowerState.BatteryStatusStr[BatteryStatus == 3 ? 2 : BatteryStatus];
                int EstimatedChargeRemaining =
                    int.Parse(item.Properties["EstimatedChargeRemaining"].Value.ToString());
                TheBatteryResult.percent = EstimatedChargeRemaining;
                TheBatteryResult.state = BatteryStatusStr;
                TheBatteryResult.warning = BatteryStatusColor[BatteryStatus];
                break;
            }
            return TheBatteryResult;
        }

        public static BatteryResult GetThePowerStatus()
        {
            if (TheBatteryResult == null)
            {
                TheBatteryResult = new BatteryResult();
            }

            // Unmanaged buffer sized to the struct; the finally block frees it even if the native
            // call or the copy throws.
            IntPtr ptrBatteryInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(SYSTEM_BATTERY_STATE)));
            SYSTEM_BATTERY_STATE theBatteryInfo;
            try
            {
                CallNtPowerInformation(5, IntPtr.Zero, 0, ptrBatteryInfo, Marshal.SizeOf(typeof(SYSTEM_BATTERY_STATE)));
                theBatteryInfo =
                    (SYSTEM_BATTERY_STATE)Marshal.PtrToStructure(ptrBatteryInfo, typeof(SYSTEM_BATTERY_STATE));
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptrBatteryInfo);
            }
            // A zero maximum capacity would make the division impossible, so the WMI path is used
            // instead.
            if (theBatteryInfo.MaxCapacity != 0)
            {
                // Integer percent, truncated: for example, remaining 30000 of max 50000 gives
                // 3000000 / 50000 = 60.
                TheBatteryResult.percent = (int)(100 * theBatteryInfo.RemainingCapacity / theBatteryInfo.MaxCapacity);
            }
            else
            {
                return GetTheBattery();
            }

            int percentType = 0;
            // On battery the index follows the charge: below 33 gives 5, 33 to 65 gives 4, and 66
            // or more gives 3. For example, 40 percent picks index 4, which is a warning text.
            if (theBatteryInfo.AcOnLine == 0)
            {
                if (TheBatteryResult.percent < 33)
                {
                    // 电量低
                    percentType = 5;
                }
                else if (TheBatteryResult.percent < 66)
                {
                    // 电量正常偏低
                    percentType = 4;
                }
                else
                {
                    // 电量足够
                    percentType = 3;
                }
                TheBatteryResult.fullTime = null;
                RatePe.Clear();
                LastFullTime = 0;
            }
            else if (theBatteryInfo.Rate > 0)
            {
                // 正在充电
                percentType = 6;
                // A positive rate while on AC counts as charging, which is index 6, with no
                // full-charge note.
                TheBatteryResult.fullTime = null;
            }
            else
            {
                RatePe.Clear();
                LastFullTime = 0;
                // 已接通电源
                percentType = 2;

                // On AC and not charging gives index 2, and the full note is set only when
                // remaining equals maximum exactly.
                if (theBatteryInfo.MaxCapacity == theBatteryInfo.RemainingCapacity)
                {
                    TheBatteryResult.fullTime = "已充满";
                }
                else
                {
                    TheBatteryResult.fullTime = null;
                }
            }

            // Text and warning both come from the same index, so the two arrays must stay aligned
            // entry for entry.
            TheBatteryResult.state = BatteryStatusStr[percentType];
            TheBatteryResult.warning = BatteryStatusColor[percentType];
            return TheBatteryResult;
        }
    }
}
