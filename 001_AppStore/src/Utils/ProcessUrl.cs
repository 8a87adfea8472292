/*
 * Holds two process helpers. StartPageByUrl asks the shell to open a URL with its default handler
 * and, if that throws, shows the page in an in-app WebBookWindow owned by the main window.
 * CheckProcessRe compares the current process list with an earlier snapshot from the caller. It
 * returns the first current process whose name is neither in a fixed skip list nor in that
 * snapshot, or null. Matching is by name only, so the caller must take the snapshot before the
 * event it wants to detect, and a second instance of a program already in the snapshot is never
 * reported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AppStore.WinPage;
using System.Windows;

namespace AppStore.Utils
{
    class ProcessUrl
    {
        public static void StartPageByUrl(string name, string url)
        {
            try
            {
                // UseShellExecute lets the system choose the program registered for the URL;
                // without it, Process.Start would try to run the URL as an executable.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch
            {
                // Any failure of the shell start falls back to the built-in window, which receives
                // the display name and the URL.
                WebBookWindow webBookWindow = new WebBookWindow
                {
                    name = name,
                    url = url,
                    Owner = Application.Current.MainWindow
                };
                webBookWindow.Show();
            }
        }
        /// <summary>
        /// Exceptions are logged to the console and never escape. A failure while listing processes
        /// yields null or the partial result, and a failure on one process only skips that process.
        /// </summary>
        public static Process CheckProcessRe(List<Process> processPre)
        {
            List<Process> processes = null;
            List<Process> newProcesses = new List<Process>();
            try
            {
                processes = Process.GetProcesses().ToList();
                if (processes == null) return null;

                foreach (var process in processes)
                {
                    try
                    {
                        // ProcessName has no file extension, so the skip list and the snapshot
                        // comparison both work on bare names.
                        if (string.IsNullOrEmpty(process.ProcessName)) continue;

                        // Skip list of system and background names. Equals entries must match the
                        // whole name and StartsWith entries match any name with that prefix, both
                        // ignoring case. A listed process is never returned, even if it started
                        // after the snapshot.
                        if (process.ProcessName.Equals("explorer", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.StartsWith("dasHost", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.StartsWith("searchprotocolhost", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.StartsWith("googlecrash", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("phoneexperiencehost", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("chsime", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("onedrive", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("msedgewebview2", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("ipf_helper", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("winlogon", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("powershell", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("vsigntool", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("photosservice", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("wmiprvse", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("sihost", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.StartsWith("standardcollector.", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("textinputhost", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("uihost", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("monotificationux", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.StartsWith("registry.", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("services", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("rtkauduservice64", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("vmnat", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("wechatappex", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("wechat", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("powershell", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("video.ui", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("asusoptimizationstartuptask", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.StartsWith("servicehub.", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("storedesktopextension", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("yundetectservice", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("vmnat", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("wechatappex", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("sacsrv", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("audiodg", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("TabTip", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("conhost", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("svchost", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("chrome", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("msedge", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("notepad", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.Equals("runtimebroker", StringComparison.OrdinalIgnoreCase)
                        || process.ProcessName.StartsWith("sogouexplorer", StringComparison.OrdinalIgnoreCase)
                        ) continue;

                        bool hasFlag = false;

                        // Linear search of the snapshot for the same name. This comparison is
                        // case-sensitive, unlike the skip list, and with n current and m earlier
                        // processes it costs up to n times m comparisons.
                        foreach (var sprocess in processPre)
                        {
                            try
                            {
                                if (process != null && sprocess.ProcessName == process.ProcessName)
                                {
                                    hasFlag = true;
                                    break;
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e.Message);
                                // If an earlier process cannot report its name, for example
                                // because it has exited, the current process counts as already
                                // present, so a doubtful match never yields a new process.
                                hasFlag = true;
                            }
                        }


                        // A name found in neither list is collected. If processPre is null, the
                        // foreach above throws, and the catch below skips this process.
                        if (!hasFlag) newProcesses.Add(process);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // Only the first new process is returned, in the order Process.GetProcesses listed
            // them, which that call does not guarantee to be sorted. For example, if two programs
            // were started, either one may be the one returned.
            if (newProcesses != null && newProcesses.Count > 0)
            {
                return newProcesses[0];
            }

            return null;
        }
    }
}
