using System.Runtime.Serialization;

namespace AppStore.NetWork
{
    /// <summary>
    /// The store client's own upgrade, as the server offers it.
    /// </summary>
    [DataContract]
    public class UpdateInfo
    {
        [DataMember(Name = "versionName")]
        public string versionName { get; set; }
        [DataMember(Name = "sizeStr")]
        public string sizeStr { get; set; }
        [DataMember(Name = "changeLog")]
        public string changeLog { get; set; }
        [DataMember(Name = "downloadUrl")]
        public string downloadUrl { get; set; }
        [DataMember(Name = "isEnforced")]
        public int isEnforced { get; set; }
    }

    /// <summary>
    /// Current versions of the privacy policy and the user agreement.
    /// </summary>
    [DataContract]
    public class ConfigPriDetail
    {
        [DataMember(Name = "privacy_version")]
        public string privacy_version { get; set; }
        [DataMember(Name = "user_version")]
        public string user_version { get; set; }
    }

    /// <summary>
    /// The emulator package the server offers.
    /// </summary>
    [DataContract]
    public class ConfigMumu
    {
        [DataMember(Name = "versionNo")]
        public string versionNo { get; set; }
        [DataMember(Name = "zipUrl")]
        public string zipUrl { get; set; }
        [DataMember(Name = "exeUrl")]
        public string exeUrl { get; set; }
    }
}
