using System;

namespace AppStore
{
    /// <summary>
    /// Build-wide settings: edition (THESET 1 Briveria, 2 Dorsalin, 3 ROG), colour set, names,
    /// paths and the store server. ARM and MumeEnabel are set at start by Bios.CheckCurArch.
    /// </summary>
    public static class PubDef
    {
        public static int THESET = 1;

        public static int CORLOR_SET = 0;

        public static bool ARM = false;

        public static bool MumeEnabel = true;

        public static string AppName = "MelvoTo";

        public static string VERSION = "1.0.0";

        public static string SoftChannel = "official";

        /// <summary>
        /// The store server; the environment variable APPSTORE_BASE_URL replaces it (e.g. a local
        /// test server on 127.0.0.1).
        /// </summary>
        public static string BaseRealUrl = Environment.GetEnvironmentVariable("APPSTORE_BASE_URL") ?? "https://store.example";

        public static string BaseDevUrl = Environment.GetEnvironmentVariable("APPSTORE_BASE_URL") ?? "https://dev.store.example";

        public static string MainUrlPath = "h5/main";

        public static string PriPath = "pri/index.html";

        public static string DelPath = "del/index.html";

        public static string AiPriPath = "aipri/index.html";

        public static string AiBookPath = "aibook/index.html";

        public static string FaqPath = "faq/index.html";

        public static string ConPath = "con/index.html";

        public static string PriCPath = "/index.html";

        /// <summary>Folder name under %APPDATA%, %TEMP% and the local app data.</summary>
        public static string AppDataPath = "MelvoTo";

        /// <summary>Folder name of the web cache; must start with a separator.</summary>
        public static string PATH_WEB_DIR = "\\web";

        /// <summary>Default download folder, put right after the system drive's root.</summary>
        public static string PATH_DOWNLOAD = "MelvoToDownload";

        /// <summary>Prefix of the flag files in the log folder.</summary>
        public static string FLAG = "mv";

        /// <summary>This program's process name.</summary>
        public static string PATH = "MelvoTo";

        public static string PcAiParams = "/S";
    }
}
