using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.Win32;

namespace PCMigrater.Helpers
{
    /// <summary>
    /// The installed programs of this PC (the registry's Uninstall keys) and the list of chosen ones in the store.
    /// </summary>
    public static class ApplicationsHelper
    {
        private const string ApplicationsFile = "Applications.json";

        public class StoreApplicationInfo
        {
            public string name;
            public string description;
            internal string location;
        }

        /// <summary>
        /// This PC's installed programs by display name, with their publisher as description; none off Windows.
        /// </summary>
        public static List<StoreApplicationInfo> getAllApplications()
        {
            Dictionary<string, StoreApplicationInfo> apps = new Dictionary<string, StoreApplicationInfo>();
            if (!OperatingSystem.IsWindows())
                return apps.Values.ToList();
            foreach (RegistryKey root in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                foreach (string path in new[] { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall" })
                {
                    using (RegistryKey uninstall = root.OpenSubKey(path))
                    {
                        if (uninstall == null)
                            continue;
                        foreach (string sub in uninstall.GetSubKeyNames())
                        {
                            using (RegistryKey app = uninstall.OpenSubKey(sub))
                            {
                                string name = app?.GetValue("DisplayName") as string;
                                // Components and updates of other programs are no programs of their own.
                                if (string.IsNullOrWhiteSpace(name) || Equals(app.GetValue("SystemComponent"), 1) || app.GetValue("ParentKeyName") != null || apps.ContainsKey(name))
                                    continue;
                                apps[name] = new StoreApplicationInfo { name = name, description = app.GetValue("Publisher") as string ?? "", location = app.GetValue("InstallLocation") as string ?? "" };
                            }
                        }
                    }
                }
            }
            return apps.Values.OrderBy(app => app.name).ToList();
        }

        public static void saveSelectedApplications(MigrateInfo info, string store)
        {
            Directory.CreateDirectory(store);
            File.WriteAllText(Path.Combine(store, ApplicationsFile), JsonSerializer.Serialize(info.appInfo.ApplicationList));
        }

        /// <summary>
        /// Adds the chosen programs' own data folders (under AppData and LocalAppData, by their name or the end
        /// of their install folder) to the folders that are exported.
        /// </summary>
        public static void getSelectedApplicationUserData(MigrateInfo info)
        {
            foreach (StoreApplicationInfo app in getAllApplications().Where(app => info.appInfo.ApplicationList.Contains(app.name)))
            {
                string[] parts = app.location.TrimEnd('\\', '/').Split('\\', '/');
                List<string> names = new List<string> { app.name, app.name.Replace(' ', Path.DirectorySeparatorChar), parts[parts.Length - 1] };
                if (parts.Length > 1)
                    names.Add(Path.Combine(parts[parts.Length - 2], parts[parts.Length - 1]));
                foreach (Environment.SpecialFolder folder in new[] { Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.LocalApplicationData })
                {
                    foreach (string name in names.Where(name => name != "" && !Path.IsPathRooted(name)))
                    {
                        string dir = Path.Combine(Environment.GetFolderPath(folder), name);
                        if (Directory.Exists(dir) && !info.dirInfo.ExtDirs.Contains(dir))
                            info.dirInfo.ExtDirs.Add(dir);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the chosen programs back from the store and installs (winget, on Windows) those this PC lacks;
        /// returns how many programs were migrated.
        /// </summary>
        public static int doInstallableApplicationsAction(string store)
        {
            string file = Path.Combine(store, ApplicationsFile);
            if (!File.Exists(file))
                return 0;
            List<string> applications = JsonSerializer.Deserialize<List<string>>(File.ReadAllText(file));
            HashSet<string> installed = new HashSet<string>(getAllApplications().Select(app => app.name));
            foreach (string name in applications.Where(name => !installed.Contains(name)))
            {
                try
                {
                    if (OperatingSystem.IsWindows() && !MigrationExecHelper.aborted)
                        MigrationExecHelper.Run("winget", string.Format("install --name \"{0}\" --exact --silent --accept-package-agreements --accept-source-agreements", name));
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    // Without winget the program stays for the user to install.
                    Console.WriteLine("install " + name + ": " + e.Message);
                }
            }
            return applications.Count;
        }
    }
}
