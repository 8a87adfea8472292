/*
 * Manages a locally installed Android player and the apps inside it, all through static state
 * shared by every caller. GetAndroidAppDataList loads the cached MumuAppData record once and keeps
 * its app list as the live list. StartDownloadMumuIf fetches the remote ConfigMumu and downloads
 * the package with FileDownTask. DownloadComplete then extracts it, moves any vmstp folder into
 * place and runs MumuInstaller.exe, after which StartMumuPlayer initializes NemuApi on player
 * index 0 and a background thread polls until the player reports started. Every state change goes
 * through the one MumuInstallCallBackFunc, which must be set before any path that calls it, while
 * app installs are queued under lockTaskList and run one at a time.
 */
using AppStore.Control;
using AppStore.Mutu;
using AppStore.NetWork;
using AppStore.Utils;
using Microsoft.VisualBasic.FileIO;
using Org.BouncyCastle.Utilities.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;

namespace AppStore.Nemu
{
    /// <summary>
    /// Static-only holder; nothing here is per instance, so every window or page that calls it
    /// shares one player state, one callback and one install queue.
    /// </summary>
    public class NemuPlug
    {

        /// <summary>
        /// Persisted record of the player (path, version, app list) written by SaveTheMumuData;
        /// CheckMumuInstall and UninstallNemu replace it with whatever the cache returns, which may
        /// be null.
        /// </summary>
        static MumuAppData TheMumuAppData;
        /// <summary>
        /// Null means not loaded yet; after GetAndroidAppDataList runs, this is the same instance
        /// as TheMumuAppData.list, so Add and Remove here reach the file on the next save.
        /// </summary>
        private static List<AndroidAppData> TheAndroidAppDataList = null;

        /// <summary>
        /// Cached install or run state; CheckMumuInstall probes the disk only while this is IDEL,
        /// so any other value is returned unchanged until something resets it to IDEL.
        /// </summary>
        static MumuSate MumuPlayerSate = MumuSate.IDEL;
        /// <summary>
        /// Last percentage received by DownloadProgress; it is also passed to GetFileNameFromUrl
        /// when building download paths.
        /// </summary>
        static int MumuDownloadProcess = 0;

        // 设置进度条安装日志后期心跳检查功能
        private static ConfigMumu mConfigMumu;

        /// <summary>
        /// The single state listener, replaced by every StartDownloadMumuIf or StartMumuPlayer call
        /// and invoked without a null check, so one of those must run first.
        /// </summary>
        static MumuInstallCallBack MumuInstallCallBackFunc;

        // 设置进度条相关
        static readonly string InstallArgStart = "/S /auto_start=false /product=EGASUSdt-12.0 /product_version=1.0.0.0 /channel=asusdt-eg /fchannel=asusdt-eg ";

        /// <summary>
        /// True from the start of a download until DownloadComplete's worker or CancelDownload
        /// clears it; DownloadProgress ignores reports while false, and GetMumuState uses it to
        /// pick STARTING or DOWNING.
        /// </summary>
        public static bool MumuDownloading = false;

        /// <summary>
        /// Kept only so CancelDownload can delete the running download.
        /// </summary>
        private static FileDownTask CurDownTask = null;

        /// <summary>
        /// The status polling thread; it sets this back to null when its loop ends so a later
        /// StartCheckPlayerStatus can create a new one.
        /// </summary>
        public static Thread CheckPlayerStatusThread = null;
        /// <summary>
        /// Status code read on the previous poll, -1 before the first; GetMumuState compares it to
        /// spot two stopped readings in a row.
        /// </summary>
        private static int PreMumuSate = -1;
        /// <summary>
        /// Loop flag for the polling thread, set true again on every StartCheckPlayerStatus and
        /// false once the player reports started.
        /// </summary>
        public static bool NemuPlugRunging = true;

        /// <summary>
        /// Set only after every NemuApi start call in StartMumuPlayer succeeds; until then
        /// GetMumuState answers NOINSTALL without calling NemuApi.
        /// </summary>
        private static bool HasInitPlayer = false;

        /// <summary>
        /// When PubDef.MumeEnabel is false, a fresh empty list is returned on every call and the
        /// cache is never read. Otherwise the first call builds the list and later calls return the
        /// same instance.
        /// </summary>
        public static List<AndroidAppData> GetAndroidAppDataList()
        {
            if (!PubDef.MumeEnabel)
            {
                return new List<AndroidAppData>();
            }
            // A cached list is kept only when CheckMumuInstall says INSTALLED; otherwise it is
            // replaced by an empty list that is not saved here.
            if (TheAndroidAppDataList == null)
            {
                // 第一次初始化
                TheMumuAppData = Files.GetTheMumuDataFromCache(); // 先拿到缓存的TheMumuData
                if (TheMumuAppData == null)
                {
                    TheMumuAppData = new MumuAppData();
                }
                Files.CreateMumuDirIf(TheMumuAppData.path);

                if (TheMumuAppData.path == null)
                {
                    // A missing path is defaulted and written back at once so later loads start
                    // from a complete record.
                    TheMumuAppData.path = Files.FILE_NEMU_DIR_PATH;
                    SaveTheMumuData();
                }

                if (TheMumuAppData.list == null)
                {
                    //TheMumuAppData 为空，创建时key需要一致
                    TheAndroidAppDataList = new List<AndroidAppData>();

                    // Sharing the instance means apps added later are saved inside TheMumuAppData
                    // without copying.
                    TheMumuAppData.list = TheAndroidAppDataList;
                }
                else
                {
                    // 有缓存 还要验证 
                    // 是否已经安装过
                    if (CheckMumuInstall() == MumuSate.INSTALLED)
                    {
                        // CheckMumuInstall has just reloaded TheMumuAppData from cache; because
                        // TheAndroidAppDataList is still null at that point, the reloaded list is
                        // not overwritten and is what gets used here.
                        TheAndroidAppDataList = TheMumuAppData.list;

                    }
                    else
                    {
                        // Apps recorded for a player no longer on disk are dropped from memory;
                        // the cache file keeps them until the next SaveTheMumuData.
                        TheAndroidAppDataList = new List<AndroidAppData>();
                        TheMumuAppData.list = TheAndroidAppDataList;
                    }
                }

            }
            return TheAndroidAppDataList;
        }

