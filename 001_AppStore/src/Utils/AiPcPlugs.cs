/*
 * Decides whether the entry shows, and launches either the installed app or its installer. The
 * install path is a registry value under HKLM. The device-list flag comes from a server check on
 * Bios.Model and is cached in application settings for a day. StartPCAI runs an installed app with
 * a DES-encoded, MD5-signed JSON payload of user, device and rights, then starts repair.exe;
 * without the app it runs the bundled installer.
 */
using AppStore.NetWork;
using AppStore.WinPage;
using AppStore.WinPage.UserInformation;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace AppStore.Utils
{
    internal class AiPcPlugs
    {

        public static readonly string kk = "YOUR_KEY_HERE";
        private static string appPath;
        public static string AppPath
        {
            // Returns the "StartupPath" registry value, or "" when the key is absent or the value
            // isn't a string. The key is opened and read on every access.
            get
            {
                if (appPath == null)
                {
                    using Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ZHIPU\AIPC");
                    Files.Log("RegistryKey====" + key?.ToString());
                    if (key != null)
                    {
                        // 获取键值
                        object installPathObj = key.GetValue("StartupPath");
                        Files.Log("RegistryKey value====" + installPathObj);
                        return installPathObj as string ?? "";

                    }
                    else
                    {
                        Files.Log("RegistryKey====key == null");

                    }
                    return "";
                }
                return appPath;
            }
        }
        static bool CheckAppInstall()
        {
            if (String.IsNullOrEmpty(AppPath)) { return false; }
            Files.Log("RegistryKey File.Exists====" + File.Exists(AppPath));
            return File.Exists(AppPath);
        }

        private static bool deviceInListSet = false;
        private static bool deviceInList = false;

        [DataContract]
        private class AiPcSet
        {
            [DataMember(Name = "DeviceInList")]
            public bool DeviceInList;
            [DataMember(Name = "Date")]
            public long Date;
        }
        /// <summary>
        /// Trusts the settings cache only when the entry is under a day old and says listed. A
        /// cached false, a stale entry or an unreadable setting goes to the server.
        /// </summary>
        private static bool GetCheckDeviceInList()
        {
            AiPcSet aiPcSet = null;
            try
            {
                string aiPcSetStr = Properties.Settings.Default.AiPcSet;
                if (aiPcSetStr != null)
                {
                    aiPcSet = (AiPcSet)NetWorks.JsonToObject(aiPcSetStr, new AiPcSet());
                    if (aiPcSet != null)
                    {
                        // Date holds ticks. For example, an entry saved at 10:00 yesterday and
                        // checked at 09:00 today faces a cutoff of 09:00 yesterday, so it is still
                        // fresh.
                        if (DateTime.Now.AddDays(-1) < new DateTime(aiPcSet.Date))
                        {
                            if (aiPcSet.DeviceInList)
                            { return true; }
                        }

                    }
                }
            }
            catch
            {
            }
            bool check = false;
            int res = UserNet.CheckDeviceInList(Bios.Model);
            // A result of 2 reuses the cached flag when one was read, even a stale one; any other
            // result counts as listed only when it is 1.
            if (res == 2 && aiPcSet != null)
            {
                check = aiPcSet.DeviceInList;
            }
            else
            {
                check = res == 1;
            }
            // Saved on a background thread with the current time, so the caller doesn't wait; this
            // also renews the date of a reused flag.
            new Thread(() =>
            {

                string aiPcSetStr = NetWorks.ObjectToJson(new AiPcSet()
                {
                    Date = DateTime.Now.Ticks,
                    DeviceInList = check,
                });
                Properties.Settings.Default.AiPcSet = aiPcSetStr;
                Properties.Settings.Default.Save();
            })
            { IsBackground = true }.Start();
            return check;
        }
        public static bool DeviceInList
        {
            get
            {
                // Checked once on the first read. The setter leaves the flag alone, so a value set
                // before that read is replaced by the check.
                if (!deviceInListSet)
                {
                    deviceInList = GetCheckDeviceInList();
                    deviceInListSet = true;
                }
                return deviceInList;
            }
            set { deviceInList = value; }
        }

        public static bool CheckAiPcShow()
        {
            if (PubDef.THESET == 3) { return false; }
            // An installed app shows the entry and, by short-circuit, skips the device check and
            // its server call.
            return CheckAppInstall() || DeviceInList;
        }

        [DataContract]
        public class RightInfo
        {
            [DataMember(Name = "count")]
            public long count;
            [DataMember(Name = "price")]
            public long price;
        }

        [DataContract]
        public class DataInfo
        {
            [DataMember(Name = "user_id")]
            public string user_id;
            [DataMember(Name = "device_id")]
            public string device_id;
            [DataMember(Name = "user_rights")]
            public string user_rights;
        }



        /// <summary>
        /// Needs UserUtils.UserInfo set, because userId is read without a null check. The key is
        /// the MD5 of the timestamp plus a fixed salt. The JSON holds the AES-encrypted user id
        /// (with a "U" prefix), the AES-encrypted device id and the rights as a nested JSON string;
        /// it is DES-encoded with the key and signed with the MD5 of the ciphertext plus the key.
        /// </summary>
        private static bool StartPCAIReal()
        {
            // 获取时间戳
            string timeStamp = Strings.GetCurDateTime();

            string key = NetWorks.MD5(timeStamp + "YOUR_SIGN_SALT");


            RightInfo rightInfo = new RightInfo()
            {
                count = 1000,
                price = 99999
            };



            string reqstr = NetWorks.ObjectToJson(new DataInfo()
            {
                user_id = Strings.AESEncryptedString("U" + UserUtils.UserInfo.userId.ToString()),
                device_id = Strings.AESEncryptedString(AppStore.Utils.SettingUtils.TheSettings.Device),
                user_rights = NetWorks.ObjectToJson(rightInfo),
            });


            string encoded = Strings.DES_Encode(reqstr, key);

            string md5 = NetWorks.MD5(encoded + key);


            Process process = null;
            // A launch exception and a null Process both count as failure.
            try
            {
                // 启动目标程序并传递命令行参数
                process = Process.Start(AppPath,
                    "--start --params " + encoded + " --sign " + md5);
            }
            catch
            {
                return false;
            }
            return process != null;
        }


        /// <summary>
        /// Both bundled tools get PubDef.PcAiParams; a start error is only shown as a toast.
        /// </summary>
        public static void StartInstallSdk()
        {
            string exeFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            try
            {
                // 启动目标程序并传递命令行参数
                Process.Start(exeFolderPath + "/aipc-install/AIAssistantInstaller.exe", PubDef.PcAiParams);

            }
            catch (Exception e)
            {
                AppStore.Utils.MessageUtils.ShowToast(e.Message, false);
            }
        }


        public static void StartSdkUpp()
        {
            string exeFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            try
            {
                // 启动目标程序并传递命令行参数
                Process.Start(exeFolderPath + "/aipc-install/repair.exe", PubDef.PcAiParams);
            }
            catch (Exception e)
            {
                AppStore.Utils.MessageUtils.ShowToast(e.Message, false);
            }
        }


        public static void StartPCAI()
        {
            if (CheckAppInstall())
            {

                // repair.exe runs only after a successful launch; a failed one shows a toast and
                // starts nothing else.
                if (StartPCAIReal())
                {
                    StartSdkUpp();
                }
                else
                {

                    AppStore.Utils.MessageUtils.ShowToast("启动应用失败", false);
                }
            }
            else
            {
                StartInstallSdk();
            }
        }
    }
}
