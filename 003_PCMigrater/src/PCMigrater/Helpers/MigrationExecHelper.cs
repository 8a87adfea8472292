using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using static PCMigrater.Helpers.ScriptTemplateHelper;

namespace PCMigrater.Helpers
{
    /// <summary>
    /// Carries out a migration's script: export into the store, sending and receiving the store, import from it.
    /// </summary>
    public static class MigrationExecHelper
    {
        /// <summary>
        /// Bytes done by the running step: exported, sent, received or imported.
        /// </summary>
        public static long sendFileLength;

        /// <summary>
        /// Bytes the running step has to do in all.
        /// </summary>
        private static long totalLength;

        /// <summary>
        /// Set by DoAbort; a migrating page clears it where its run begins, so the later steps of an aborted
        /// run copy, import and install nothing.
        /// </summary>
        internal static volatile bool aborted;
        private static Process running;
        private static readonly object runLock = new object();

        /// <summary>
        /// Copies the script's folders into the store and exports its settings (every caller waits for it).
        /// </summary>
        public static void DoExport(MigrateInfo info, string store, bool wait)
        {
            lock (runLock)
            {
                MigrationScript script = ReadScript(store) ?? throw new FileNotFoundException("No migration script in the store.", store);
                List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
                for (int i = 0; i < script.Dirs.Count; i++)
                    Collect(Resolve(script.Dirs[i]), Path.Combine(store, "dirs", i.ToString()), store, files);
                foreach (ScriptSetting setting in script.Settings)
                {
                    for (int i = 0; i < setting.Dirs.Count; i++)
                        Collect(Resolve(setting.Dirs[i]), Path.Combine(store, "settings", setting.Name, i.ToString()), store, files);
                }
                CopyFiles(files);

                foreach (ScriptSetting setting in script.Settings)
                {
                    for (int i = 0; i < setting.Keys.Count && !aborted; i++)
                    {
                        string file = Path.Combine(store, "settings", setting.Name, i + ".reg");
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        // A key this PC does not have exports nothing.
                        if (Run("reg", string.Format("export \"{0}\" \"{1}\" /y", setting.Keys[i], file)) == 0)
                            sendFileLength += new FileInfo(file).Length;
                    }
                }
            }
        }

        /// <summary>
        /// Puts the store's folders back in their known places on this PC and imports its settings.
        /// </summary>
        public static void DoImport(MigrateInfo info, string store)
        {
            lock (runLock)
            {
                MigrationScript script = ReadScript(store) ?? throw new FileNotFoundException("No migration script in the store.", store);
                List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
                for (int i = 0; i < script.Dirs.Count; i++)
                    Collect(Path.Combine(store, "dirs", i.ToString()), Resolve(script.Dirs[i]), null, files);
                foreach (ScriptSetting setting in script.Settings)
                {
                    for (int i = 0; i < setting.Dirs.Count; i++)
                        Collect(Path.Combine(store, "settings", setting.Name, i.ToString()), Resolve(setting.Dirs[i]), null, files);
                }
                CopyFiles(files);

                foreach (ScriptSetting setting in script.Settings)
                {
                    for (int i = 0; i < setting.Keys.Count && !aborted; i++)
                    {
                        string file = Path.Combine(store, "settings", setting.Name, i + ".reg");
                        if (File.Exists(file))
                            Run("reg", string.Format("import \"{0}\"", file));
                    }
                    if (setting.TimeZone != null && !aborted)
                        Run("tzutil", string.Format("/s \"{0}\"", setting.TimeZone));
                }
            }
        }

        public static string GetExportProgress(string store)
        {
            return Progress();
        }

        public static string GetImportProgress(string store)
        {
            return Progress();
        }

        public static string GetFileRecvProgress()
        {
            return Progress();
        }

        /// <summary>
        /// Stops a running export or import and returns once it has stopped.
        /// </summary>
        public static void DoAbort()
        {
            aborted = true;
            try
            {
                running?.Kill(true);
            }
            catch (Exception e)
            {
                Console.WriteLine("abort: " + e.Message);
            }
            lock (runLock)
            {
            }
        }

