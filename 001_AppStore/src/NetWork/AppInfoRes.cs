using System.Runtime.Serialization;

namespace AppStore.NetWork
{
    /// <summary>
    /// An app found installed on this PC.
    /// </summary>
    [DataContract]
    public class AppInfoRes
    {
        [DataMember(Name = "packageName")]
        public string packageName { get; set; }
        [DataMember(Name = "versionNo")]
        public string versionNo { get; set; }
        [DataMember(Name = "UnstallPath")]
        public string UnstallPath { get; set; }
        [DataMember(Name = "StartUp")]
        public string StartUp { get; set; }
        [DataMember(Name = "iconPath")]
        public string iconPath { get; set; }
        [DataMember(Name = "IsArm")]
        public bool IsArm { get; set; }
        [DataMember(Name = "HasGetMenu")]
        public bool HasGetMenu { get; set; }
    }

    /// <summary>
    /// Maps an installed program's local name to the store's package name.
    /// </summary>
    [DataContract]
    public class AppInfoMap
    {
        [DataMember(Name = "localName")]
        public string localName { get; set; }
        [DataMember(Name = "packageName")]
        public string packageName { get; set; }
    }

    /// <summary>
    /// An update the user chose to ignore ("所有版本" as versionNo ignores every version).
    /// </summary>
    [DataContract]
    public class AppInfoIgno
    {
        [DataMember(Name = "appName")]
        public string appName { get; set; }
        [DataMember(Name = "versionNo")]
        public string versionNo { get; set; }
        [DataMember(Name = "iconImg")]
        public string iconImg { get; set; }
    }

    [DataContract]
    public class AppDownloadRes
    {
        [DataMember(Name = "downloadUrl")]
        public string downloadUrl { get; set; }
        [DataMember(Name = "armDownloadUrl")]
        public string armDownloadUrl { get; set; }
        [DataMember(Name = "fileName")]
        public string fileName { get; set; }
        [DataMember(Name = "armFileName")]
        public string armFileName { get; set; }
    }
}
