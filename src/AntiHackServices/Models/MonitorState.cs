using System.Collections.Generic;

namespace AntiHackServices.Models
{
    /// <summary>
    /// The watched set, as the data file beside the program lists it.
    /// </summary>
    internal class MonitorList
    {
        public List<Application> Applications { get; set; } = new List<Application>();
        public List<MonitorFile> MonitorFiles { get; set; } = new List<MonitorFile>();
    }

    /// <summary>
    /// The recorded state and the locks, kept between runs. A null value or content stands for a
    /// registry value or file that did not exist.
    /// </summary>
    internal class MonitorState
    {
        public Dictionary<string, string> Associations { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, byte[]> Files { get; set; } = new Dictionary<string, byte[]>();
        public HashSet<string> LockedApplications { get; set; } = new HashSet<string>();
        public HashSet<string> LockedFiles { get; set; } = new HashSet<string>();
    }
}
