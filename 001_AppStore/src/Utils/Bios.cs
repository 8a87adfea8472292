/*
 * Reads hardware facts through Win32 and WMI: process architecture, BIOS serial number, baseboard
 * product and computer model. It also keeps the system awake on request. CheckCurArch writes its
 * result into PubDef.ARM and PubDef.MumeEnabel, and Model caches the baseboard product after the
 * first read. The model checks decide from a substring of Win32_ComputerSystem.Model or a leading
 * "G" in the baseboard product.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Management;
using System.Runtime.InteropServices.ComTypes;

namespace AppStore.Utils
{
    internal class Bios
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool IsWow64Process2(IntPtr hProcess, out ushort processMachine, out ushort nativeMachine);

        /// <summary>
        /// Machine value that IsWow64Process2 reports for an ARM64 host.
        /// </summary>
        private const ushort IMAGE_FILE_MACHINE_ARM64 = 0xAA64;
        // 获取进程的操作系统架构  
        static string GetProcessArchitecture(IntPtr hProcess)
        {
            ushort processMachine, nativeMachine;
            // Only the native machine is compared, so an x64 or x86 process emulated on ARM64
            // still reports "ARM64". Any other host gives "x64", and "x86" comes back only when
            // the call returns false.
            if (IsWow64Process2(hProcess, out processMachine, out nativeMachine))
            {
                // 比较 processMachine 和 nativeMachine 来确定架构  
                if (nativeMachine == IMAGE_FILE_MACHINE_ARM64)
                {
                    // 原生机器架构是 ARM64  
                    return "ARM64";
                }
                else
                {
                    return "x64";
                }
            }
            else
            {
                return "x86";
            }
        }

        public static void CheckCurArch()
        {
            // If anything here throws, for example when IsWow64Process2 is missing from kernel32,
            // both flags keep their previous values and only a console line is written.
            try
            {
                // 获取当前进程的句柄  
                var hProcess = Process.GetCurrentProcess().Handle;

                // 获取进程的操作系统架构  
                string architecture = GetProcessArchitecture(hProcess);
                Files.Log("GetProcessArchitecture===" + architecture);
                if (architecture.Equals("ARM") || architecture.Equals("ARM64"))
                {
                    PubDef.ARM = true;
                    PubDef.MumeEnabel = false;
                }
                else
                {
                    PubDef.ARM = false;
                    PubDef.MumeEnabel = true;
                }
            }
            catch (Exception ex)
            {
                // 处理可能的异常
                Console.WriteLine("Error reading registry: " + ex.Message);
            }
        }


        /// <summary>
        /// Rejects null or blank text, anything shorter than 10 characters and the common
        /// placeholder texts, compared in lower case. For example, "Serial Number" and "ABC123"
        /// both fail.
        /// </summary>
        public static bool CheckSerialNumber(string sn)
        {
            if (string.IsNullOrEmpty(sn) || string.IsNullOrWhiteSpace(sn)) { return false; };
            string lsn = sn.ToLower();
            if (lsn.Length < 10 || lsn.Equals("system serial number") || lsn.Equals("systemserialnumber") || lsn.Equals("serial number") || lsn.Equals("serialnumber"))
            {
                return false;
            }
            return true;
        }
        public static string GetSerialNumber()
        {
            string serialNumber = "";
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_BIOS");
            using ManagementObjectCollection bioses = searcher.Get();
            // With several BIOS instances the last one that has a value wins; an instance that
            // throws is skipped.
            foreach (ManagementObject mo in bioses)
            {
                try
                {
                    if (mo.GetPropertyValue("SerialNumber") != null)
                    {
                        serialNumber = mo["SerialNumber"].ToString();
                    }
                }
                catch (Exception ex)
                {
                }
            }
            if (CheckSerialNumber(serialNumber))
            {
                return serialNumber;
            }
            // Tried only when the first value fails the check. Any error is swallowed, and the
            // result is returned even if it still fails CheckSerialNumber, so callers may get ""
            // or a placeholder.
            try
            {
                using ManagementObjectSearcher searcher64 = new ManagementObjectSearcher("select * from Win64_BIOS");
                using ManagementObjectCollection bioses64 = searcher64.Get();
                foreach (ManagementObject mo64 in bioses64)
                {
                    try
                    {
                        if (mo64.GetPropertyValue("SerialNumber") != null)
                        {
                            serialNumber = mo64["SerialNumber"].ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch { }

            return serialNumber;
        }

        static string model;
        /// <summary>
        /// 机种信息
        /// </summary>
        public static string Model
        {
            // "" from a failed lookup is non-null and gets cached, so WMI is queried at most once
            // unless the setter assigns null.
            get {
                if (model == null)
                {
                    model = GetBaseModal();
                }
                return model; }
            set { model = value; }
        }
        /// <summary>
        /// 获取主板的产品名称
        /// </summary>
        /// <returns></returns>
        public static string GetBaseModal()
        {
            // 1. 使用WMI获取系统信息  
            try
            {
                // Returns the first baseboard's Product; a null Product or a WMI error lands in
                // the catch and gives "".
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Product FROM Win32_BaseBoard");
                foreach (ManagementObject obj in searcher.Get())
                {
                    return obj["Product"].ToString();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("获取主板产品名称时发生错误: " + ex.Message);
            }
            return "";
        }

        // 强制结束系统唤醒表示
        const uint ES_SYSTEM_REQUIRED = 0x00000001u;
        const uint ES_DISPLAY_REQUIRED = 0x00000002;
        const uint ES_CONTINUOUS = 0x80000000;


        [DllImport("kernel32.dll")]
        static extern uint SetThreadExecutionState(uint Flags);

        /// <summary>
        /// false:Adol本地标识文件
        /// </summary>
        /// <returns></returns>
        private static bool CheckIsDorsalinByResForDebug()
        {
            return ResUtils.GetDorsalinIf();
        }

        private static bool CheckIsRogByResForDebug()
        {
            return ResUtils.GetRogIf();
        }

        /// <summary>
        /// Uses the WMI model check; the ResUtils readers above are separate methods.
        /// </summary>
        public static bool CheckIsDorsalin()
        {
            // 返回Model结果
            return CheckIsDorsalinByModel();
        }
        public static bool CheckIsRog()
        {
            return CheckIsRogByModel();
        }

        private static bool CheckIsRogByModel()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Product FROM Win32_BaseBoard");
            // Any baseboard whose Product starts with a capital "G" counts, case-sensitively. WMI
            // errors here aren't caught and reach the caller.
            foreach (ManagementObject obj in searcher.Get())
            {
                // 判断是否为rog
                if (obj["Product"].ToString().Length > 0 && (obj["Product"].ToString().StartsWith("G")))
                    return true;

            }
            return false;
        }

        /// <summary>
        /// adol机型
        /// </summary>
        /// <returns></returns>
        private static bool CheckIsDorsalinByModel()
        {
            // 1. 使用WMI获取系统信息  
            ManagementClass computerSys = new ManagementClass("Win32_ComputerSystem");

            // 2. 查询模型信息  
            foreach (ManagementObject mo in computerSys.GetInstances())
            {
                // The first Win32_ComputerSystem instance alone decides. The match is a
                // case-insensitive "dorsalin" substring.
                string model = mo["Model"].ToString();



                // An empty model returns false at once without checking further instances; no
                // instances at all also gives false.
                if (string.IsNullOrEmpty(model)) return false;

                return model.ToLower().Contains("dorsalin");




            }

            return false;
        }


        /// <summary>
        /// Passing true sets system and display required without ES_CONTINUOUS, which resets the
        /// idle timers once rather than holding them; passing false does nothing.
        /// </summary>
        public static void SleepControl(bool isSleep)
        {
            if (isSleep)
            {
                // 防止计算机进入休眠状态，包括睡眠、休眠和锁屏  
                SetThreadExecutionState(ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
            }
        }


    }

}
