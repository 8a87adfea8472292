/*
 * Builds the migration script on the old PC and reads it back. generateScipts turns the chosen
 * flags of a MigrateInfo into folder entries and named setting groups, clears the store's dirs and
 * settings subfolders and writes the script as indented JSON. ReadScript loads it again and the
 * export counts come from it. Resolve turns each folder entry into a path on the current PC; for
 * extra folders, Locate kept those inside the profile relative to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace PCMigrater.Helpers
{
    /// <summary>
    /// Writes what was chosen for one migration as a script (JSON) into the store; the new PC reads it back from
    /// the store it received.
    /// </summary>
    public static class ScriptTemplateHelper
    {
        /// <summary>
        /// The writer and ReadScript both use this name, so a store is found only under it.
        /// </summary>
        internal const string ScriptFile = "MigrationScript.json";

        /// <summary>
        /// A folder by the known folder it lies in (Folder, a SpecialFolder name or "Downloads"; empty when
        /// absolute) and its path from there, so that it lands in the same known place on the other PC.
        /// </summary>
        internal class ScriptDir
        {
            public string Name { get; set; }
            public string Folder { get; set; }
            public string Path { get; set; }
        }

        /// <summary>
        /// One named setting group: the registry keys to carry as HKCU-prefixed text, the folders
        /// that go with them, and a time zone that only the date and language group fills.
        /// </summary>
        internal class ScriptSetting
        {
            public string Name { get; set; }
            public List<string> Keys { get; set; } = new List<string>();
            public List<ScriptDir> Dirs { get; set; } = new List<ScriptDir>();
            public string TimeZone { get; set; }
        }

        /// <summary>
        /// Property names become the JSON keys, so renaming one stops stores already written from
        /// reading back.
        /// </summary>
        internal class MigrationScript
        {
            public List<ScriptDir> Dirs { get; set; } = new List<ScriptDir>();
            public List<ScriptSetting> Settings { get; set; } = new List<ScriptSetting>();
        }

        public static void generateScipts(MigrateInfo info, string store)
        {
            MigrationScript script = new MigrationScript();
            MigrateDirInfo dirs = info.dirInfo;
            // Folder values are Environment.SpecialFolder names that Resolve parses back, except
            // "Downloads", which has no such member; an empty path means the known folder itself.
            if (dirs.MyDocuments) script.Dirs.Add(Known("My Documents", "Personal", ""));
            if (dirs.MyVideo) script.Dirs.Add(Known("My Video", "MyVideos", ""));
            if (dirs.MyMusic) script.Dirs.Add(Known("My Music", "MyMusic", ""));
            if (dirs.MyPictures) script.Dirs.Add(Known("My Pictures", "MyPictures", ""));
            if (dirs.Download) script.Dirs.Add(Known("Download", "Downloads", ""));
            if (dirs.Desktop) script.Dirs.Add(Known("Desktop", "Desktop", ""));
            if (dirs.AppData) script.Dirs.Add(Known("App Data", "ApplicationData", ""));
            // Extra folders arrive as full paths and go through Locate, so one under the profile
            // stays relative to it.
            foreach (string dir in dirs.ExtDirs)
                script.Dirs.Add(Locate(dir));

            MigrateSettingInfo settings = info.settingInfo;
            const string explorer = @"HKCU\Software\Microsoft\Windows\CurrentVersion\Explorer\";
            if (settings.ThemesSettings)
                script.Settings.Add(Setting("ThemesSettings", @"HKCU\Software\Microsoft\Windows\CurrentVersion\Themes", @"HKCU\Control Panel\Desktop", @"HKCU\Control Panel\Colors", @"HKCU\Control Panel\Cursors"));
            if (settings.DateLanguageSettings)
            {
                ScriptSetting setting = Setting("DateLanguageSettings", @"HKCU\Control Panel\International", @"HKCU\Keyboard Layout", @"HKCU\Control Panel\Input Method");
                // Records the Windows zone id of this PC, carried only with the date and language
                // group.
                setting.TimeZone = TimeZoneInfo.Local.Id;
                script.Settings.Add(setting);
            }
            if (settings.NetWorkSettings)
                script.Settings.Add(Setting("NetWorkSettings", @"HKCU\Software\Microsoft\Windows\CurrentVersion\Internet Settings", @"HKCU\Network"));
            if (settings.StartMenuSettings)
                script.Settings.Add(Setting("StartMenuSettings", explorer + "StartPage", explorer + "StartPage2").With(Known("Start Menu", "StartMenu", "")));
            if (settings.FavoriteSettings)
                script.Settings.Add(Setting("FavoriteSettings", explorer + @"MenuOrder\Favorites").With(Known("Favorites", "Favorites", "")));
            if (settings.QuickLaunchSettings)
                script.Settings.Add(Setting("QuickLaunchSettings", explorer + "Taskband").With(Known("Quick Launch", "ApplicationData", @"Microsoft\Internet Explorer\Quick Launch")));
            if (settings.DirectorySettings)
                script.Settings.Add(Setting("DirectorySettings", explorer + "Advanced", explorer + "CabinetState"));

            // A store used before keeps nothing of the last migration.
            foreach (string part in new[] { "dirs", "settings" })
            {
                if (Directory.Exists(Path.Combine(store, part)))
                    Directory.Delete(Path.Combine(store, part), true);
            }
            Directory.CreateDirectory(store);
            // An existing script file is overwritten.
            File.WriteAllText(Path.Combine(store, ScriptFile), JsonSerializer.Serialize(script, new JsonSerializerOptions { WriteIndented = true }));
        }

        public static int GetExportDirNumber(string store)
        {
            MigrationScript script = ReadScript(store);
            // Counts only top-level folders, not those attached to settings; a store without a
            // script gives 0.
            return script == null ? 0 : script.Dirs.Count;
        }

        public static int GetExportSettingNumber(string store)
        {
            MigrationScript script = ReadScript(store);
            return script == null ? 0 : script.Settings.Count;
        }

        /// <summary>
        /// The script of a store, or null when the store holds none (cleared by an abort).
        /// </summary>
        internal static MigrationScript ReadScript(string store)
        {
            string file = Path.Combine(store, ScriptFile);
            // Properties missing from the file keep their initializers, so the lists are empty
            // rather than null.
            return File.Exists(file) ? JsonSerializer.Deserialize<MigrationScript>(File.ReadAllText(file)) : null;
        }

        /// <summary>
        /// Where a script's folder is on this PC.
        /// </summary>
        internal static string Resolve(ScriptDir dir)
        {
            if (string.IsNullOrEmpty(dir.Folder))
                return dir.Path;
            // Downloads comes from KnownFolders of the Windows API Code Pack. DoNotVerify returns
            // the path even when the folder does not exist, and Enum.Parse throws on a name that
            // is not a SpecialFolder member.
            string folder = dir.Folder == "Downloads"
                ? Microsoft.WindowsAPICodePack.Shell.KnownFolders.Downloads.Path
                : Environment.GetFolderPath(Enum.Parse<Environment.SpecialFolder>(dir.Folder), Environment.SpecialFolderOption.DoNotVerify);
            return Path.Combine(folder, dir.Path);
        }

        /// <summary>
        /// A folder given by its full path: kept relative to the user's profile when it lies in it.
        /// </summary>
        internal static ScriptDir Locate(string dir)
        {
            string profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string relative = Path.GetRelativePath(profile, Path.GetFullPath(dir));
            if (!Path.IsPathRooted(relative) && !relative.StartsWith(".."))
                return Known(dir, "UserProfile", relative);
            return new ScriptDir { Name = dir, Folder = "", Path = Path.GetFullPath(dir) };
        }

        private static ScriptDir Known(string name, string folder, string path)
        {
            return new ScriptDir { Name = name, Folder = folder, Path = path };
        }

        private static ScriptSetting Setting(string name, params string[] keys)
        {
            return new ScriptSetting { Name = name, Keys = new List<string>(keys) };
        }

        /// <summary>
        /// Extension method that returns the same setting, so the calls in generateScipts can
        /// chain.
        /// </summary>
        private static ScriptSetting With(this ScriptSetting setting, ScriptDir dir)
        {
            setting.Dirs.Add(dir);
            return setting;
        }
    }
}
