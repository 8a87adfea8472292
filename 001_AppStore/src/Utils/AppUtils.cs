/*
 * Two field-only records: a name, path and arm flag, and a name with an untyped source.
 */
namespace AppStore.Utils
{
    public class StartMenuData
    {
        public string name;
        public string path;
        public bool arm;
    }
    
    public class AppIcon
    {
        public string name;
        public object source;
    }
}
