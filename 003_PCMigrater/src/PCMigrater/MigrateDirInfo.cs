using System.Collections.Generic;

namespace PCMigrater
{
    /// <summary>
    /// The folders chosen on the folder page: the standard user folders, and the chosen paths of
    /// ExtCandidateDirs in ExtDirs.
    /// </summary>
    public class MigrateDirInfo
    {
        public bool MyDocuments;
        public bool MyVideo;
        public bool MyMusic;
        public bool MyPictures;
        public bool Download;
        public bool Desktop;
        public bool AppData;
        public bool SelectSpecificItem;
        public bool AllSelected;
        public List<string> ExtDirs = new List<string>();
        public List<string> ExtCandidateDirs = new List<string>();
    }
}
