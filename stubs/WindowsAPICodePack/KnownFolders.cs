// Stand-in for Microsoft.WindowsAPICodePack.Shell (not served): the Downloads known folder that the
// migration wizard sizes, found through the shell's SHGetKnownFolderPath.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class KnownFolder
    {
        private readonly Guid id;
        private readonly string fallback;

        internal KnownFolder(Guid id, string fallback)
        {
            this.id = id;
            this.fallback = fallback;
        }

        public string Path
        {
            get
            {
                if (OperatingSystem.IsWindows() && SHGetKnownFolderPath(id, 0, IntPtr.Zero, out IntPtr p) == 0)
                {
                    try
                    {
                        return Marshal.PtrToStringUni(p);
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(p);
                    }
                }
                // Off Windows, or when the shell call fails, this stub returns
                // UserProfile\Downloads; the real code pack only asks the Windows shell.
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), fallback);
            }
        }

        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);
    }

    public static class KnownFolders
    {
        public static KnownFolder Downloads { get; } = new KnownFolder(new Guid("374DE290-123F-4565-9164-39C4925E467B"), "Downloads");
    }
}
