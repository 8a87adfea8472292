using System;

namespace PCMigrater.Helpers
{
    /// <summary>
    /// The migration's script in the store and the counts read back from it; the behaviour lands
    /// with issue #4.
    /// </summary>
    public static class ScriptTemplateHelper
    {
        public static void generateScipts(MigrateInfo info, string store)
        {
            throw new NotImplementedException("generateScipts: issue #4");
        }

        public static int GetExportDirNumber(string store)
        {
            throw new NotImplementedException("GetExportDirNumber: issue #4");
        }

        public static int GetExportSettingNumber(string store)
        {
            throw new NotImplementedException("GetExportSettingNumber: issue #4");
        }
    }
}
