/*
 * Holds a watched file's path, its warning text and whether it is locked.
 */
namespace AntiHackServices.Models
{
    public class MonitorFile
    {
        public string Path { get; set; }
        public string WarningText { get; set; }
        public bool IsLocked { get; set; }
    }
}
