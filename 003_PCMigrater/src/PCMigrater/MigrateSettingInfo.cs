namespace PCMigrater
{
    /// <summary>
    /// The Windows settings chosen on the settings page.
    /// </summary>
    public class MigrateSettingInfo
    {
        public bool ThemesSettings;
        public bool DateLanguageSettings;
        public bool NetWorkSettings;
        public bool StartMenuSettings;
        public bool FavoriteSettings;
        public bool QuickLaunchSettings;
        public bool DirectorySettings;
        public bool AllSelected;
        public bool SelectSpecificItem;
    }
}
