using System.Collections.Generic;

namespace PCMigrater
{
    /// <summary>
    /// The programs chosen on the application page, by name.
    /// </summary>
    public class MigrateAppInfo
    {
        public List<string> ApplicationList = new List<string>();
        public bool SelectSpecificItem;
        public bool AllSelected;
    }
}
