/*
 * Declares P/Invoke bindings to the native MumuDll.dll library, which drives emulator players
 * picked by an integer index. The bindings cover setup and logging, the player lifecycle (connect,
 * launch, shutdown, create, copy, delete, backup, import), app install and launch, window control,
 * local and global settings, and a status callback. Most calls return an int status. Text comes
 * back through StringBuilder buffers that the caller sizes, through out parameters, or as raw
 * pointers. Three managed helpers turn the pointer-returning calls into strings, and each returns
 * null when the native side hands back a null pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using AppStore.Utils;

namespace AppStore.Mutu
{
    /// <summary>
    /// Holds only static members; every player-level call takes the same index, and index 0 is the
    /// player MumuTest drives.
    /// </summary>
    public class NemuApi
    {
        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr MarshalString(string str);

        [DllImport("kernel32")]
        private static extern int LocalFree(IntPtr hMem);

        /// <summary>
        /// The log path is marshalled as ANSI, so characters outside the system code page may not
        /// reach the native side intact, unlike init's root, which goes out as UTF-16.
        /// </summary>
        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void initLogFile(string path);

        /// <summary>
        /// The root is passed as a wide string (LPWStr), so any Unicode directory name survives the
        /// call.
        /// </summary>
        [DllImport("MumuDll.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void init([MarshalAs(UnmanagedType.LPWStr)] string root);

        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void uninit();

        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int connectPlayer(int index);

        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int disconnectPlayer(int index);

        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int launchPlayer(int index);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int launchPlayerWithParams(int index, string param);

        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int shutdownPlayer(int index);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int addPlayerCustomAction(int index, string action);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int removePlayerCustomAction(int index, string action);

        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int showPlayerWindow(int index);

        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int hidePlayerWindow(int index);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int launchApp(int index, string packageName);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int closeApp(int index, string packageName);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int installApp(int index, string packagePath);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int uninstallApp(int index, string packageName);

        /// <summary>
        /// MumuTest polls this once a second until it returns 3, and only then shows the window;
        /// the loop never ends if that value never appears.
        /// </summary>
        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getPlayerStatus(int index);

        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getPlayerState(int index);

        /// <summary>
        /// The native side writes the package name into the caller's StringBuilder, so size should
        /// not exceed that builder's capacity or the write can run past the buffer.
        /// </summary>
        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getCurrentRunningApp(int index, StringBuilder packageName, int size);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getAppState(int index, string packageName);

        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int checkVtEnabled(int index);

        /// <summary>
        /// A bool return is marshalled by default as a 4-byte Win32 BOOL, where any nonzero value
        /// reads as true.
        /// </summary>
        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool isHyperVEnabled();

        /// <summary>
        /// The marshalled function pointer is only valid while the delegate is alive, so the caller
        /// must keep a reference to callback until unregisterCallback runs, or the garbage
        /// collector may reclaim it while native code still calls it.
        /// </summary>
        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void registerCallback(NemuCallback callback);

        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void unregisterCallback();

        /// <summary>
        /// Two outputs: errorcode through the out parameter, and the message text written into
        /// errmsg, limited to bufsize.
        /// </summary>
        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getPlayerLastLaunchError(int index, out int errorcode, StringBuilder errmsg, int bufsize);

        /// <summary>
        /// Only an int comes back from this signature; MumuTest calls it and discards the result.
        /// </summary>
        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getInstalledApps(int index);

        /// <summary>
        /// The caller allocates indexs before the call; the native side fills it and reports in
        /// size how many entries it wrote, so read only that many entries.
        /// </summary>
        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getPlayerList([Out] int[] indexs, out int size);

        /// <summary>
        /// The new player's index comes back through the out parameter, separate from the int
        /// status. copyPlayer does the same, with copyIndex naming the source player.
        /// </summary>
        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int createPlayer(out int index);

        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int copyPlayer(out int index, int copyIndex);

        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int deletePlayer(int index);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int backupPlayer(int index, string path, int mode);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int importPlayer(int index, string path);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int createPlayerShortcut(int index, string name, string iconPath, string param);

        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int deletePlayerShortcut(int index);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int setPlayerWindowPos(int index, string rect);

        /// <summary>
        /// Like the other getters that take a buffer, value must have capacity for bufsize
        /// characters; the batch variants below write a JSON string into json the same way.
        /// </summary>
        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getPlayerLocalSetting(int index, string key, StringBuilder value, int bufsize);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int setPlayerLocalSetting(int index, string key, string value);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getPlayerGlobalSetting(string key, StringBuilder value, int bufsize);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int setPlayerGlobalSetting(string key, string value);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getPlayerLocalSettingForBatch(int index, string key, StringBuilder json, int bufsize);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int setPlayerLocalSettingForBatch(int index, string keyValues);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getPlayerGlobalSettingForBatch(string keys, StringBuilder json, int bufsize);

        [DllImport("MumuDll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int setPlayerGlobalSettingForBatch(string keyValues);

        /// <summary>
        /// These three return pointers into native memory. The wrappers below read from them but
        /// never free them, so the native side keeps ownership.
        /// </summary>
        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetCurrentRunningApp();

        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetInstallPackage();

        [DllImport("MumuDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetCurInstallPackage();

        /// <summary>
        /// Returns null for a null pointer; otherwise it decodes the bytes up to the first NUL with
        /// the system ANSI code page, not UTF-8.
        /// </summary>
        public static String GetManagedActivePackage()
        {
            var pkgPtr = GetCurrentRunningApp();
            if (pkgPtr == IntPtr.Zero)
                return null;
            return Marshal.PtrToStringAnsi(pkgPtr);
        }

        /// <summary>
        /// Precondition: ptr must be non-zero and point to a NUL-terminated byte string, because
        /// the scan reads until it finds a zero byte. Example: bytes 61 62 00 give len 2, two bytes
        /// are copied, and the UTF-8 decode yields "ab"; a leading 00 gives an empty string.
        /// </summary>
        public static String GetDecodedString(IntPtr ptr)
        {
            var len = 0;
            while (Marshal.ReadByte(ptr, len) != 0)
                len++;
            var buffer = new byte[len];
            Array.Clear(buffer, 0, buffer.Length);
            Marshal.Copy(ptr, buffer, 0, buffer.Length);
            return Encoding.GetEncoding("UTF-8").GetString(buffer);
        }

        /// <summary>
        /// This is the only wrapper that decodes as UTF-8, through GetDecodedString; the two
        /// sibling wrappers use ANSI.
        /// </summary>
        public static String GetManagedInstallPackage()
        {
            var pkgPtr = GetInstallPackage();
            if (pkgPtr == IntPtr.Zero)
                return null;
            return GetDecodedString(pkgPtr);
        }

        public static String GetManagedCurInstallPackage()
        {
            var pkgPtr = GetCurInstallPackage();
            if (pkgPtr == IntPtr.Zero)
                return null;
            return Marshal.PtrToStringAnsi(pkgPtr);
        }
    }
}