        public static void DoClearStore(string store)
        {
            try
            {
                if (Directory.Exists(store))
                    Directory.Delete(store, true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Console.WriteLine("clear store: " + e.Message);
            }
        }

        /// <summary>
        /// Queues every file of the store, each after a blob holding its path in the store, since the wire
        /// carries only length-prefixed blobs.
        /// </summary>
        public static void DoSendFiles(ioChannel.TcpServer server, string store)
        {
            string names = Path.Combine(store, "names");
            if (Directory.Exists(names))
                Directory.Delete(names, true);
            string[] files = Directory.GetFiles(store, "*", SearchOption.AllDirectories);
            Directory.CreateDirectory(names);
            long total = 0;
            for (int i = 0; i < files.Length; i++)
            {
                byte[] name = Encoding.UTF8.GetBytes(Path.GetRelativePath(store, files[i]).Replace('\\', '/'));
                string nameFile = Path.Combine(names, i.ToString());
                File.WriteAllBytes(nameFile, name);
                server.sendFile(nameFile);
                server.sendFile(files[i]);
                total += name.Length + new FileInfo(files[i]).Length;
            }
            sendFileLength = 0;
            MainWindow.displayInfo.migrateBytes = total;
        }

        /// <summary>
        /// Reads (path, data) pairs of blobs until the sender closes and writes each file under path; false when
        /// the transfer broke or brought less than the sender announced.
        /// </summary>
        public static bool DoReceiveFiles(ioChannel.TcpClient client, string path)
        {
            sendFileLength = 0;
            totalLength = MainWindow.displayInfo.migrateBytes;
            try
            {
                DoClearStore(path);
                while (true)
                {
                    byte[] name = client.ReadFile();
                    if (name.Length == 0)
                        break;
                    sendFileLength += name.Length;
                    string file = Path.Combine(path, Encoding.UTF8.GetString(name));
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    client.ReadFile(file);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("receive files: " + e.ToString());
                return false;
            }
            return sendFileLength == totalLength;
        }

        private static string Progress()
        {
            long total = totalLength;
            return (total <= 0 ? 0 : Math.Min(100, sendFileLength * 100 / total)).ToString();
        }

        /// <summary>
        /// Lists the files under from with where each goes under to, leaving out links and the store itself;
        /// what cannot be read is left out.
        /// </summary>
        private static void Collect(string from, string to, string store, List<KeyValuePair<string, string>> files)
        {
            // DoAbort waits for the run: an aborted one walks no further.
            if (aborted || !Directory.Exists(from))
                return;
            try
            {
                foreach (string file in Directory.GetFiles(from))
                    files.Add(new KeyValuePair<string, string>(file, Path.Combine(to, Path.GetFileName(file))));
                foreach (string dir in Directory.GetDirectories(from))
                {
                    if ((File.GetAttributes(dir) & FileAttributes.ReparsePoint) == 0
                        && (store == null || Path.GetFullPath(dir) != Path.GetFullPath(store)))
                        Collect(dir, Path.Combine(to, Path.GetFileName(dir)), store, files);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Console.WriteLine("skip " + from + ": " + e.Message);
            }
        }

        /// <summary>
        /// Copies each file, counting the bytes; a file that cannot be opened (locked, denied) is left out, a
        /// failed write stops the step.
        /// </summary>
        private static void CopyFiles(List<KeyValuePair<string, string>> files)
        {
            long total = 0;
            foreach (KeyValuePair<string, string> file in files)
                total += new FileInfo(file.Key).Exists ? new FileInfo(file.Key).Length : 0;
            sendFileLength = 0;
            totalLength = total;

            byte[] buffer = new byte[1024 * 1024];
            foreach (KeyValuePair<string, string> file in files)
            {
                if (aborted)
                    return;
                FileStream source;
                try
                {
                    source = new FileStream(file.Key, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    Console.WriteLine("skip " + file.Key + ": " + e.Message);
                    continue;
                }
                using (source)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file.Value));
                    if (File.Exists(file.Value))
                        File.SetAttributes(file.Value, FileAttributes.Normal);
                    using (FileStream target = new FileStream(file.Value, FileMode.Create, FileAccess.Write))
                    {
                        int read;
                        while (!aborted && (read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            target.Write(buffer, 0, read);
                            sendFileLength += read;
                        }
                    }
                }
                File.SetLastWriteTimeUtc(file.Value, File.GetLastWriteTimeUtc(file.Key));
            }
        }

        /// <summary>
        /// Runs a Windows tool (reg, tzutil, winget) to its end; DoAbort kills it.
        /// </summary>
        internal static int Run(string file, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, arguments) { UseShellExecute = false, CreateNoWindow = true };
            using (Process process = Process.Start(start))
            {
                running = process;
                process.WaitForExit();
                running = null;
                Console.WriteLine(string.Format("{0} {1}: {2}", file, arguments, process.ExitCode));
                return process.ExitCode;
            }
        }
    }
}
