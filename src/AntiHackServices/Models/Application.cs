using System.Collections.Generic;

namespace AntiHackServices.Models
{
    /// <summary>
    /// A default application, watched through the registry values that choose it.
    /// </summary>
    public class Application
    {
        public string Name { get; set; }
        public List<Association> AssociationList { get; set; } = new List<Association>();
        public bool IsLocked { get; set; }
    }

    /// <summary>
    /// One registry value: KeyName is the full key path, from its root (HKEY_CURRENT_USER\...).
    /// </summary>
    public class Association
    {
        public string KeyName { get; set; }
        public string ValueName { get; set; }
    }
}
