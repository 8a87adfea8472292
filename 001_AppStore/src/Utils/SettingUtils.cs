using System;
using System.Runtime.Serialization;
using AppStore.Properties;

namespace AppStore.Utils;

internal class SettingUtils
{
    [DataContract]
    public class Setting
    {
        [DataMember(Name = "DownloadPath")]
        public string DownloadPath;

        [DataMember(Name = "AutoUpdate")]
        public int AutoUpdate;

        [DataMember(Name = "PackageDel")]
        public int PackageDel;

        [DataMember(Name = "ClosePathX")]
        public int ClosePathX;

        [DataMember(Name = "Device")]
        public string Device;

        [DataMember(Name = "HasChangeDir")]
        public int HasChangeDir;

        [DataMember(Name = "AiClick")]
        public int AiClick;
    }

    private static Setting TheSettingsValue;

    /// <summary>
    /// Reset restores defaults, which would bring back UpgradeRequired; it is cleared again before
    /// saving so no settings upgrade is triggered on the next start. The cached settings are
    /// dropped, so the next read parses the reset data.
    /// </summary>
    public static void ClearAllCache()
    {
        TheSettingsValue = null;
        Settings.Default.Reset();
        Settings.Default.UpgradeRequired = false;
        Settings.Default.Save();
    }

    public static Setting TheSettings
    {
        get
        {
            // Settings are parsed once and cached; after that, changes to Settings.Default.SetData
            // are not read again until ClearAllCache drops the cache.
            if (TheSettingsValue == null)
            {
                try
                {
                    TheSettingsValue = (Setting)NetWorks.JsonToObject(Settings.Default.SetData, new Setting());
                }
                catch
                {
                    // Unreadable stored settings: the defaults are built below.
                }
            }
            if (TheSettingsValue == null)
            {
                CreateDefaultSettings();
            }
            // A stored device id that fails the serial check is replaced and saved, so the id sent
            // in request headers always passes that check here.
            if (!Bios.CheckSerialNumber(TheSettingsValue.Device))
            {
                TheSettingsValue.Device = GetTheDeviceStr();
                SaveTheSettings();
            }
            return TheSettingsValue;
        }
        set
        {
            TheSettingsValue = value;
            SaveTheSettings();
        }
    }

    private static string GetTheDeviceStr()
    {
        string serialNumber = Bios.GetSerialNumber();
        if (!Bios.CheckSerialNumber(serialNumber))
        {
            // Fallback id when no valid serial exists, for example "NR20240101120000" followed by
            // five random digits from 10000 to 99998.
            int value = new Random().Next(10000, 99999);
            serialNumber = "NR" + DateTime.Now.ToString("yyyyMMddHHmmss") + value;
        }
        return serialNumber;
    }

    private static void SaveTheSettings()
    {
        try
        {
            string data = NetWorks.ObjectToJson(TheSettingsValue);
            Settings.Default.SetData = data;
            Settings.Default.Save();
        }
        catch
        {
        }
    }

    private static void CreateDefaultSettings()
    {
        string theDeviceStr = GetTheDeviceStr();
        // Defaults are not saved here; they are saved only if the Device check then triggers
        // SaveTheSettings or the setter is used.
        TheSettingsValue = new Setting
        {
            DownloadPath = Files.FILE_NEW_OWNLOAD_PATH,
            PackageDel = 1,
            AutoUpdate = 1,
            ClosePathX = 0,
            HasChangeDir = 1,
            Device = theDeviceStr
        };
    }
}
