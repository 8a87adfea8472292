using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AppStore.NetWork
{
    /// <summary>
    /// An app's state as exchanged with the store's web pages.
    /// </summary>
    [DataContract]
    public class JSAppData
    {
        [DataMember(Name = "appId")]
        public int appId { get; set; }
        [DataMember(Name = "name")]
        public string name { get; set; }
        [DataMember(Name = "state")]
        public int state { get; set; }
        [DataMember(Name = "precent")]
        public int precent { get; set; }
        [DataMember(Name = "versionNo")]
        public string versionNo { get; set; }
        [DataMember(Name = "appType")]
        public int appType { get; set; }
        [DataMember(Name = "armFirst")]
        public bool armFirst { get; set; }
    }

    /// <summary>
    /// A download asked for by a web page.
    /// </summary>
    [DataContract]
    public class JSAppDownData
    {
        [DataMember(Name = "appId")]
        public int appId { get; set; }
        [DataMember(Name = "appName")]
        public string appName { get; set; }
        [DataMember(Name = "appType")]
        public int appType { get; set; }
        [DataMember(Name = "armFirst")]
        public bool armFirst { get; set; }
    }

    /// <summary>
    /// An app picked on the first-run recommendation card.
    /// </summary>
    [DataContract]
    public class StartRcmdApp
    {
        [DataMember(Name = "appId")]
        public int appId { get; set; }
        [DataMember(Name = "appName")]
        public string appName { get; set; }
    }

    /// <summary>
    /// A recommendation group for the first-run card.
    /// </summary>
    [DataContract]
    public class StartRcmdAppsRes
    {
        [DataMember(Name = "allSel")]
        public bool allSel { get; set; }
        // The group as the store server sends it, passed on to the card's page.
        [DataMember(Name = "workId")]
        public int workId { get; set; }
        [DataMember(Name = "title")]
        public string title { get; set; }
        [DataMember(Name = "apps")]
        public List<AppInfo> apps { get; set; }
    }
}
