/*
 * Describes one store app as the server sends it, plus local download state, with each member
 * bound to a fixed JSON key by its DataMember name.
 */
using System.Runtime.Serialization;

namespace AppStore.NetWork
{
    /// <summary>
    /// An app as the server describes it, with the local download/install state kept beside it
    /// (saved with the download list, so every member is a DataMember).
    /// </summary>
    [DataContract]
    public class AppInfo
    {
        /// <summary>
        /// The Name values are the keys used on the wire and in the saved download list. If one
        /// changes, that member stays at its default when older data is read.
        /// </summary>
        [DataMember(Name = "appId")]
        public int appId { get; set; }
        [DataMember(Name = "appName")]
        public string appName { get; set; }
        [DataMember(Name = "appType")]
        public int appType { get; set; }
        [DataMember(Name = "versionNo")]
        public string versionNo { get; set; }
        [DataMember(Name = "iconImg")]
        public string iconImg { get; set; }
        [DataMember(Name = "downloadUrl")]
        public string downloadUrl { get; set; }
        [DataMember(Name = "armDownloadUrl")]
        public string armDownloadUrl { get; set; }
        [DataMember(Name = "armVersionNo")]
        public string armVersionNo { get; set; }
        [DataMember(Name = "sizeStr")]
        public string sizeStr { get; set; }
        /// <summary>
        /// armSize is a number, while the x64 size comes only as text in sizeStr.
        /// </summary>
        [DataMember(Name = "armSize")]
        public long armSize { get; set; }
        [DataMember(Name = "armSizeStr")]
        public string armSizeStr { get; set; }
        [DataMember(Name = "appSubtitle")]
        public string appSubtitle { get; set; }
        [DataMember(Name = "updateFlg")]
        public int updateFlg { get; set; }
        [DataMember(Name = "X64First")]
        public bool X64First { get; set; }
        /// <summary>
        /// Like the other members, these are written out with the download list and read back on
        /// the next run. A value set here survives a restart only after SaveTheDownloadApps or
        /// SaveheDownloadAppsSetting has run.
        /// </summary>
        [DataMember(Name = "State")]
        public int State { get; set; }
        [DataMember(Name = "ErrCode")]
        public int ErrCode { get; set; }
        [DataMember(Name = "upPercent")]
        public int upPercent { get; set; }
        [DataMember(Name = "PeaceStr")]
        public string PeaceStr { get; set; }
        [DataMember(Name = "UseArm")]
        public bool UseArm { get; set; }
        [DataMember(Name = "DownLoadPath")]
        public string DownLoadPath { get; set; }
        [DataMember(Name = "RealSize")]
        public long RealSize { get; set; }
    }
}
