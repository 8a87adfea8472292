namespace PCMigrater
{
    /// <summary>
    /// One migration's choices, passed from page to page: the way, the pairing code, the store on the
    /// disk, and what was chosen on the folder, application and settings pages.
    /// </summary>
    public class MigrateInfo
    {
        public MigrateChannel channel;
        public string MatchCode;
        public string MigrateDataPath;
        public long DiskFreeSpace;
        public MigrateDirInfo dirInfo = new MigrateDirInfo();
        public MigrateAppInfo appInfo = new MigrateAppInfo();
        public MigrateSettingInfo settingInfo = new MigrateSettingInfo();
    }
}
