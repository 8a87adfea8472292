/*
 * Connects the app to the emulator's native API through NemuApi. Init opens a log file named by
 * date and starts the library from the emulator folder. It then wraps each registered static
 * handler in a delegate, turns that into a native function pointer and stores it in a
 * NemuCallback. Last, it registers that table and connects to and launches instance 0. The
 * handlers only write to the console. Every delegate and its pointer stay in static fields for the
 * life of the process, and IsIntalled looks for the manager executable in the same folder tree
 * that Init uses.
 */
using AppStore.Utils;
using AppStore.Mutu;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace AppStore.Nemu
{
    class NemuPlugs
    {
        /// <summary>
        /// The callback table passed to NemuApi.registerCallback; it is null until Init runs.
        /// </summary>
        public static NemuCallback TheNemuCallback = null;
        /// <summary>
        /// Each registered handler has a pair of fields: the private delegate keeps the managed
        /// object reachable, and the public IntPtr is the pointer made from it.
        /// Marshal.GetFunctionPointerForDelegate does not keep the delegate alive, so if the field
        /// were dropped, the garbage collector could free the delegate and a later native call
        /// through the pointer would fail.
        /// </summary>
        private static PlayerLaunchProgressCallback PlayerLaunchProgressCall;
        /// <summary>
        /// Valid only while PlayerLaunchProgressCall holds its delegate; the other IntPtr fields
        /// follow the same rule for their own delegates.
        /// </summary>
        public static IntPtr PlayerLaunchProgressDelegate;

        private static PlayerLaunchCallback PlayerLaunchCall;
        public static IntPtr PlayerLaunchCallbackDelegate;

        private static PlayerShutdownCallback PlayerShutdownCall;
        public static IntPtr PlayerShutdownCallbackDelegate;

        private static PlayerCrashCallback PlayerCrashCall;
        public static IntPtr PlayerCrashCallbackDelegate;

        private static AppLaunchCallback AppLaunchCall;
        public static IntPtr AppLaunchCallbackDelegate;

        private static AppCloseCallback AppCloseCall;
        public static IntPtr AppCloseCallbackDelegate;

        private static AppInstallProgressCallback AppInstallProgressCall;
        public static IntPtr AppInstallProgressCallbackDelegate;

        private static AppInstallCallback AppInstallCall;
        public static IntPtr AppInstallCallbackDelegate;

        private static AppUninstallCallback AppUninstallCall;
        public static IntPtr AppUninstallCallbackDelegate;

        private static AppCrashCallback AppCrashCall;
        public static IntPtr AppCrashCallbackDelegate;

        private static GetAppStateCallback GetAppStateCall;
        public static IntPtr GetAppStateCallbackDelegate;

        private static GetInstalledAppsCallback GetInstalledAppsCall;
        public static IntPtr GetInstalledAppsCallbackDelegate;

        private static GetVtStateCallback GetVtStateCall;
        public static IntPtr GetVtStateCallbackDelegate;

        private static PlayerCustomActionCallback PlayerCustomActionCall;
        public static IntPtr PlayerCustomActionCallbackDelegate;

        private static GetPlayerStateCallback GetPlayerStateCall;
        public static IntPtr GetPlayerStateCallbackDelegate;

        private static PlayerStatusChangedCallback PlayerStatusChangedCall;
        public static IntPtr PlayerStatusChangedCallbackDelegate;

        private static NativePlayerLaunchCallback NativePlayerLaunchCall;
        public static IntPtr NativePlayerLaunchCallbackDelegate;

        /// <summary>
        /// True only when the manager executable exists under the "real\shell" subfolder of the
        /// configured emulator directory.
        /// </summary>
        public static bool IsIntalled()
        {
            return System.IO.File.Exists(Files.FILE_NEMU_APP_DIR_PATH + "\\real\\shell\\MuMuManager.exe");
        }

        /// <summary>
        /// 启动进度回调
        /// </summary>
        /// <param name="index">实例索引</param>
        /// <param name="progress">启动进度</param>
        public static void PlayerLaunchProgressCallback(int index, int progress)
        {
            // Called from native code through the pointer Init registers; the progress is only
            // logged, so nothing in the UI follows it.
            Console.WriteLine("PlayerLaunchProgressCallback progress" + progress);
        }
        /// <summary>
        /// 启动回调
        /// </summary>
        /// <param name="index">实例索引</param>
        /// <param name="errorCode">错误代码</param>
        /// <param name="errorMsg">错误详情</param>
        public static void PlayerLaunchCallback(int index, int errorCode, IntPtr errorMsg)
        {
            // Only index and errorCode are written; errorMsg stays an unread native pointer.
            Console.WriteLine("PlayerLaunchCallback =="+ index + "=errorCode=" + errorCode);
        }
        /// <summary>
        /// 执行关闭后的回调
        /// </summary>
        /// <param name="index">实例索引</param>
        public static void PlayerShutdownCallback(int index)
        {
            // Only logged; nothing in this class records that the instance has shut down.
            Console.WriteLine("PlayerShutdownCallback =="  + index);
        }
        /// <summary>
        /// 无头模式崩溃回调
        /// </summary>
        /// <param name="index">实例索引</param>
        public static void PlayerHeadlessCrashCallback(int index)
        {
            Console.WriteLine("PlayerHeadlessCrashCallback =="+ index );
        }
        /// <summary>
        /// 实例进程崩溃回调
        /// </summary>
        /// <param name="index">实例索引</param>
        public static void PlayerCrashCallback(int index)
        {
            // This is the crash handler Init registers, and it only logs the index.
            Console.WriteLine("PlayerCrashCallback index==" + index );
        }

        /// <summary>
        /// app被启动回调
        /// </summary>
        /// <param name="index">实例序号</param>
        /// <param name="packageName">app包名</param>
        public static void AppLaunchCallback(int index, IntPtr packageName)
        {
            Console.WriteLine("AppLaunchCallback packageName==");
        }
        /// <summary>
        /// app被关闭回调
        /// </summary>
        /// <param name="index">实例序号</param>
        /// <param name="packageName">app包名</param>
        public static void AppCloseCallback(int index, IntPtr packageName)
        {
            Console.WriteLine("AppCloseCallback packageName==" );
        }
        /// <summary>
        /// 安装进度回调
        /// </summary>
        /// <param name="index">实例序号</param>
        /// <param name="packageName">App包名</param>
        /// <param name="progress">安装进度</param>
        public static void AppInstallProgressCallback(int index, IntPtr packageName, int progress)
        {
            // Only progress is written; packageName is not converted from its native pointer.
            Console.WriteLine("AppInstallProgressCallback packageName==progress==" + progress );
        }
        /// <summary>
        /// 安装完成回调
        /// </summary>
        /// <param name="index">实例序号</param>
        /// <param name="packageName">App包名</param>
        /// <param name="errorCode">错误代码</param>
        /// <param name="errorMsg">错误详情</param>
        public static void AppInstallCallback(int index, IntPtr packageName, int errorCode, IntPtr errorMsg)
        {
            Console.WriteLine("AppInstallCallback packageName===errorCode==" + errorCode + "=errorMsg==" + errorMsg);
        }
        /// <summary>
        /// app被卸载回调
        /// </summary>
        /// <param name="index">实例序号</param>
        /// <param name="packageName">app包名</param>
        public static void AppUninstallCallback(int index, IntPtr packageName)
        {
            Console.WriteLine("AppUninstallCallback packageName==");
        }
        /// <summary>
        /// app崩溃回调
        /// </summary>
        /// <param name="index">实例序号</param>
        /// <param name="packageName">app包名</param>
        public static void AppCrashCallback(int index, IntPtr packageName)
        {
            Console.WriteLine("AppCrashCallback packageName==");
        }
        /// <summary>
        /// 获取App状态回调
        /// </summary>
        /// <param name="index">实例序号</param>
        /// <param name="packageName">app包名</param>
        /// <param name="state">app状态</param>
        public static void GetAppStateCallback(int index, IntPtr packageName, IntPtr state)
        {
            Console.WriteLine("GetAppStateCallback packageName==state==" + state);
        }
        /// <summary>
        /// 获取app列表回调
        /// </summary>
        /// <param name="index">实例序号</param>
        /// <param name="activePackage">当前app包名</param>
        /// <param name="installedApps">app包名列表</param>
        public static void GetInstalledAppsCallback(int index, IntPtr activePackage, IntPtr installedApps)
        {
            Console.WriteLine("GetInstalledAppsCallback activePackage==" + activePackage);
            Console.WriteLine("GetInstalledAppsCallback installedApps==" + installedApps);
        }
        /// <summary>
        /// Vt 状态查询回调
        /// </summary>
        /// <param name="index">实例序号</param>
        /// <param name="enabled">VT是否开启：开启true，关闭false</param>
        public static void GetVtStateCallback(int index, bool enabled)
        {
            Console.WriteLine("GetVtStateCallback enabled==" + enabled);
        }

        /// <summary>
        /// 项目侧自定义动作返回
        /// </summary>
        /// <param name="index">实例序号</param>
        /// <param name="action">自定义动作</param>
        public static void PlayerCustomActionCallback(int index, IntPtr action)
        {
            Console.WriteLine("PlayerCustomActionCallback action==");
        }
        /// <summary>
        /// 获取实例信息回调
        /// </summary>
        /// <param name="index">实例序号</param>
        /// <param name="state">实例信息</param>
        public static void GetPlayerStateCallback(int index, IntPtr state)
        {
            Console.WriteLine("GetPlayerStateCallback state==" );
        }
        /// <summary>
        /// <para>模拟器View状态变化回调</para>
        /// </summary>
        /// <param name="index">实例序号</param>
        /// <param name="status">回调状态</param>
        public static void PlayerStatusChangedCallback(int index, int status)
        {
            // status is logged as its raw integer, and no meaning is mapped onto its values here.
            Console.WriteLine("PlayerStatusChangedCallback status==" + status);
        }
        public void NativePlayerLaunchCallback(int index, int errorCode, IntPtr errorMsg)
        {
        }
        public static void Init()
        {
            // The file name is the log folder plus a yyyyMMdd stamp and .txt, so each calendar day
            // gets one name. DateTime.Now is read only once, so a run that passes midnight keeps
            // the name of the day it started. This call comes before every other NemuApi call.
            NemuApi.initLogFile(Files.FILE_NEMU_LOG_DIR_PATH + "\\" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            // The library starts from the "real" subfolder, the same folder under which IsIntalled
            // looks for the manager executable.
            NemuApi.init(Files.FILE_NEMU_APP_DIR_PATH + "\\real");
            // A new table is created here, and each Set call below fills one of its slots with a
            // function pointer.
            TheNemuCallback = new NemuCallback();
            // Each handler goes through the same three steps: build the delegate and keep it in
            // its static field, take its native pointer from that field, then store the pointer in
            // the table. Taking the pointer from the field-held delegate ties the pointer's
            // lifetime to that field.
            PlayerLaunchProgressCall = new PlayerLaunchProgressCallback(PlayerLaunchProgressCallback);
            PlayerLaunchProgressDelegate = Marshal.GetFunctionPointerForDelegate(PlayerLaunchProgressCall);
            TheNemuCallback.SetPlayerLaunchProgressCallback(PlayerLaunchProgressDelegate);
            PlayerLaunchCall = new PlayerLaunchCallback(PlayerLaunchCallback);
            PlayerLaunchCallbackDelegate = Marshal.GetFunctionPointerForDelegate(PlayerLaunchCall);
            TheNemuCallback.SetPlayerLaunchCallback(PlayerLaunchCallbackDelegate);
            PlayerShutdownCall = new PlayerShutdownCallback(PlayerShutdownCallback);
            PlayerShutdownCallbackDelegate = Marshal.GetFunctionPointerForDelegate(PlayerShutdownCall);
            TheNemuCallback.SetPlayerShutdownCallback(PlayerShutdownCallbackDelegate);
            PlayerCrashCall = new PlayerCrashCallback(PlayerCrashCallback);
            PlayerCrashCallbackDelegate = Marshal.GetFunctionPointerForDelegate(PlayerCrashCall);
            TheNemuCallback.SetPlayerCrashCallback(PlayerCrashCallbackDelegate);
            AppLaunchCall = new AppLaunchCallback(AppLaunchCallback);
            AppLaunchCallbackDelegate = Marshal.GetFunctionPointerForDelegate(AppLaunchCall);
            TheNemuCallback.SetAppLaunchCallback(AppLaunchCallbackDelegate);
            AppCloseCall = new AppCloseCallback(AppCloseCallback);
            AppCloseCallbackDelegate = Marshal.GetFunctionPointerForDelegate(AppCloseCall);
            TheNemuCallback.SetAppCloseCallback(AppCloseCallbackDelegate);
            AppInstallProgressCall = new AppInstallProgressCallback(AppInstallProgressCallback);
            AppInstallProgressCallbackDelegate = Marshal.GetFunctionPointerForDelegate(AppInstallProgressCall);
            TheNemuCallback.SetAppInstallProgressCallback(AppInstallProgressCallbackDelegate);
            AppInstallCall = new AppInstallCallback(AppInstallCallback);
            AppInstallCallbackDelegate = Marshal.GetFunctionPointerForDelegate(AppInstallCall);
            TheNemuCallback.SetAppInstallCallback(AppInstallCallbackDelegate);
            AppUninstallCall = new AppUninstallCallback(AppUninstallCallback);
            AppUninstallCallbackDelegate = Marshal.GetFunctionPointerForDelegate(AppUninstallCall);
            TheNemuCallback.SetAppUninstallCallback(AppUninstallCallbackDelegate);
            AppCrashCall = new AppCrashCallback(AppCrashCallback);
            AppCrashCallbackDelegate = Marshal.GetFunctionPointerForDelegate(AppCrashCall);
            TheNemuCallback.SetAppCrashCallback(AppCrashCallbackDelegate);
            GetAppStateCall = new GetAppStateCallback(GetAppStateCallback);
            GetAppStateCallbackDelegate = Marshal.GetFunctionPointerForDelegate(GetAppStateCall);
            TheNemuCallback.SetGetAppStateCallback(GetAppStateCallbackDelegate);
            GetInstalledAppsCall = new GetInstalledAppsCallback(GetInstalledAppsCallback);
            GetInstalledAppsCallbackDelegate = Marshal.GetFunctionPointerForDelegate(GetInstalledAppsCall);
            TheNemuCallback.SetGetInstalledAppsCallback(GetInstalledAppsCallbackDelegate);
            GetVtStateCall = new GetVtStateCallback(GetVtStateCallback);
            GetVtStateCallbackDelegate = Marshal.GetFunctionPointerForDelegate(GetVtStateCall);
            TheNemuCallback.SetGetVtStateCallback(GetVtStateCallbackDelegate);
            PlayerCustomActionCall = new PlayerCustomActionCallback(PlayerCustomActionCallback);
            PlayerCustomActionCallbackDelegate = Marshal.GetFunctionPointerForDelegate(PlayerCustomActionCall);
            TheNemuCallback.SetPlayerCustomActionCallback(PlayerCustomActionCallbackDelegate);
            GetPlayerStateCall = new GetPlayerStateCallback(GetPlayerStateCallback);
            GetPlayerStateCallbackDelegate = Marshal.GetFunctionPointerForDelegate(GetPlayerStateCall);
            TheNemuCallback.SetGetPlayerStateCallback(GetPlayerStateCallbackDelegate);
            PlayerStatusChangedCall = new PlayerStatusChangedCallback(PlayerStatusChangedCallback);
            PlayerStatusChangedCallbackDelegate = Marshal.GetFunctionPointerForDelegate(PlayerStatusChangedCall);
            TheNemuCallback.SetPlayerStatusChangedCallback(PlayerStatusChangedCallbackDelegate);
            // Registration follows every Set call, so the table is complete when NemuApi receives
            // it.
            NemuApi.registerCallback(TheNemuCallback);
            // Index 0 is the same kind of instance index that the handlers receive. The result is
            // only logged, so launchPlayer runs whatever connectPlayer returned.
            int connectPlayer = NemuApi.connectPlayer(0);
            Console.WriteLine("connectPlayer===="+connectPlayer);

            // Like the connect result, this code is only logged; launch progress and outcome can
            // come back through the handlers registered above.
            int launchPlayer = NemuApi.launchPlayer(0);
            Console.WriteLine("===launchPlayer==" + launchPlayer);
            // A background thread, so it ends with the process when the UI exits.
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(25000);

                }
            })
            { IsBackground = true }.Start();


        }
    }
}
