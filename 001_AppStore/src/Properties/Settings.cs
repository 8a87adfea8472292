/*
 * Typed access to per-user settings kept by ApplicationSettingsBase, each property reading and
 * writing the base indexer under its own name.
 */
using System.Configuration;

namespace AppStore.Properties
{
    /// <summary>
    /// The user's stored settings (consent, document versions, settings, login cache).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized. Every caller shares it through Default.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Agreen
        {
            // Each key string must match its property name, because the base class finds the
            // setting by the property it was declared on. Values set here stay in memory until
            // Save is called.
            get { return (string)this["Agreen"]; }
            set { this["Agreen"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PriVersion
        {
            get { return (string)this["PriVersion"]; }
            set { this["PriVersion"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UsrVersion
        {
            get { return (string)this["UsrVersion"]; }
            set { this["UsrVersion"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SetData
        {
            get { return (string)this["SetData"]; }
            set { this["SetData"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LogginInfo
        {
            get { return (string)this["LogginInfo"]; }
            set { this["LogginInfo"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UserInfo
        {
            get { return (string)this["UserInfo"]; }
            set { this["UserInfo"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string AiPcSet
        {
            get { return (string)this["AiPcSet"]; }
            set { this["AiPcSet"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            // Unlike the string settings, which start empty, this one starts as true in a fresh
            // user store.
            get { return (bool)this["UpgradeRequired"]; }
            set { this["UpgradeRequired"] = value; }
        }
    }
}
