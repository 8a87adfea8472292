/*
 * Holds a code string and a size as public fields.
 */
using System.Security.Policy;

namespace AppStore.NetWork
{
    public class ConfigDetail
    {
        public string code;
        public int size;
    }
}
