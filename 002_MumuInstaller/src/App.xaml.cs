/*
 * Runs an installer with elevation and records where it installed, or removes that install. Given
 * a path and a version, startup launches real\installer.exe under that path and, on exit code 0,
 * SaveMumuPath writes both values under one HKLM key. Given "un", UninstallNemu reads the path
 * back through GetMumuPath, runs the uninstaller found there and deletes the key. Except when
 * there are no arguments, startup ends the process with code 0 only after a successful install and
 * registry write, and with 1 otherwise.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace MumuInstaller
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // With no arguments the handler returns without exiting, so the application keeps
            // running.
            if (e.Args.Length == 0)
            {
                return;
            }
            // "un" is checked before the count, so "un extra" also uninstalls; the exit code is 1
            // whatever the uninstall did.
            if (e.Args[0].Equals("un"))
            {
                UninstallNemu();
                Environment.Exit(1);
                return;
            }
            if (e.Args.Length != 2)
            {
                Environment.Exit(1);
                return;
            }
            try
            {
                string path = e.Args[0];
                string version = e.Args[1];
                var psi = new ProcessStartInfo(Path.Combine(Path.Combine(path, "real"), "installer.exe"))
                {
                    // The runas verb only takes effect with UseShellExecute true; if the prompt is
                    // declined, Process.Start throws and the catch leads to exit code 1.
                    Verb = "runas",
                    UseShellExecute = true
                };
                var proc = Process.Start(psi);
                proc.WaitForExit();
                if (proc.HasExited && proc.ExitCode == 0)
                {
                    // Writing under HKLM can throw without admin rights; the catch then skips the
                    // exit 0 below.
                    SaveMumuPath(path, version);
                    Environment.Exit(0);
                    return;
                }
            }
            catch
            {
            }
            Environment.Exit(1);
        }

        private void SaveMumuPath(string path, string version)
        {
            // Opened writable, and created if it does not exist; each install overwrites both
            // values.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\BRIVERIA\Mumu", true);
            if (key == null)
            {
                key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BRIVERIA\Mumu");
            }
            key.SetValue("path", path);
            key.SetValue("version", version);
        }

        private string GetMumuPath()
        {
            // Opened for reading only, which needs no admin rights.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\BRIVERIA\Mumu");
            if (key != null)
            {
                // A path value that is not a string counts as absent and yields null.
                if (key.GetValue("path") is string path)
                {
                    return path;
                }
            }
            return null;
        }

        public void UninstallNemu()
        {
            string nemuPath = GetMumuPath();
            if (nemuPath == null)
            {
                return;
            }
            string uninstaller = Path.Combine(Path.Combine(nemuPath, "real"), "uninstall.exe");
            if (File.Exists(uninstaller))
            {
                var psi = new ProcessStartInfo(uninstaller, "/S");
                psi.Verb = "runas";
                psi.UseShellExecute = true;
                try
                {
                    // Start failures, such as a declined prompt, are swallowed so the registry
                    // cleanup below still runs.
                    Process.Start(psi).WaitForExit();
                }
                catch
                {
                }
            }
            // Passing false means a missing key throws nothing. The record is deleted even when no
            // uninstaller was found; without admin rights it stays.
            try
            {
                Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\BRIVERIA\Mumu", false);
            }
            catch
            {
            }
        }
    }
}
