using System.Runtime.Serialization;

namespace AppStore.NetWork.HttpBean
{
    /// <summary>
    /// The logout reply; callers only check it is not null.
    /// </summary>
    [DataContract]
    public class LogoutInfo
    {
    }
}
