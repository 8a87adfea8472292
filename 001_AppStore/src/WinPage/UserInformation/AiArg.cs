/*
 * Data contract with five values (tk, cdd, sid, isDorsalin, color), each serialized under a name
 * equal to its property, so renaming a property leaves its key unchanged.
 */
using System.Runtime.Serialization;

namespace AppStore.WinPage.UserInformation
{
    /// <summary>
    /// The argument handed to the AI assistant.
    /// </summary>
    [DataContract]
    public class AiArg
    {
        [DataMember(Name = "tk")]
        public string tk { get; set; }
        [DataMember(Name = "cdd")]
        public string cdd { get; set; }
        [DataMember(Name = "sid")]
        public int sid { get; set; }
        [DataMember(Name = "isDorsalin")]
        public bool isDorsalin { get; set; }
        [DataMember(Name = "color")]
        public int color { get; set; }
    }
}
