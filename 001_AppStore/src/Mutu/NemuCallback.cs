/*
 * Declares the signatures of the callbacks the emulator library calls, and the table of function
 * pointers handed to it. Each delegate uses the C calling convention, so a function pointer made
 * from it matches how the native side calls. NemuCallback holds only raw pointers in a fixed field
 * order. Callers fill each slot with a pointer made from one of these delegates before passing the
 * table over.
 */
using System;
using System.Runtime.InteropServices;

namespace AppStore.Mutu
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void PlayerLaunchProgressCallback(int index, int progress);
    /// <summary>
    /// errorMsg and the other IntPtr text parameters point to native memory. The handler must read
    /// the string itself, for example with one of the Marshal.PtrToString methods.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void PlayerLaunchCallback(int index, int errorCode, IntPtr errorMsg);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void PlayerShutdownCallback(int index);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void PlayerCrashCallback(int index);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AppLaunchCallback(int index, IntPtr packageName);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AppCloseCallback(int index, IntPtr packageName);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AppInstallProgressCallback(int index, IntPtr packageName, int progress);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AppInstallCallback(int index, IntPtr packageName, int errorCode, IntPtr errorMsg);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AppUninstallCallback(int index, IntPtr packageName);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AppCrashCallback(int index, IntPtr packageName);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void GetAppStateCallback(int index, IntPtr packageName, IntPtr state);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void GetInstalledAppsCallback(int index, IntPtr activePackage, IntPtr installedApps);
    /// <summary>
    /// The native flag is one byte. I1 makes the runtime read a single byte instead of the default
    /// four-byte Windows BOOL.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void GetVtStateCallback(int index, [MarshalAs(UnmanagedType.I1)] bool enabled);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void PlayerCustomActionCallback(int index, IntPtr action);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void GetPlayerStateCallback(int index, IntPtr state);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void PlayerStatusChangedCallback(int index, int status);
    /// <summary>
    /// This has the same parameters as PlayerLaunchCallback, but NemuCallback has no slot for it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void NativePlayerLaunchCallback(int index, int errorCode, IntPtr errorMsg);

    /// <summary>
    /// The table of callback function pointers handed to the emulator library by registerCallback.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class NemuCallback
    {
        /// <summary>
        /// The library reads these fields by position. Sequential layout keeps them in declaration
        /// order, so reordering, adding or removing one shifts every later slot. Because
        /// NemuCallback is a class, the table is passed by reference when marshalled.
        /// </summary>
        private IntPtr playerLaunchProgress;
        private IntPtr playerLaunch;
        private IntPtr playerShutdown;
        private IntPtr playerCrash;
        private IntPtr appLaunch;
        private IntPtr appClose;
        private IntPtr appInstallProgress;
        private IntPtr appInstall;
        private IntPtr appUninstall;
        private IntPtr appCrash;
        private IntPtr getAppState;
        private IntPtr getInstalledApps;
        private IntPtr getVtState;
        private IntPtr playerCustomAction;
        private IntPtr getPlayerState;
        private IntPtr playerStatusChanged;

        /// <summary>
        /// A stored pointer does not keep its delegate alive. Whoever makes it, for example with
        /// Marshal.GetFunctionPointerForDelegate, must keep a reference to the delegate for as long
        /// as the library may call it. Slots that are never set stay IntPtr.Zero.
        /// </summary>
        public void SetPlayerLaunchProgressCallback(IntPtr callback) { playerLaunchProgress = callback; }
        public void SetPlayerLaunchCallback(IntPtr callback) { playerLaunch = callback; }
        public void SetPlayerShutdownCallback(IntPtr callback) { playerShutdown = callback; }
        public void SetPlayerCrashCallback(IntPtr callback) { playerCrash = callback; }
        public void SetAppLaunchCallback(IntPtr callback) { appLaunch = callback; }
        public void SetAppCloseCallback(IntPtr callback) { appClose = callback; }
        public void SetAppInstallProgressCallback(IntPtr callback) { appInstallProgress = callback; }
        public void SetAppInstallCallback(IntPtr callback) { appInstall = callback; }
        public void SetAppUninstallCallback(IntPtr callback) { appUninstall = callback; }
        public void SetAppCrashCallback(IntPtr callback) { appCrash = callback; }
        public void SetGetAppStateCallback(IntPtr callback) { getAppState = callback; }
        public void SetGetInstalledAppsCallback(IntPtr callback) { getInstalledApps = callback; }
        public void SetGetVtStateCallback(IntPtr callback) { getVtState = callback; }
        public void SetPlayerCustomActionCallback(IntPtr callback) { playerCustomAction = callback; }
        public void SetGetPlayerStateCallback(IntPtr callback) { getPlayerState = callback; }
        public void SetPlayerStatusChangedCallback(IntPtr callback) { playerStatusChanged = callback; }
    }
}