        public static void SaveTheMumuData()
        {
            Files.SaveTheMumuData(TheMumuAppData);
        }

        /// <summary>
        /// Matches on packageName, which holds the store app name set in StartCheckInstall; returns
        /// the cached icon file when Files.CheckIconExit finds one, else logoPath, and null when
        /// the name is not listed. Needs the list to be loaded first.
        /// </summary>
        public static string GetAndroidIcon(string name)
        {
            foreach (var item in TheAndroidAppDataList)
            {
                if (item.packageName.Equals(name))
                {
                    string icon = Files.CheckIconExit(name);
                    if (icon != null)
                    {
                        return icon;
                    }
                    return item.logoPath;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares version strings for equality only, with no ordering: remote "2.0" against local
        /// "1.9" gives true, and so does remote "1.9" against local "2.0". An empty version on
        /// either side, or no remote config, gives false.
        /// </summary>
        public static bool CheckNeedUp()
        {

            ConfigMumu mumeConfig = UserNet.GetConfigMumu();
            // 远程无配置 或者本地 没有安装或者安装没有版本号
            if (mumeConfig == null ||
                string.IsNullOrEmpty(mumeConfig.versionNo) ||
                string.IsNullOrEmpty(TheMumuAppData.version)
                ) return false;
            return !mumeConfig.versionNo.Equals(TheMumuAppData.version);

        }

        /// <summary>
        /// 如果已经启动MUMU模拟器
        /// 强行关闭
        /// </summary>
        /// <returns></returns>
        public static void StopMumuIf()
        {
            // 结束所有名为 MuMuPlayer 的进程
            Process[] processes = Process.GetProcessesByName("MuMuPlayer");
            // Each kill is attempted separately and any exception, such as the process having
            // already exited or access being denied, is swallowed so the rest are still tried.
            foreach (Process process in processes)
            {
                try
                {
                    process.Kill();
                }
                catch { }
            }

            // MuMuVMMHeadless
            processes = Process.GetProcessesByName("MuMuVMMHeadless");
            foreach (Process process in processes)
            {
                try
                {
                    process.Kill();
                }
                catch { }
            }

            // The third process name is killed the same way, after the first two.
            processes = Process.GetProcessesByName("MuMuVMMSVC");
            foreach (Process process in processes)
            {
                try
                {
                    process.Kill();
                }
                catch { }
            }



        }

        /// <summary>
        /// Installed means shell\MuMuPlayer.exe exists and installer.exe does not; an extracted
        /// package that still holds installer.exe counts as NOINSTALL. The probe runs only while
        /// the state is IDEL.
        /// </summary>
        public static MumuSate CheckMumuInstall()
        {
            if (MumuPlayerSate == MumuSate.IDEL)
            {
                // Replaces the in-memory record with the cached one, possibly null; when both
                // exist, the live list is put back into it so a later save does not lose it.
                TheMumuAppData = Files.GetTheMumuDataFromCache(); // 先拿到缓存的TheMumuData
                                                                  // 本地有json文件，检查是否安装
                if (TheMumuAppData != null && TheAndroidAppDataList != null)
                {
                    // The list in use stays the one saved with the reloaded data.
                    TheMumuAppData.list = TheAndroidAppDataList;
                }
                // Both files are looked up under FILE_NEMU_APP_DIR_PATH, the folder ExportMumu
                // fills.
                string nemuPath = Path.Combine(Files.FILE_NEMU_APP_DIR_PATH, "shell\\MuMuPlayer.exe");
                string installPath = Path.Combine(Files.FILE_NEMU_APP_DIR_PATH, "installer.exe");
                if (System.IO.File.Exists(nemuPath) && !System.IO.File.Exists(installPath))
                {
                    MumuPlayerSate = MumuSate.INSTALLED;
                }
                else
                {
                    MumuPlayerSate = MumuSate.NOINSTALL;
                }
            }
            return MumuPlayerSate;
        }

        /// <summary>
        /// Recursive copy that creates destDir as needed; with overwrite false, File.Copy throws on
        /// any file already present at the destination.
        /// </summary>
        private static void CopyDirectory(string sourceDir, string destDir, bool overwrite)
        {
            // 确保目标目录存在
            if (!Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }

            // 复制所有文件
            foreach (string file in Directory.GetFiles(sourceDir))
            {

                // Only the file name is kept, so the tree layout under sourceDir is rebuilt under
                // destDir.
                string destFile = Path.Combine(destDir, Path.GetFileName(file));
                File.Copy(file, destFile, overwrite);
            }

            // 递归复制所有子目录
            foreach (string subDir in Directory.GetDirectories(sourceDir))
            {
                string destSubDir = Path.Combine(destDir, Path.GetFileName(subDir));
                // Recurses once per subfolder level, mirroring the source tree depth.
                CopyDirectory(subDir, destSubDir, overwrite);
            }
        }

        // 解压目录
        private static String ExportMumu(String filePath)
        {
            // Reports INSTALLING, wipes and refills the temp folder from the zip, deletes the app
            // folder, then moves the first top-level folder from the zip into its place. Returns
            // the installer.exe path inside the app folder, or null after resetting state and
            // reporting STARTERROR on any exception. A zip with no top-level folder makes Move
            // receive null and land in the catch, after the app folder has already been deleted.
            try
            {
                MumuInstallCallBackFunc(MumuSate.INSTALLING, 100);
                // 创建解压目标目录 ，清空
                if (Directory.Exists(Files.FILE_NEMU_TMP_DIR_PATH))
                {
                    // ZipFile.ExtractToDirectory throws when a target file already exists, so the
                    // temp folder is emptied first.
                    Directory.Delete(Files.FILE_NEMU_TMP_DIR_PATH, true);
                }

                Directory.CreateDirectory(Files.FILE_NEMU_TMP_DIR_PATH);

                // 执行解压
                ZipFile.ExtractToDirectory(filePath, Files.FILE_NEMU_TMP_DIR_PATH);

                // 使用临时目录中的解压后的文件夹并且删除
                string unzipFolder = Directory.GetDirectories(Files.FILE_NEMU_TMP_DIR_PATH).FirstOrDefault();

                // 游戏文件夹删掉
                if (Directory.Exists(Files.FILE_NEMU_APP_DIR_PATH))
                {
                    // Directory.Move fails if the destination exists, so the old app folder must
                    // be removed before the move.
                    Directory.Delete(Files.FILE_NEMU_APP_DIR_PATH, true);
                }

                // 移动临时文件到安装目录
                Directory.Move(unzipFolder, Files.FILE_NEMU_APP_DIR_PATH);

                // 删除临时目录
                try
                {
                    // Failure to remove the temp folder is ignored; its content has already been
                    // moved out.
                    Directory.Delete(Files.FILE_NEMU_TMP_DIR_PATH, true);
                }
                catch { }


                // This installer.exe path is what StartTheInstallExe later deletes.
                return Path.Combine(Files.FILE_NEMU_APP_DIR_PATH, "installer.exe");
            }
            catch (Exception ex)
            {
                // Any step above failing ends here, including a missing zip or a locked app
                // folder.
                Console.WriteLine("解压过程中发生错误: " + ex.Message);
                MumuPlayerSate = MumuSate.IDEL;
                MumuInstallCallBackFunc(MumuSate.STARTERROR, 100);
                return null;
            }
        }

        /// <summary>
        /// Runs the package installer elevated with InstallArgStart plus the overlay and target
        /// folders, blocks until it exits, then reports INSTALLED and starts the player. Must run
        /// on a worker thread because it blocks.
        /// </summary>
        private static void StartInstallMumu(String filePath)
        {
            // 启动安装
            String theArg = InstallArgStart + "/overlay_zip_dir=" + Files.FILE_NEMU_DIR_PATH + " /D=" + Files.FILE_NEMU_APP_DIR_PATH;
            // 创建StartInfo以配置进程启动信息
            ProcessStartInfo systemInfo = new ProcessStartInfo(filePath);
            // The fixed arguments are followed by /overlay_zip_dir and /D, pointing at
            // FILE_NEMU_DIR_PATH and FILE_NEMU_APP_DIR_PATH.
            systemInfo.Arguments = theArg; // 如果您有特定的安装参数，可以放在这里

            systemInfo.Verb = "runas"; // 确保以管理员权限运行
            // The runas verb only takes effect with shell execute, so these two settings go
            // together.
            systemInfo.UseShellExecute = true; // 必须设置为true来允许以管理员权限启动
            try
            {
                // 启动MuMu模拟器的安装程序
                Process process = Process.Start(systemInfo);
                // Blocks this worker thread until the installer process ends.
                process.WaitForExit();
                Thread.Sleep(1000);
                MumuPlayerSate = MumuSate.INSTALLED;
                MumuInstallCallBackFunc(MumuSate.INSTALLED, 100);
                // 安装后自启动
                StartMumuPlayer(MumuInstallCallBackFunc);
            }
            catch
            {
                // Process.Start throws when the user declines elevation, which lands here as
                // STARTERROR.
                MumuPlayerSate = MumuSate.IDEL;
                MumuInstallCallBackFunc(MumuSate.STARTERROR, 100);
            }


        }

        /// <summary>
        /// Asynchronous copy with a 4096-byte buffer; the destination is created or truncated and
        /// held with FileShare.None until the copy finishes.
        /// </summary>
        private static async Task CopyZipFile(String sourceFile, String destFile)
        {
            using (FileStream sourceStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true))
            {
                using (FileStream destinationStream = new FileStream(destFile, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                {
                    await sourceStream.CopyToAsync(destinationStream);
                }
            }
        }

        /// <summary>
        /// 只拿文件路劲
        /// </summary>
        /// <returns></returns>
        private static string GetFilePath(String url)
        {
            // The name comes from DownloadCard.GetFileNameFromUrl; an empty result falls back to
            // ins.zip.
            string fileName = DownloadCard.GetFileNameFromUrl(url, MumuDownloadProcess, false);
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "ins.zip";
            }
            // Plain concatenation, so the file lands inside the folder only if FILE_NEMU_DIR_PATH
            // ends with a separator.
            return Files.FILE_NEMU_DIR_PATH + fileName;
        }

        /// <summary>
        /// The flag is cleared first so late progress callbacks are ignored, and the state goes
        /// back to IDEL so CheckMumuInstall probes the disk again.
        /// </summary>
        public static void CancelDownload()
        {
            MumuDownloading = false;
            MumuPlayerSate = MumuSate.IDEL;
            CurDownTask?.DeleteDownload();
        }

        /// <summary>
        /// Two stages keyed by tag: any tag other than "mumuPlayer" copies the finished zip into
        /// FILE_NEMU_DIR_PATH and starts downloading exeUrl under tag "mumuPlayer"; the
        /// "mumuPlayer" tag runs StartInstallMumu on a new thread.
        /// </summary>
        public static void DownloadCompleteOld(String tag, String filePath)
        {
            Console.WriteLine("NemuPlug DownloadComplete " + tag + " filePath ===>" + filePath);
            if (tag.Equals("mumuPlayer"))
            {

                CurDownTask = null;
                // StartInstallMumu blocks until the installer exits, so it gets its own thread.
                new Thread(() =>
                {
                    // 下载直接安装
                    MumuDownloading = false;
                    MumuPlayerSate = MumuSate.INSTALLING;
                    MumuInstallCallBackFunc(MumuSate.INSTALLING, 100);
                    StartInstallMumu(filePath);
                }).Start();
                return;
            }

            // MUMU压缩包下载完成
            // 解压包
            new Thread(async () =>
            {
                // 拷贝到存储目录
                FileInfo theInfo = new FileInfo(filePath);
                // The thread runs an async lambda, so the thread itself ends at the first await
                // and the rest continues on the thread pool.
                await CopyZipFile(filePath, Files.FILE_NEMU_DIR_PATH + theInfo.Name);

                // Relies on mConfigMumu already having been set by a StartDownloadMumuIf call.
                string mumuFilePath = GetFilePath(mConfigMumu.exeUrl);

                CurDownTask = new FileDownTask("mumuPlayer", mConfigMumu.exeUrl, mumuFilePath, DownloadComplete, DownloadProgress);
                CurDownTask.DownloadFile(true, true);
            }).Start();

        }

        /// <summary>
        /// Runs MumuInstaller.exe from this assembly's folder, elevated, and waits for it. Exit
        /// code 0 is the only success: it deletes filePath, records version and path, saves,
        /// reports INSTALLED and starts the player; any other code reports STARTERROR and leaves
        /// everything in place.
        /// </summary>
        public static void StartTheInstallExe(String filePath)
        {
            // 启动安装

            ProcessStartInfo theProInfo = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "MumuInstaller.exe"));

            // Two quoted arguments, the data folder and the remote version number, so spaces in
            // the path stay within one argument.
            theProInfo.Arguments = "\"" + Files.FILE_NEMU_DIR_PATH + "\" \"" + mConfigMumu.versionNo + "\""; // 如果您有特定的安装参数，可以放在这里

            theProInfo.Verb = "runas"; // 确保以管理员权限运行
            theProInfo.UseShellExecute = true; // 必须设置为true来允许以管理员权限启动
            try
            {
                // 启动MuMu模拟器的安装程序
                Process process = Process.Start(theProInfo);
                process.WaitForExit();
                if (process.HasExited)
                {
                    // HasExited is always true after WaitForExit, so the exit code is what
                    // decides.
                    if (process.ExitCode != 0)
                    {
                        MumuPlayerSate = MumuSate.IDEL;
                        MumuInstallCallBackFunc(MumuSate.STARTERROR, 100);
                        return;
                    }
                }
                // 安装完成删压缩文件
                try
                {
                    // filePath here is the installer.exe path ExportMumu returned, so deleting it
                    // is what lets CheckMumuInstall treat the install as complete; a failed delete
                    // is ignored.
                    File.Delete(filePath);
                }
                catch { }

                // 安装完成写本地json
                // 暂时手动写入，不通过安装器
                TheMumuAppData.version = mConfigMumu.versionNo;
                // Storing the version is what later lets CheckNeedUp compare it with the remote
                // one; TheMumuAppData must be non-null here.
                TheMumuAppData.path = Files.FILE_NEMU_DIR_PATH;
                SaveTheMumuData();

                // Short pause before reporting INSTALLED and launching.
                Thread.Sleep(500);
                MumuPlayerSate = MumuSate.INSTALLED;
                MumuInstallCallBackFunc(MumuSate.INSTALLED, 100);

                // The event record runs on its own background thread so network time does not
                // delay the player launch.
                new Thread(() =>
                {
                    PageNet.EventRecord(6, 4, "模拟器安装完成");
                })
                { IsBackground = true }.Start();
                // 安装后自启动
                StartMumuPlayer(MumuInstallCallBackFunc);

            }
            catch
            {
                // Failure to start the installer or a declined elevation ends here.
                MumuPlayerSate = MumuSate.IDEL;
                MumuInstallCallBackFunc(MumuSate.STARTERROR, 100);
            }
        }
        /// <summary>
        /// Also called directly by StartDownloadMumuIf when the zip is already on disk; the tag is
        /// only logged. All work runs on one background thread: extract, restore vms, install,
        /// delete the zip.
        /// </summary>
        public static void DownloadComplete(String tag, String filePath)
        {
            Console.WriteLine("NemuPlug DownloadComplete " + tag + " filePath ===>" + filePath);


            new Thread(() =>
            {
                MumuDownloading = false;

                // 下载直接安装
                // 解压安装包并且安装
                string mumuFilePath = ExportMumu(filePath);
                // ExportMumu has already reset the state and reported STARTERROR; the same is
                // repeated here and the zip is kept.
                if (mumuFilePath == null)
                {
                    MumuPlayerSate = MumuSate.IDEL;
                    MumuInstallCallBackFunc(MumuSate.STARTERROR, 100);
                    return;
                }

                // 调用独立已安装程序完成安装
                // 覆盖 vms
                // 填写 TheMumuAppData
                // 安装完毕再返回
                string vms = Path.Combine(Files.FILE_NEMU_APP_DIR_PATH, "vms");
                // vmstp lives outside the app folder, so it survives ExportMumu wiping that folder
                // and is moved in afterwards as vms, replacing any vms that came with the package.
                string vmstp = Path.Combine(Files.FILE_NEMU_DIR_PATH, "vmstp");

                // 移动vmstp
                if (Directory.Exists(vmstp))
                {
                    if (Directory.Exists(vms))
                    {
                        Directory.Delete(vms, true);
                    }
                    Directory.Move(vmstp, vms);
                }
                // 开始安装
                StartTheInstallExe(mumuFilePath);

                // 安装完成删压缩文件
                try
                {
                    // Runs after either outcome of StartTheInstallExe, so the next
                    // StartDownloadMumuIf downloads the zip again.
                    File.Delete(filePath);
                }
                catch { }
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Ignored once MumuDownloading is false. Every accepted report sets DOWNING and the
        /// percent, but only "mumuPlayer" downloads reach the callback.
        /// </summary>
        public static void DownloadProgress(String tag, Int64 process, Int32 present, Int64 peace)
        {
            Console.WriteLine("NemuPlug DownloadProgress " + tag + " process ===>" + process.ToString());

            if (!MumuDownloading)
            {
                return;
            }
            MumuPlayerSate = MumuSate.DOWNING;
            MumuDownloadProcess = present;

            if (tag.Equals("mumuPlayer"))
            {
                MumuInstallCallBackFunc(MumuSate.DOWNING, present);
            }


        }


        /// <summary>
        /// The callback and download flag are set on the calling thread; the config fetch and
        /// download start on a new thread.
        /// </summary>
        public static void StartDownloadMumuIf(MumuInstallCallBack callBack)
        {
            MumuInstallCallBackFunc = callBack;
            MumuDownloading = true;

            new Thread(() =>
            {
                // 远程数据
                mConfigMumu = UserNet.GetConfigMumu();

                if (mConfigMumu == null)
                {
                    // Application.Current may be null outside a running WPF application; the toast
                    // is created through the dispatcher because windows must be built on the UI
                    // thread.
                    System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        WinPage.ToastWindow window = new WinPage.ToastWindow();
                        window.Show();
                        window.ShowToast("网络请求异常");
                    }));
                    return;
                }

                string filePath = GetFilePath(mConfigMumu.zipUrl);

                // An existing file at the target path is reused and treated as a finished
                // download.
                if (System.IO.File.Exists(filePath))
                {
                    DownloadComplete("mumuPlayer", filePath);
                    return;
                }

                // Progress and completion come back through DownloadProgress and DownloadComplete
                // under tag "mumuPlayer".
                CurDownTask = new FileDownTask("mumuPlayer", mConfigMumu.zipUrl, filePath, DownloadComplete, DownloadProgress);
                CurDownTask.DownloadFile(true, true);
            }).Start();
        }

        /// <summary>
        /// Same start as StartDownloadMumuIf but under tag "mumuZip", with no null check on the
        /// config and no reuse of an existing file; completion still goes to DownloadComplete.
        /// </summary>
        public static void StartDownloadMumuIfOld(MumuInstallCallBack callBack)
        {
            MumuInstallCallBackFunc = callBack;
            MumuDownloading = true;

            new Thread(() =>
            {
                // 远程数据
                mConfigMumu = UserNet.GetConfigMumu();

                // 默认容器下载 压缩包
                string filePath = GetFilePath(mConfigMumu.zipUrl);

                CurDownTask = new FileDownTask("mumuZip", mConfigMumu.zipUrl, filePath, DownloadComplete, DownloadProgress);
                CurDownTask.DownloadFile(true, true);
            }).Start();
        }

        public static void UninstallNemu()
        {
            TheMumuAppData = Files.GetTheMumuDataFromCache();

            // Nothing is removed when no cached record or no path exists.
            if (TheMumuAppData == null || TheMumuAppData.path == null) return;
            // 先执行卸载指令
            string path = Path.Combine(TheMumuAppData.path, "real");
            String uninstallFile = Path.Combine(path, "uninstall.exe");
            if (System.IO.File.Exists(uninstallFile))
            {
                ProcessStartInfo systemInfo = new ProcessStartInfo(uninstallFile);
                systemInfo.Verb = "runas"; // 确保以管理员权限运行
                systemInfo.UseShellExecute = true; // 必须设置为true来允许以管理员权限启动
                // Runs elevated with /S and waits; any failure, including declined elevation, is
                // ignored and the folders are deleted anyway.
                systemInfo.Arguments = "/S"; // 如果您有特定的安装参数，可以放在这里

                try
                {
                    // 启动MuMu模拟器的安装程序
                    Process process = Process.Start(systemInfo);
                    process.WaitForExit();
                }
                catch { }
            }
            // MumuPlayerSate and the in-memory record are not reset here.
            if (Directory.Exists(Files.FILE_NEMU_APP_DIR_PATH))
            {
                Directory.Delete(Files.FILE_NEMU_APP_DIR_PATH, true);
            }
            if (Directory.Exists(Files.FILE_NEMU_DATA_DIR_PATH))
            {
                Directory.Delete(Files.FILE_NEMU_DATA_DIR_PATH, true);
            }
            if (Directory.Exists(Files.FILE_NEMU_LOG_DIR_PATH))
            {
                Directory.Delete(Files.FILE_NEMU_LOG_DIR_PATH, true);
            }

        }

        public static MumuSate GetMumuState()
        {
            // Status codes read for player 0: 0 stopped, 1 starting, 2 closing, 3 started.
            if (!HasInitPlayer) return MumuSate.NOINSTALL;
            int state = NemuApi.getPlayerStatus(0);

            // 如果之前是停止状态 且当前也为停止状态则设置为启动中 并且启动
            if (PreMumuSate == 0 && state == 0)
            {
                // 连接并且启动
                NemuApi.connectPlayer(0);
                // Two stopped readings in a row trigger a reconnect and launch; PreMumuSate is not
                // updated on this path, so each later poll that still reads 0 launches again.
                // Trace: Pre -1, read 0, gives IDEL; read 0 again, launches, STARTING; read 1,
                // STARTING; read 3, STARTSUC.
                NemuApi.launchPlayer(0);
                return MumuSate.STARTING;
            }

            PreMumuSate = state;

            switch (state)
            {
                case 0: // 停止
                    if (MumuDownloading) return MumuSate.STARTING;
                    return MumuSate.IDEL;
                case 1: // 启动中
                case 2: // 关闭中
                    return MumuSate.STARTING;
                case 3: // 启动成功
                    return MumuSate.STARTSUC;

            }
            // Codes outside 0 to 3 fall through to here.
            if (MumuDownloading) return MumuSate.DOWNING;
            return MumuSate.IDEL;
        }

        private static void StartCheckPlayerStatus()
        {
            // Set before the alive check so an already running loop keeps polling after having
            // been told to stop.
            NemuPlugRunging = true;
            if (CheckPlayerStatusThread != null && CheckPlayerStatusThread.IsAlive)
            {
                return;
            }
            // Once a second the state is stored and reported, until the player reports STARTSUC;
            // the callback therefore runs on this background thread.
            CheckPlayerStatusThread = new Thread(() =>
            {
                while (NemuPlugRunging)
                {
                    Thread.Sleep(1000);
                    MumuPlayerSate = GetMumuState();
                    MumuInstallCallBackFunc(MumuPlayerSate, 100);

                    if (MumuPlayerSate == MumuSate.STARTSUC)
                    {
                        NemuPlugRunging = false;
                    }
                }
                // Clearing the field lets the next StartCheckPlayerStatus create a new thread.
                CheckPlayerStatusThread = null;
            });

            CheckPlayerStatusThread.IsBackground = true;
            CheckPlayerStatusThread.Start();
        }

        /// <summary>
        /// 启动模拟器
        /// </summary>
        /// <returns> true 已经启动 false 关闭-或启动中</returns>
        public static bool StartMumuPlayer(MumuInstallCallBack callBack)
        {
            // Returns true only when the player was already initialized and started; otherwise it
            // reports STARTING, starts the player and returns false, and the outcome arrives later
            // through the callback.
            MumuInstallCallBackFunc = callBack;

            if (HasInitPlayer && GetMumuState() == MumuSate.STARTSUC)
            {
                MumuPlayerSate = MumuSate.STARTSUC;
                MumuInstallCallBackFunc(MumuPlayerSate, 100);
                return true;
            }
            // 已经安装
            MumuPlayerSate = MumuSate.STARTING;
            MumuInstallCallBackFunc(MumuPlayerSate, 100);
            try
            {

                // One log file per day, named by yyyyMMdd, inside FILE_NEMU_LOG_DIR_PATH.
                NemuApi.initLogFile(Files.FILE_NEMU_LOG_DIR_PATH + "\\" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                NemuApi.init(Files.FILE_NEMU_APP_DIR_PATH);
                NemuApi.connectPlayer(0);
                NemuApi.launchPlayer(0);

                // Set only after init, connect and launch all succeed, so a failure leaves
                // GetMumuState answering NOINSTALL.
                HasInitPlayer = true;
                // 启动线程检查状态
                StartCheckPlayerStatus();

            }
            catch
            {
                // Any NemuApi exception is reported as STARTERROR and the state returns to IDEL.
                MumuPlayerSate = MumuSate.IDEL;
                MumuInstallCallBackFunc(MumuSate.STARTERROR, 100);
            }

            return false;
        }

        /// <summary>
        /// Polls NemuApi every second with no time limit until it returns a package name. "ERROR"
        /// reports failure; anything else records the app with that Android name, saves, reports
        /// success. Either way StartNextInstall runs next, so the queue drains recursively on this
        /// thread.
        /// </summary>
        private static void StartCheckInstall()
        {
            Boolean checkBool = true;
            while (checkBool)
            {
                String packageName = NemuApi.GetManagedCurInstallPackage();
                if (string.IsNullOrEmpty(packageName))
                {
                    Thread.Sleep(1000);
                    continue;
                }
                if (packageName.Equals("ERROR"))
                {
                    if (TheInstallCallbackFunc != null)
                    {
                        // CurInstallTask is set by StartNextInstall before this loop starts, so it
                        // is non-null here.
                        TheInstallCallbackFunc(CurInstallTask.app.appName, CurInstallTask.file, CurInstallTask.app.appId, false);
                    }
                    // Monitor locks are reentrant, so taking lockTaskList here while
                    // StartInstallApp already holds it does not deadlock; that caller stays
                    // blocked until the whole queue is done.
                    lock (lockTaskList)
                    {
                        InstallTaskRuning = false;
                        StartNextInstall();
                    }
                    break;
                }
                // 替换旧的
                lock (lockTaskList)
                {
                    foreach (AndroidAppData androidApp2 in TheAndroidAppDataList)
                    {
                        if (androidApp2.packageName.Equals(CurInstallTask.app.appName))
                        {
                            // Removing and breaking at once keeps the foreach from advancing a
                            // modified list.
                            TheAndroidAppDataList.Remove(androidApp2);
                            break;
                        }
                    }

                    // packageName holds the store app name and androidName the name NemuApi
                    // reported; OpenApp and Uninstall map one to the other through this record.
                    AndroidAppData theAndroidApp = new AndroidAppData()
                    {
                        appId = CurInstallTask?.app.appId ?? 0,
                        packageName = CurInstallTask?.app.appName,
                        logoPath = CurInstallTask?.app.iconImg,
                        androidName = packageName, // NemuApi返回的包名
                        versionNo = CurInstallTask?.app.versionNo
                    };
                    TheAndroidAppDataList.Add(theAndroidApp);
                    // 保存数据
                    SaveTheMumuData();
                    if (TheInstallCallbackFunc != null)
                    {
                        TheInstallCallbackFunc(CurInstallTask.app.appName, CurInstallTask.file, CurInstallTask.app.appId, true);
                    }

                    InstallTaskRuning = false;
                    StartNextInstall();
                }
                checkBool = false;

            }
        }


        /// <summary>
        /// 模拟器退出
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static int CloseApp(string name)
        {
            // Shuts down the whole player at index 0 before closing the named app, and returns
            // closeApp's result.
            NemuApi.shutdownPlayer(0);
            return NemuApi.closeApp(0, name);
        }

        /// <summary>
        /// Takes the oldest queued task, asks NemuApi to install its file, then blocks in
        /// StartCheckInstall; an empty queue just clears the running flag.
        /// </summary>
        private static void StartNextInstall()
        {
            if (InstallTaskList.Count == 0)
            {
                InstallTaskRuning = false;
                return;
            }
            InstallTaskRuning = true;
            CurInstallTask = InstallTaskList[0];
            InstallTaskList.Remove(CurInstallTask);
            NemuApi.installApp(0, CurInstallTask.file);
            StartCheckInstall();
        }

        /// <summary>
        /// The task being installed; it stays set after it finishes until the next one replaces it.
        /// </summary>
        private static InstallTask CurInstallTask = null;

        /// <summary>
        /// Guards the queue, the running flag and the app list edits made in StartCheckInstall.
        /// </summary>
        private static object lockTaskList = new object();

        private static List<InstallTask> InstallTaskList = new List<InstallTask>();


        /// <summary>
        /// True while a task is being installed; StartInstallApp only starts work when it is false.
        /// </summary>
        private static Boolean InstallTaskRuning = false;
        public delegate void AppInstallCallback(String name, String path, long appId, Boolean suc);

        /// <summary>
        /// The most recent StartInstallApp callback, used for every queued task, including ones
        /// queued earlier with another callback.
        /// </summary>
        public static AppInstallCallback TheInstallCallbackFunc;

        /// <summary>
        /// Pairs the store app with the local file to install.
        /// </summary>
        private class InstallTask
        {
            public AppInfo app;

            public String file;
        }
        /// <summary>
        /// Appends to the queue and, when idle, starts installing on the calling thread; duplicates
        /// are not filtered, so an app queued twice is installed twice.
        /// </summary>
        public static void StartInstallApp(AppInfo app, String filePath, AppInstallCallback callback)
        {

            lock (lockTaskList)
            {
                TheInstallCallbackFunc = callback;
                // 如果发现包名 安装中   直接返回
                InstallTaskList.Add(new InstallTask
                {
                    app = app,
                    file = filePath,
                });
                if (!InstallTaskRuning)
                {
                    StartNextInstall();
                }
            }



        }

        /// <summary>
        /// Returns "NONE" when the app is not recorded or not installed in the player, "TIMEOUT"
        /// when a wait runs out, "START" once the app is in front, or the other active package
        /// name. It contains no await, so the whole body and its sleeps run synchronously on the
        /// caller's thread.
        /// </summary>
        public static async Task<string> OpenApp(String name, Boolean checkOhterStart)
        {
            // The result of this first call is discarded.
            NemuApi.GetManagedActivePackage();
            int i = 0;
            string mPackageName = null;
            // step0 查找android名称
            AndroidAppData tempData = null;

            foreach (var androidApp2 in TheAndroidAppDataList)
            {
                if (androidApp2.packageName.Equals(name))
                {
                    tempData = androidApp2;
                    break;
                }
            }

            if (tempData == null)
            {
                return "NONE";
            }
            // step1 拿到包名
            // 主动同步一次
            NemuApi.getInstalledApps(0);
            string installAppListJson = NemuApi.GetManagedInstallPackage();
            // One initial read plus up to 11 retries with a one-second sleep after each; when i
            // reaches 11 the next check returns TIMEOUT, about 11 seconds in all.
            while (string.IsNullOrEmpty(installAppListJson))
            {
                if (i > 10)
                {
                    return "TIMEOUT";
                }
                i++;
                installAppListJson = NemuApi.GetManagedInstallPackage();

                Thread.Sleep(1000);
            }

            // 转化
            List<AndroidAppReal> list = (List<AndroidAppReal>)NetWorks.JsonToObject(installAppListJson, new List<AndroidAppReal>());
            if (list.Count == 0)
            {
                return "NONE";
            }

            foreach (AndroidAppReal androidApp in list)
            {
                // The match uses androidName, the name NemuApi reported when the app was
                // installed.
                if (!string.IsNullOrEmpty(androidApp.packageName) && androidApp.packageName.Equals(tempData.androidName))
                {
                    mPackageName = androidApp.packageName;
                    break;
                }
            }
            if (mPackageName == null)
            {
                return "NONE";
            }

            // 检查是否有活跃
            string packageName = NemuApi.GetManagedActivePackage();
            // Launches when nothing is active, the launcher is in front, or the caller skips the
            // check for other running apps.
            if (string.IsNullOrEmpty(packageName) || packageName.Equals("com.mumu.launcher") || !checkOhterStart)
            {
                NemuApi.launchApp(0, mPackageName);
                i = 0;
                string pn2 = NemuApi.GetManagedActivePackage();
                // Same 11-retry window, waiting until the launched package is the active one.
                while (string.IsNullOrEmpty(pn2) || !pn2.Equals(mPackageName))
                {
                    if (i > 10)
                    {
                        return "TIMEOUT";
                    }
                    i++;
                    pn2 = NemuApi.GetManagedActivePackage();

                    Thread.Sleep(1000);
                }
                return "START";
            }

            // Another app is in front; its package name is returned so the caller can decide what
            // to do.
            return packageName;
        }

        /// <summary>
        /// Removes the first record whose packageName matches and saves; with real true it also
        /// uninstalls it from the player by androidName. No match does nothing.
        /// </summary>
        public static void Uninstall(String name, Boolean real)
        {
            foreach (var androidApp in TheAndroidAppDataList)
            {
                if (androidApp.packageName.Equals(name))
                {
                    if (real)
                    {
                        NemuApi.uninstallApp(0, androidApp.androidName);
                    }
                    TheAndroidAppDataList.Remove(androidApp);
                    // 保存数据
                    SaveTheMumuData();
                    break;
                }
            }
        }

        /// <summary>
        /// process carries the download percent while DOWNING and 100 for every other state.
        /// </summary>
        public delegate void MumuInstallCallBack(MumuSate sate, int process);

        /// <summary>
        /// JSON shape of one entry in the installed-package list read by OpenApp.
        /// </summary>
        [DataContract]
        class AndroidAppReal
        {
            [DataMember(Name = "appName")]
            public String appName { get; set; }
            [DataMember(Name = "packageName")]
            public String packageName { get; set; }
            [DataMember(Name = "version")]
            public String version { get; set; }
        }
    }
}
