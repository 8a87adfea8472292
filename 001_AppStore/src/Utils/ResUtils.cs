/*
 * Stores per-user string values under HKCU\SOFTWARE\AppStore and reads flags from three fixed keys
 * under HKLM. GetTheAppKey opens or creates the app key on every call. GetTheAppValue and
 * SaveTheAppValue close that handle when they are done. The HKLM checks return false whenever
 * their key or value is missing.
 */
using Microsoft.Win32;

namespace AppStore.Utils;

internal class ResUtils
{
    private static readonly string APPKEY = "AppStore";

    public static string GetVersion()
    {
        return PubDef.VERSION;
    }

    private static RegistryKey GetTheAppKey()
    {
        RegistryKey currentUser = Registry.CurrentUser;
        using RegistryKey registryKey = currentUser.OpenSubKey("SOFTWARE", writable: true);
        string[] subKeyNames = registryKey.GetSubKeyNames();
        if (subKeyNames != null)
        {
            // The match here is exact and case-sensitive. If the key exists with different casing,
            // the loop misses it, and CreateSubKey below opens that existing key instead of making
            // a new one.
            foreach (string text in subKeyNames)
            {
                if (text.Equals(APPKEY))
                {
                    return registryKey.OpenSubKey(text, writable: true);
                }
            }
        }
        // If creation fails, the caller gets null. GetTheAppValue then returns null and
        // SaveTheAppValue writes nothing.
        try
        {
            return registryKey.CreateSubKey(APPKEY);
        }
        catch
        {
            return null;
        }
    }

    public static string GetTheAppValue(string key)
    {
        RegistryKey theAppKey = GetTheAppKey();
        if (theAppKey == null)
        {
            return null;
        }
        // A missing name gives null. A value of a non-string kind, such as a DWORD, also ends as
        // null through the type test below.
        object value = theAppKey.GetValue(key);
        theAppKey.Close();
        if (value is string text)
        {
            return text;
        }
        return null;
    }

    public static void SaveTheAppValue(string key, string value)
    {
        RegistryKey theAppKey = GetTheAppKey();
        if (theAppKey != null)
        {
            // The value is written as REG_SZ, so GetTheAppValue reads it back through its string
            // test.
            theAppKey.SetValue(key, value, RegistryValueKind.String);
            theAppKey.Close();
        }
    }

    public static bool GetTheLianTypeIf()
    {
        // Returns true only when DorsalinThemeID under HKLM\SOFTWARE\BRIVERIA\DorsalinTheme equals "6A",
        // ignoring case.
        using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\BRIVERIA\\DorsalinTheme");
        if (registryKey == null)
        {
            return false;
        }
        string text = registryKey.GetValue("DorsalinThemeID") as string;
        if (text != null && "6A".Equals(text, System.StringComparison.InvariantCultureIgnoreCase))
        {
            return true;
        }
        return false;
    }

    public static bool GetDorsalinIf()
    {
        using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\BRIVERIA\\DorsalinTest");
        if (registryKey == null)
        {
            return false;
        }
        // The empty name reads the key's default value. Only a text equal to "True" in any casing,
        // such as "true" or "TRUE", gives true.
        string text = registryKey.GetValue("") as string;
        if (text != null && "True".Equals(text, System.StringComparison.InvariantCultureIgnoreCase))
        {
            return true;
        }
        return false;
    }

    public static bool GetRogIf()
    {
        using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\BRIVERIA\\RogTest");
        if (registryKey == null)
        {
            return false;
        }
        // Same rule as GetDorsalinIf, but for the RogTest key.
        string text = registryKey.GetValue("") as string;
        if (text != null && "True".Equals(text, System.StringComparison.InvariantCultureIgnoreCase))
        {
            return true;
        }
        return false;
    }
}
