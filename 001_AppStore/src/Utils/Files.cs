/*
 * Lays out the app's folders on disk and gives the rest of the program helpers for logging, flag
 * files and cached lists. Folder paths are built in static fields from the TEMP and APPDATA
 * variables and a per-drive emulator folder. CreateDefaultPath fills the computed download and
 * web-cache paths, and CreateAppDir then builds the folders and settles the user's download path,
 * so it expects CreateDefaultPath to have run first. CreateMumuPath moves the emulator folder from
 * drive to drive until one can be created. The Save and Get pairs write JSON files, some passed
 * through Strings.Encode, and the readers hand back empty lists rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection.PortableExecutable;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AppStore.Nemu;
using AppStore.NetWork;
using Microsoft.VisualBasic.Devices;

namespace AppStore.Utils
{
    internal class Files
    {
        /// <summary>
        /// Temp folder for this app; CreateAppDir deletes it and rebuilds it on each call, so
        /// nothing kept here outlasts a restart.
        /// </summary>
        public static readonly string FILE_TEMP_PATH = Environment.GetEnvironmentVariable("TEMP") + "\\" + PubDef.AppDataPath;

        /// <summary>
        /// Root of the persistent data in the roaming profile; most other paths below are built
        /// from it, and ClearTheAppDirs deletes it whole.
        /// </summary>
        public static readonly string FILE_DIR_PATH = Environment.GetEnvironmentVariable("APPDATA") + "\\" + PubDef.AppDataPath;

        private static readonly string FILE_LOG_DIR_PATH = FILE_DIR_PATH + "\\log";

        public static readonly string FILE_DOWNLOAD_DIR_PATH = FILE_DIR_PATH + "\\download";

        public static readonly string FILE_IMG_DIR_PATH = FILE_DIR_PATH + "\\img";

        /// <summary>
        /// A single file, not a folder: the encoded list of downloaded files written by
        /// SaveTheDownloadFiles.
        /// </summary>
        public static readonly string FILE_DOWNLOAD_SAVE_PATH = FILE_DIR_PATH + "\\downsave";

        /// <summary>
        /// Built with "/" where the others use "\\"; Windows accepts both, and DeleteSettings
        /// removes this folder.
        /// </summary>
        public static readonly string FILE_LOCAL_PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + PubDef.AppDataPath;

        public static string FILE_NEW_DOWNLOAD_DIR = PubDef.PATH_DOWNLOAD;

        /// <summary>
        /// Filled by CreateDefaultPath with the download folder on the drive that holds TEMP; null
        /// until then.
        /// </summary>
        public static string FILE_NEW_OWNLOAD_PATH;

        public static readonly string FILE_TAB_SAVE_PATH = FILE_DIR_PATH + "\\tabs";

        /// <summary>
        /// A single JSON file holding the open tabs, written by SaveTheTabInfo.
        /// </summary>
        public static readonly string FILE_TAB_SAVE_PATH_INFO = FILE_TAB_SAVE_PATH + "\\info";

        public static readonly string FILE_IGNOAPP_SAVE_PATH_INFO = FILE_DIR_PATH + "\\igno";

        public static readonly string WEB_CACHE_PATH = FILE_DIR_PATH + "\\WebCache";

        /// <summary>
        /// Filled by CreateDefaultPath; empty until then.
        /// </summary>
        public static string PATH_WEB;

        public static string FILE_NEMU_LOG_DIR_PATH = FILE_LOG_DIR_PATH + "\\nemu";

        public static string FILE_NEMU_DATA_DIR_PATH = FILE_DIR_PATH + "\\mdata";

        /// <summary>
        /// The emulator paths below are mutable, because SetMumuPath and CreateMumuDirIf move them
        /// to another drive or folder at run time.
        /// </summary>
        public static string FILE_APP_DIR_PATH = "C:\\BriveriaMCenterAppstore";

        public static string FILE_NEMU_DIR_PATH = FILE_APP_DIR_PATH + "\\nemu";

        public static string FILE_NEMU_APP_DIR_PATH = FILE_NEMU_DIR_PATH + "\\real";

        public static string FILE_NEMU_TMP_DIR_PATH = FILE_NEMU_DIR_PATH + "\\tmp";

        public static readonly string FILE_TAB_SAVE_START_INFO = FILE_TAB_SAVE_PATH + "\\start";

        public static int MAIN_HAS_RUN_COUNT = 0;

        public static void DeleteSettings()
        {
            // Deletes recursively and throws if the folder does not exist.
            Directory.Delete(FILE_LOCAL_PATH, true);
        }

        public static bool CheckDiskEmp(long size)
        {
            // Returns true when free space on the TEMP drive, in whole megabytes, is at most size;
            // e.g. 500 MB free and size 1024 gives true, so callers pass the space they need in
            // MB.
            return new DriveInfo(Directory.GetDirectoryRoot(Files.FILE_TEMP_PATH)).AvailableFreeSpace / 1024L / 1024L <= size;
        }

        public static void SetMumuPath(int next = 1)
        {
            // Uses the next-th logical drive as reported by the system (the first is usually C:\\),
            // so each retry of CreateMumuPath tries the following drive.
            Files.FILE_APP_DIR_PATH = Path.Combine(Directory.GetLogicalDrives()[next - 1], "BriveriaMCenterAppstore");
            // The sub-paths must be rebuilt after the root moves, or they would still point at the
            // old drive.
            Files.FILE_NEMU_DIR_PATH = Path.Combine(Files.FILE_APP_DIR_PATH, "nemu");
            Files.ResetMumeDir();
        }

        public static void ResetMumeDir()
        {
            // Derives both emulator subfolders from FILE_NEMU_DIR_PATH, so it has to run whenever
            // that path changes.
            Files.FILE_NEMU_APP_DIR_PATH = Path.Combine(Files.FILE_NEMU_DIR_PATH, "real");
            Files.FILE_NEMU_TMP_DIR_PATH = Path.Combine(Files.FILE_NEMU_DIR_PATH, "tmp");
        }

        /// <summary>
        /// next is the 1-based drive index in use, passed on so each failure retries on the
        /// following drive until the drive list runs out.
        /// </summary>
        public static void CreateMumuPath(int next = 1)
        {
            // When the emulator feature is off, none of the folders, including the data and log
            // folders below, are made.
            if (!PubDef.MumeEnabel)
            {
                return;
            }
            if (!Directory.Exists(Files.FILE_APP_DIR_PATH))
            {
                try
                {
                    Directory.CreateDirectory(Files.FILE_APP_DIR_PATH);
                }
                catch
                {
                    // Past the last drive the emulator folders are left uncreated; the data and
                    // log folders in the user profile are still made below.
                    if (next < Directory.GetLogicalDrives().Length)
                    {
                        Files.SetMumuPath(next + 1);
                        // The recursive call creates everything, so this call stops here and does
                        // not create folders on the drive that failed.
                        Files.CreateMumuPath(next + 1);
                        return;
                    }
                }
            }
            if (!Directory.Exists(Files.FILE_NEMU_DIR_PATH))
            {
                try
                {
                    Directory.CreateDirectory(Files.FILE_NEMU_DIR_PATH);
                }
                catch
                {
                    if (next < Directory.GetLogicalDrives().Length)
                    {
                        Files.SetMumuPath(next + 1);
                        Files.CreateMumuPath(next + 1);
                        return;
                    }
                }
            }
            // Checked again because the creation above may have failed on the last drive, leaving
            // no parent to create into.
            if (Directory.Exists(Files.FILE_NEMU_DIR_PATH) && !Directory.Exists(Files.FILE_NEMU_APP_DIR_PATH))
            {
                Directory.CreateDirectory(Files.FILE_NEMU_APP_DIR_PATH);
            }
            if (!Directory.Exists(Files.FILE_NEMU_DATA_DIR_PATH))
            {
                Directory.CreateDirectory(Files.FILE_NEMU_DATA_DIR_PATH);
            }
            if (!Directory.Exists(Files.FILE_NEMU_LOG_DIR_PATH))
            {
                Directory.CreateDirectory(Files.FILE_NEMU_LOG_DIR_PATH);
            }
        }

        public static void CreateDefaultPath()
        {
            // e.g. TEMP on C: gives "C:\\" followed by PubDef.PATH_DOWNLOAD, so the default
            // download folder sits at the top of the system drive.
            Files.FILE_NEW_OWNLOAD_PATH = Directory.GetDirectoryRoot(Files.FILE_TEMP_PATH) + Files.FILE_NEW_DOWNLOAD_DIR;
            Process currentProcess = Process.GetCurrentProcess();
            // The parts are joined without added separators, and the day (MMdd) and session id
            // give each day and each Windows session its own cache path.
            Files.PATH_WEB = string.Concat(new string[]
            {
                Files.WEB_CACHE_PATH,
                PubDef.PATH_WEB_DIR,
                PubDef.VERSION,
                DateTime.Now.ToString("MMdd"),
                currentProcess.SessionId.ToString()
            });
        }

        public static void CreateAppDir()
        {
            // Runs first, so the temp folder is deleted and rebuilt empty on every call; a locked
            // temp file leaves the folder as it is.
            Files.ClearTempAndLogs();
            if (!Directory.Exists(Files.FILE_TEMP_PATH))
            {
                Directory.CreateDirectory(Files.FILE_TEMP_PATH);
            }
            if (!Directory.Exists(Files.FILE_DIR_PATH))
            {
                Directory.CreateDirectory(Files.FILE_DIR_PATH);
            }
            if (!Directory.Exists(Files.FILE_LOG_DIR_PATH))
            {
                Directory.CreateDirectory(Files.FILE_LOG_DIR_PATH);
            }
            if (!Directory.Exists(Files.FILE_DOWNLOAD_DIR_PATH))
            {
                Directory.CreateDirectory(Files.FILE_DOWNLOAD_DIR_PATH);
            }
            if (!Directory.Exists(Files.FILE_IMG_DIR_PATH))
            {
                Directory.CreateDirectory(Files.FILE_IMG_DIR_PATH);
            }
            // One-time move: a download path still at the old APPDATA download folder is switched
            // to the new default, and HasChangeDir = 1 stops this from running again.
            if (SettingUtils.TheSettings.DownloadPath.Equals(Files.FILE_DOWNLOAD_DIR_PATH) && SettingUtils.TheSettings.HasChangeDir == 0)
            {
                SettingUtils.TheSettings.HasChangeDir = 1;
                SettingUtils.TheSettings.DownloadPath = Files.FILE_NEW_OWNLOAD_PATH;
            }
            if (!Directory.Exists(Files.WEB_CACHE_PATH))
            {
                Directory.CreateDirectory(Files.WEB_CACHE_PATH);
            }
            if (!Directory.Exists(Files.FILE_NEMU_LOG_DIR_PATH))
            {
                Directory.CreateDirectory(Files.FILE_NEMU_LOG_DIR_PATH);
            }
            if (Directory.Exists(SettingUtils.TheSettings.DownloadPath))
            {
                // A non-null message means the folder is a drive root or cannot be written to, so
                // the download path is reset to the default.
                if (!string.IsNullOrEmpty(Files.CheckDownloadPath(SettingUtils.TheSettings.DownloadPath)))
                {
                    try
                    {
                        SettingUtils.TheSettings.DownloadPath = Files.FILE_NEW_OWNLOAD_PATH;
                        if (!Directory.Exists(Files.FILE_NEW_OWNLOAD_PATH))
                        {
                            Directory.CreateDirectory(Files.FILE_NEW_OWNLOAD_PATH);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                try
                {
                    // A configured path that is missing is created; if that throws, the default is
                    // used, and an error creating the default is not caught.
                    Directory.CreateDirectory(SettingUtils.TheSettings.DownloadPath);
                }
                catch
                {
                    SettingUtils.TheSettings.DownloadPath = Files.FILE_NEW_OWNLOAD_PATH;
                    Directory.CreateDirectory(Files.FILE_NEW_OWNLOAD_PATH);
                }
            }
            // Runs last so the log folder is certain to exist.
            Files.ClearLogsIf();
        }

        /// <summary>
        /// Returns null when the folder is usable, else a message to show the user, so the caller
        /// tests for a non-empty result.
        /// </summary>
        public static string CheckDownloadPath(string path)
        {
            string result;
            // e.g. "D:\\" has root "D:\\", so it is refused, while "D:\\apps" has root "D:\\" and
            // passes on to the write test.
            if (Path.GetPathRoot(path).Equals(path))
            {
                result = "不能将下载路径设置成根目录";
            }
            else
            {
                try
                {
                    // Writing and deleting a throwaway file, named with the current ticks so it
                    // will not clash, is the test that the folder is writable.
                    string probePath = path + "\\t" + DateTime.Now.Ticks.ToString();
                    File.Create(probePath).Close();
                    File.Delete(probePath);
                }
                catch (UnauthorizedAccessException)
                {
                    result = "该文件夹没有权限";
                    return result;
                }
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Writes one file per day (yyyyMMdd.txt) without adding a line break, and errors are
        /// ignored.
        /// </summary>
        public static void Savelogs(string cotents)
        {
            if (Application.Current == null)
            {
                try
                {
                    File.AppendAllText(Files.FILE_LOG_DIR_PATH + "/" + DateTime.Now.ToString("yyyyMMdd") + ".txt", cotents);
                }
                catch
                {
                }
            }
            else
            {
                // With a WPF application running, the write is queued on the UI dispatcher, so
                // writes from many threads are done one by one in the order queued, but they land
                // later than the call.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        File.AppendAllText(Files.FILE_LOG_DIR_PATH + "/" + DateTime.Now.ToString("yyyyMMdd") + ".txt", cotents);
                    }
                    catch
                    {
                    }
                }));
            }
        }

        /// <summary>
        /// Writes at once on the calling thread and adds the line break itself.
        /// </summary>
        public static void SavelogsR(string cotents)
        {
            try
            {
                File.AppendAllText(Files.FILE_LOG_DIR_PATH + "/" + DateTime.Now.ToString("yyyyMMdd") + ".txt", cotents + "\r\n");
            }
            catch
            {
            }
        }

        public static void Log(string cotents)
        {
            if (!string.IsNullOrEmpty(cotents))
            {
                try
                {
                    // Log adds the line break because Savelogs does not.
                    Files.Savelogs(cotents + "\r\n");
                }
                catch
                {
                }
            }
        }

        public static void LogTitle()
        {
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // This line is written at once while the three below are queued, so it lands ahead of
            // them in the file.
            Files.SavelogsR("===============================================\r\n");
            Files.Savelogs("==                                            " + ResUtils.GetVersion() + (NetWorks.IS_REAL ? "REAL" : "DBUG") + "                                             ==\r\n");
            Files.Savelogs("==                                     " + time + "                                     ==\r\n");
            Files.Savelogs("===============================================\r\n");
        }

        /// <summary>
        /// 10 days: ticks divided by 10,000,000 give seconds, and 864000 s / 86400 = 10. Unlike
        /// ClearTempAndLogs it catches nothing, so a locked file throws to CreateAppDir.
        /// </summary>
        private static void ClearLogsIf()
        {
            string[] files = Directory.GetFiles(Files.FILE_LOG_DIR_PATH);
            if (files != null && files.Length != 0)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    DateTime creationTime = File.GetCreationTime(files[i]);
                    if ((DateTime.Now.Ticks - creationTime.Ticks) / 10000000L > 864000L)
                    {
                        File.Delete(files[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Removes both the temp folder and the whole APPDATA folder (settings caches, logs,
        /// downloads), and each failure is written to the console rather than thrown.
        /// </summary>
        public static void ClearTheAppDirs()
        {
            if (Directory.Exists(Files.FILE_TEMP_PATH))
            {
                try
                {
                    Directory.Delete(Files.FILE_TEMP_PATH, true);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            if (Directory.Exists(Files.FILE_DIR_PATH))
            {
                try
                {
                    Directory.Delete(Files.FILE_DIR_PATH, true);
                }
                catch (Exception ex2)
                {
                    Console.WriteLine(ex2.Message);
                }
            }
        }

        public static void ClearTempAndLogs()
        {
            if (Directory.Exists(Files.FILE_TEMP_PATH))
            {
                try
                {
                    Directory.Delete(Files.FILE_TEMP_PATH, true);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            if (Directory.Exists(Files.FILE_LOG_DIR_PATH))
            {
                try
                {
                    foreach (string logFile in Directory.GetFiles(Files.FILE_LOG_DIR_PATH))
                    {
                        DateTime creationTime = File.GetCreationTime(logFile);
                        // 2592000 s / 86400 = 30 days, so this pass keeps 30 days of logs and
                        // ClearLogsIf later cuts them to 10.
                        if ((DateTime.Now.Ticks - creationTime.Ticks) / 10000000L > 2592000L)
                        {
                            File.Delete(logFile);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// Returns the entries to keep: a file last written within 7 days stays, an older one is
        /// deleted and dropped, and entries with an empty path or whose check throws are dropped
        /// too.
        /// </summary>
        public static List<FileCache> DeleteTheExeFilesByTime(List<FileCache> files)
        {
            List<FileCache> list = new List<FileCache>();
            foreach (FileCache fileCache in files)
            {
                try
                {
                    if (string.IsNullOrEmpty(fileCache.Path))
                    {
                        continue;
                    }
                    // e.g. a file last written 8 days ago gives a date plus 7 days that is still
                    // before now, so it is deleted.
                    if (File.GetLastWriteTime(fileCache.Path).AddDays(7.0) < DateTime.Now)
                    {
                        File.Delete(fileCache.Path);
                    }
                    else
                    {
                        list.Add(fileCache);
                    }
                }
                catch
                {
                }
            }
            return list;
        }

        /// <summary>
        /// Takes the text after the last \\ or /; "a/b\\c.exe" gives "c.exe", a trailing separator
        /// gives "", and null gives "".
        /// </summary>
        public static string GetFileName(string path)
        {
            string result;
            if (path == null)
            {
                result = string.Empty;
            }
            else
            {
                char[] separator = new char[] { '\\', '/' };
                string[] array = path.Split(separator);
                result = array[array.Length - 1];
            }
            return result;
        }

        public static bool Exists(string path)
        {
            return File.Exists(path);
        }

        public static bool CheckIsGif(string fileName)
        {
            // A case-sensitive match anywhere in the name, not only the extension.
            return fileName.Contains("gif");
        }

        /// <summary>
        /// Puts the file directly under the data folder, named by the last URL segment; any query
        /// string stays in the name.
        /// </summary>
        public static string GetGifPath(string url)
        {
            string[] array = url.Split(new char[] { '/' });
            return Files.FILE_DIR_PATH + "/" + array[array.Length - 1];
        }

        /// <summary>
        /// Renders the canvas at its current laid-out size at 96 DPI and returns false on any
        /// failure; a canvas not yet laid out has size 0.
        /// </summary>
        public static bool CreatePNG(Canvas canvas, string path)
        {
            bool result = true;
            FileStream fileStream = null;
            BitmapEncoder encoder = null;
            try
            {
                // FileMode.Create truncates an existing file, so the old image is gone once this
                // line runs.
                fileStream = new FileStream(path, FileMode.Create);
                RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)canvas.ActualWidth, (int)canvas.ActualHeight, 96.0, 96.0, PixelFormats.Pbgra32);
                renderTargetBitmap.Render(canvas);
                encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
            }
            catch
            {
                result = false;
            }
            finally
            {
                try
                {
                    if (encoder != null)
                    {
                        // Saved in finally so the stream is always closed, even after a render
                        // error.
                        encoder.Save(fileStream);
                    }
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream.Dispose();
                    }
                }
                catch
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces filePath with the finished file at filePath + ".tmp"; the rename takes only the
        /// new file name, so both stay in the same folder.
        /// </summary>
        public static bool ReMakeThePath(string filePath)
        {
            Computer computer = new Computer();
            if (File.Exists(filePath))
            {
                try
                {
                    // The target is removed first because the rename fails when a file with that
                    // name already exists.
                    File.Delete(filePath);
                }
                catch
                {
                    return false;
                }
            }
            try
            {
                computer.FileSystem.RenameFile(filePath + ".tmp", Files.GetFileName(filePath));
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The flag methods keep marker files in the log folder, and only their presence counts, so
        /// appending a line break just makes sure the file exists.
        /// </summary>
        public static void SetTheFlag()
        {
            try
            {
                File.AppendAllText(Files.FILE_LOG_DIR_PATH + "/" + PubDef.FLAG + "max", "\r\n");
            }
            catch
            {
            }
        }

        public static void SetTheLoginFlag()
        {
            try
            {
                File.AppendAllText(Files.FILE_LOG_DIR_PATH + "/" + PubDef.FLAG + "login", "\r\n");
            }
            catch
            {
            }
        }

        public static void SetTheClearFlag()
        {
            try
            {
                File.AppendAllText(Files.FILE_LOG_DIR_PATH + "/" + PubDef.FLAG + "clas", "\r\n");
            }
            catch
            {
            }
        }

        public static void ClearFlags()
        {
            string maxFlag = Files.FILE_LOG_DIR_PATH + "/" + PubDef.FLAG + "max";
            string clearFlag = Files.FILE_LOG_DIR_PATH + "/" + PubDef.FLAG + "clas";
            if (File.Exists(clearFlag))
            {
                try
                {
                    File.Delete(clearFlag);
                }
                catch
                {
                }
            }
            if (File.Exists(maxFlag))
            {
                try
                {
                    File.Delete(maxFlag);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reads and consumes the markers: 1 if the "clas" marker existed (both are deleted), 2 if
        /// only "max" existed, 0 if neither. A failed delete still gives the same result, so the
        /// flag can be seen again next time.
        /// </summary>
        public static int GetTheFlagAndClear()
        {
            string maxFlag = Files.FILE_LOG_DIR_PATH + "/" + PubDef.FLAG + "max";
            string clearFlag = Files.FILE_LOG_DIR_PATH + "/" + PubDef.FLAG + "clas";
            int result;
            if (File.Exists(clearFlag))
            {
                try
                {
                    File.Delete(clearFlag);
                }
                catch
                {
                }
                if (File.Exists(maxFlag))
                {
                    try
                    {
                        File.Delete(maxFlag);
                    }
                    catch
                    {
                    }
                }
                result = 1;
            }
            else
            {
                if (File.Exists(maxFlag))
                {
                    try
                    {
                        File.Delete(maxFlag);
                    }
                    catch
                    {
                    }
                    result = 2;
                }
                else
                {
                    result = 0;
                }
            }
            return result;
        }

        public static void SaveTheTabInfo(List<PageInfo> list)
        {
            if (!Directory.Exists(Files.FILE_DIR_PATH))
            {
                Directory.CreateDirectory(Files.FILE_DIR_PATH);
            }
            if (!Directory.Exists(Files.FILE_TAB_SAVE_PATH))
            {
                Directory.CreateDirectory(Files.FILE_TAB_SAVE_PATH);
            }
            // Stored as plain JSON, unlike the download and emulator lists, which go through
            // Strings.Encode.
            string contents = NetWorks.ObjectToJson(list);
            File.WriteAllText(Files.FILE_TAB_SAVE_PATH_INFO, contents);
        }

        public static List<FileCache> GetTheDownloadFilesFromCache()
        {
            List<FileCache> result = new List<FileCache>();
            try
            {
                if (!File.Exists(Files.FILE_DOWNLOAD_SAVE_PATH))
                {
                    return result;
                }
                // The file goes through Strings.Decode, so it must have been written by
                // SaveTheDownloadFiles with Strings.Encode; any read or parse failure gives an
                // empty list.
                result = (List<FileCache>)NetWorks.JsonToObject(Strings.Decode(File.ReadAllText(Files.FILE_DOWNLOAD_SAVE_PATH)), result);
            }
            catch
            {
            }
            if (result == null)
            {
                result = new List<FileCache>();
            }
            return result;
        }

        public static void SaveTheDownloadFiles(List<FileCache> list)
        {
            // A null list leaves the existing file as it is.
            if (list != null)
            {
                if (!Directory.Exists(Files.FILE_DIR_PATH))
                {
                    Directory.CreateDirectory(Files.FILE_DIR_PATH);
                }
                string contents = Strings.Encode(NetWorks.ObjectToJson(list));
                File.WriteAllText(Files.FILE_DOWNLOAD_SAVE_PATH, contents);
            }
        }

        public static FileCache GetTheFileCache(string path, string version)
        {
            try
            {
                // SHA1, the default of .NET Framework's HashAlgorithm.Create(), so stored hashes stay
                // comparable. The hash is hex with dashes, e.g. "0A-1B-...".
                HashAlgorithm hashAlgorithm = SHA1.Create();
                using FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                // BitConverter renders the digest as uppercase hex with dashes; comparing it to a
                // hash from elsewhere needs the same format.
                string hash = BitConverter.ToString(hashAlgorithm.ComputeHash(fileStream));
                // Read after hashing, when the stream is at its end; Length is the file size and
                // does not depend on the position.
                long length = fileStream.Length;
                fileStream.Close();
                return new FileCache
                {
                    Path = path,
                    Hash = hash,
                    Size = length,
                    Version = version
                };
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // Null means the file could not be opened or read.
            return null;
        }

        public static List<PageInfo> GetTheTabInfoFromCache()
        {
            List<PageInfo> result = new List<PageInfo>();
            try
            {
                if (!File.Exists(Files.FILE_TAB_SAVE_PATH_INFO))
                {
                    return result;
                }
                result = (List<PageInfo>)NetWorks.JsonToObject(File.ReadAllText(Files.FILE_TAB_SAVE_PATH_INFO), result);
            }
            catch
            {
            }
            if (result == null)
            {
                result = new List<PageInfo>();
            }
            return result;
        }

        /// <summary>
        /// Returns null on success or the exception message, so callers can show why a folder could
        /// not be made.
        /// </summary>
        public static string CheckOrCreateDir(string path)
        {
            string result;
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                result = null;
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            return result;
        }

        public static void SaveTheIgnoreAppList(List<AppInfoIgno> list)
        {
            if (!Directory.Exists(Files.FILE_DIR_PATH))
            {
                Directory.CreateDirectory(Files.FILE_DIR_PATH);
            }
            string contents = NetWorks.ObjectToJson(list);
            File.WriteAllText(Files.FILE_IGNOAPP_SAVE_PATH_INFO, contents);
        }

        public static List<AppInfoIgno> GetTheIgnoreAppList()
        {
            List<AppInfoIgno> result = new List<AppInfoIgno>();
            try
            {
                if (!File.Exists(Files.FILE_IGNOAPP_SAVE_PATH_INFO))
                {
                    return result;
                }
                // A missing file or any read or parse error leaves an empty list, never null.
                result = (List<AppInfoIgno>)NetWorks.JsonToObject(File.ReadAllText(Files.FILE_IGNOAPP_SAVE_PATH_INFO), result);
            }
            catch
            {
            }
            if (result == null)
            {
                result = new List<AppInfoIgno>();
            }
            return result;
        }

        public static void CreateMumuDirPro(string prePath)
        {
        }

        /// <summary>
        /// An empty prePath puts the emulator folder on the first drive; otherwise prePath becomes
        /// the emulator folder itself while FILE_APP_DIR_PATH is left as it was.
        /// </summary>
        public static void CreateMumuDirIf(string prePath)
        {
            if (string.IsNullOrEmpty(prePath))
            {
                Files.SetMumuPath(1);
            }
            else
            {
                Files.FILE_NEMU_DIR_PATH = prePath;
                Files.ResetMumeDir();
            }
            // If prePath cannot be created, CreateMumuPath moves to the next drive through
            // SetMumuPath, and prePath is dropped.
            Files.CreateMumuPath(1);
        }

        public static void SaveTheMumuData(MumuAppData data)
        {
            // The install record's own path decides where the emulator folders go before saving;
            // the mdata folder the file goes into is made only by CreateMumuPath, which does
            // nothing while PubDef.MumeEnabel is false.
            Files.CreateMumuDirIf(data.path);
            string path = Path.Combine(Files.FILE_NEMU_DATA_DIR_PATH, "installs");
            string contents = Strings.Encode(NetWorks.ObjectToJson(data));
            File.WriteAllText(path, contents);
        }

        /// <summary>
        /// Recursive copy that overwrites files with the same name; files already in the
        /// destination that the source lacks are kept.
        /// </summary>
        public static void CopyFolder(string sourceFolderPath, string destinationFolderPath)
        {
            if (!Directory.Exists(destinationFolderPath))
            {
                Directory.CreateDirectory(destinationFolderPath);
            }
            DirectoryInfo directoryInfo = new DirectoryInfo(sourceFolderPath);
            foreach (FileInfo fileInfo in directoryInfo.GetFiles())
            {
                string destFileName = Path.Combine(destinationFolderPath, fileInfo.Name);
                fileInfo.CopyTo(destFileName, true);
            }
            foreach (DirectoryInfo subDirectory in directoryInfo.GetDirectories())
            {
                string destinationSubFolderPath = Path.Combine(destinationFolderPath, subDirectory.Name);
                Files.CopyFolder(subDirectory.FullName, destinationSubFolderPath);
            }
        }

        public static MumuAppData GetTheMumuDataFromCache()
        {
            MumuAppData mumuAppData = new MumuAppData();
            try
            {
                string path = Path.Combine(Files.FILE_NEMU_DATA_DIR_PATH, "installs");
                if (!File.Exists(path))
                {
                    mumuAppData.list = new List<AndroidAppData>();
                    return mumuAppData;
                }
                // Must match SaveTheMumuData: Strings.Decode undoes its Strings.Encode. On a
                // missing file or a failure the result is an object with an empty list.
                mumuAppData = (MumuAppData)NetWorks.JsonToObject(Strings.Decode(File.ReadAllText(path)), mumuAppData);
            }
            catch
            {
                mumuAppData.list = new List<AndroidAppData>();
            }
            return mumuAppData;
        }

        /// <summary>
        /// Returns the full path of name.png in the emulator data folder, or null when it is not
        /// there.
        /// </summary>
        public static string CheckIconExit(string name)
        {
            string path = Path.Combine(Files.FILE_NEMU_DATA_DIR_PATH, name + ".png");
            string result;
            if (File.Exists(path))
            {
                result = path;
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Returns null for a missing or empty file; read or parse errors are not caught and reach
        /// the caller.
        /// </summary>
        public static StartCardData GetStartSave()
        {
            StartCardData result;
            if (File.Exists(Files.FILE_TAB_SAVE_START_INFO))
            {
                string json = File.ReadAllText(Files.FILE_TAB_SAVE_START_INFO);
                if (string.IsNullOrEmpty(json))
                {
                    result = null;
                    return result;
                }
                result = (StartCardData)NetWorks.JsonToObject(json, new StartCardData());
            }
            else
            {
                result = null;
            }
            return result;
        }

        public static void SaveStartSave(StartCardData start)
        {
            try
            {
                // The tabs folder is created here too, for a first run where SaveTheTabInfo has not run.
                Directory.CreateDirectory(Files.FILE_TAB_SAVE_PATH);
                File.WriteAllText(Files.FILE_TAB_SAVE_START_INFO, NetWorks.ObjectToJson(start));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the machine type from the PE COFF header and returns "X86", "X64" or "ARM", or ""
        /// for a missing file, an unlisted machine type or a file that is not a valid PE. Errors
        /// opening the file are not caught.
        /// </summary>
        public static string DetectExeArchitecture(string filePath)
        {
            string result;
            if (!File.Exists(filePath))
            {
                result = "";
            }
            else
            {
                using (FileStream fileStream = File.OpenRead(filePath))
                {
                    try
                    {
                        PEReader peReader = new PEReader(fileStream);
                        switch (peReader.PEHeaders.CoffHeader.Machine)
                        {
                            case Machine.I386:
                                return "X86";
                            case Machine.Amd64:
                                return "X64";
                            case Machine.Arm:
                            case Machine.ArmThumb2:
                            case Machine.Arm64:
                                return "ARM";
                        }
                        result = "";
                    }
                    catch
                    {
                        result = "";
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// The start-card state saved as JSON by SaveStartSave and read back by GetStartSave.
    /// </summary>
    public class StartCardData
    {
        public string WorkIds { get; set; }

        public bool HasDownOrNoShowSet { get; set; }

        public bool HasShown { get; set; }
    }

    /// <summary>
    /// One downloaded file as kept in the encoded download list: built by GetTheFileCache with Size
    /// in bytes and Hash as dashed hex SHA1.
    /// </summary>
    public class FileCache
    {
        public string Path { get; set; }

        public long Size { get; set; }

        public string Hash { get; set; }

        public string Version { get; set; }
    }
}
