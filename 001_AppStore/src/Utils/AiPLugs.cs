/*
 * Launches the bundled helper in the "adolaiassist" folder beside the running assembly. It passes
 * the device, login token, theme color, model check and a set id as encoded JSON on the helper's
 * command line. Calls within five seconds of the last one are ignored, and a launch failure is
 * logged and shown as a toast.
 */
using AppStore;
using AppStore.NetWork;
using AppStore.Utils;
using AppStore.WinPage.UserInformation;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace AppStore.Utils
{
    internal class AiPLugs
    {
        /// <summary>
        /// Tick 0 lets the first call pass the five-second check.
        /// </summary>
        static DateTime LastClick = new System.DateTime(0);



        public static void StartAiPlus()
        {
            //防重复点击
            if (LastClick.AddSeconds(5) > DateTime.Now) { return; };
            // Set before launching, so a failed start still blocks retries for five seconds.
            LastClick = DateTime.Now;

            AiArg aiArg = new AiArg()
            {
                tk = "none",
                cdd = SettingUtils.TheSettings.Device,
            };
            if (PubDef.ARM)
            {
                // ARM shifts the set id by 3; for example, THESET 1 gives sid 4.
                aiArg.sid = 3 + PubDef.THESET;
            }
            else
            {
                aiArg.sid = PubDef.THESET;
            }

            aiArg.isDorsalin = Bios.CheckIsDorsalin();
            aiArg.color = PubDef.CORLOR_SET;
            // tk stays "none" when nobody is logged in.
            if (UserUtils.UserInfo != null)
            { aiArg.tk = UserUtils.UserInfo.userToken; };


            // The encoded payload is appended straight after the "dorsalin" prefix, with no separator.
            string content = Strings.Encode(NetWorks.ObjectToJson(aiArg));
            string exeFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            Files.Log("AI path===" + exeFolderPath);

            Files.Log("AI resStr length===" + content.Length);

            // 构建命令行参数
            // dorsalin
            string arguments = "dorsalin" + content;
            try
            {
                // 启动目标程序并传递命令行参数
                Process.Start(exeFolderPath + "/adolaiassist/豆叮AI助手.exe", arguments);
            }
            catch (Exception e)
            {
                Files.Log("AI path===" + e.Message);

                AppStore.Utils.MessageUtils.ShowToast(e.Message, false);
            }
        }
    }
}
