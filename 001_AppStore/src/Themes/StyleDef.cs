/*
 * Keeps style values as strings: dialog heights for three login dialog modes, and two colour sets,
 * StyleDefB and StyleDefL, that share the same member names.
 */
using AppStore.Utils;
namespace AppStore.Themes
{
    class StyleDef
    {
        public static string Dialog_Login_Password_Height = "516";
        public static string Dialog_Login_Sms_Height = "476";
        public static string Dialog_Login_Ohter_Height = "486";
    }
    class StyleDefB
    {
        /// <summary>
        /// Colours are #AARRGGBB or #RRGGBB hex; CORLOR_NULL_COLOR has alpha 00 and so is fully
        /// transparent.
        /// </summary>
        public static   string CORLOR_MAIN      = "#FF0D68FD";
        public static   string CORLOR_PRO       = "#FFCFE1FF";
        public static   string CORLOR_SUB       = "#FFCFE1FF";
        public static   string CORLOR_ENTER_COLOR = "#1CC83D3D";
        public static   string CORLOR_NULL_COLOR = "#00000000";
        public static   string CORLOR_TIP_COLOR = "#999999";
    }
    class StyleDefL
    {
        /// <summary>
        /// Differs from StyleDefB only in CORLOR_MAIN and in the alpha of CORLOR_SUB.
        /// </summary>
        public static string CORLOR_MAIN = "#FFFFFF";
        public static string CORLOR_PRO = "#FFCFE1FF";
        public static string CORLOR_SUB = "#DDCFE1FF";
        public static string CORLOR_ENTER_COLOR = "#1CC83D3D";
        public static string CORLOR_NULL_COLOR = "#00000000";
        public static string CORLOR_TIP_COLOR = "#999999";
    }

}
