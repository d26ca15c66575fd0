/*
 * Compares the watched default-application registry values and files against a baseline kept in a
 * JSON state file, together with which items are locked. Run records any missing baseline entries,
 * saves, checks once and starts the timer. Each check restores locked items silently and raises an
 * event for the rest. Handlers answer through the Revert and SyncUp methods, which copy the
 * baseline onto the live item or the live item onto the baseline, and each of them saves the state
 * at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AntiHackServices.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Toolkit.Mvvm.DependencyInjection;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace AntiHackServices.Services
{
    /// <summary>
    /// Watches the default applications' registry values and the files of the watched set. Changes
    /// are looked for once a second by a Windows Forms timer, so the events are raised on the
    /// thread that runs the message loop.
    /// </summary>
    public class MonitorService
    {
        /// <summary>
        /// Writable so callers can redirect them before construction; StatePath is also read by
        /// every Save.
        /// </summary>
        public static string MonitorListPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MonitorList.json");
        public static string StatePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AntiHack", "state.json");

        private readonly ILogger<MonitorService> _logger;
        private readonly List<Models.Application> _applications;
        private readonly List<MonitorFile> _files;
        /// <summary>
        /// Baseline values keyed by Id or by expanded path, plus the locked names and paths; shared
        /// by every check and every answer.
        /// </summary>
        private readonly MonitorState _state;
        private System.Windows.Forms.Timer _timer;

        /// <summary>
        /// Set while a change is being reported, so that the timer, which keeps ticking under a
        /// modal dialog, does not report it again.
        /// </summary>
        private bool _reporting;

        public event EventHandler<AssociationChangeEventArgs> AssociationChanged;
        public event EventHandler<MonitorFileChangeEventArgs> MonitorFileChanged;

        public MonitorService()
        {
            _logger = Ioc.Default.GetRequiredService<ILogger<MonitorService>>();
            var list = JsonConvert.DeserializeObject<MonitorList>(File.ReadAllText(MonitorListPath));
            _applications = list.Applications;
            _files = list.MonitorFiles;
            _state = File.Exists(StatePath) ? JsonConvert.DeserializeObject<MonitorState>(File.ReadAllText(StatePath)) : new MonitorState();

            foreach (var file in _files)
            {
                // Expanded before the lock lookup because RevertFiles stores this expanded form,
                // so a path written with %SystemRoot% is matched by its full text.
                file.Path = Environment.ExpandEnvironmentVariables(file.Path);
                file.IsLocked = _state.LockedFiles.Contains(file.Path);
            }
            foreach (var application in _applications)
            {
                application.IsLocked = _state.LockedApplications.Contains(application.Name);
            }
        }

        /// <summary>
        /// Records what is not recorded yet, reports what changed since the program last ran, then
        /// starts watching.
        /// </summary>
        public void Run()
        {
            // Only missing entries are read, so a baseline from an earlier run survives and a
            // value changed while the program was closed still differs from it.
            foreach (var association in _applications.SelectMany(a => a.AssociationList).Where(a => !_state.Associations.ContainsKey(Id(a))))
            {
                _state.Associations[Id(association)] = ReadValue(association);
            }
            foreach (var file in _files.Where(f => !_state.Files.ContainsKey(f.Path)))
            {
                _state.Files[file.Path] = ReadFile(file.Path);
            }
            Save();

            // Checking before the first tick reports such changes at once; every entry that Check
            // indexes has just been recorded.
            Check();
            _timer = new System.Windows.Forms.Timer { Interval = 1000 };
            _timer.Tick += (sender, e) => Check();
            _timer.Start();
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        public void RevertApplicationAssociation(Models.Application application)
        {
            foreach (var association in application.AssociationList)
            {
                // A null baseline makes WriteValue delete the value again.
                WriteValue(association, _state.Associations[Id(association)]);
            }
            // The lock chosen by the handler is stored, so later constructors restore IsLocked and
            // checks revert the application without an event.
            if (application.IsLocked)
            {
                _state.LockedApplications.Add(application.Name);
            }
            Save();
        }

        public void SyncUpApplicationAssociation(Models.Application application)
        {
            foreach (var association in application.AssociationList)
            {
                // The live value becomes the baseline, so the next check finds no difference.
                _state.Associations[Id(association)] = ReadValue(association);
            }
            Save();
        }

        public void RevertFiles(List<MonitorFile> files)
        {
            foreach (var file in files)
            {
                WriteFile(file.Path, _state.Files[file.Path]);
                if (file.IsLocked)
                {
                    _state.LockedFiles.Add(file.Path);
                }
            }
            Save();
        }

        public void SyncUpFiles(List<MonitorFile> files)
        {
            foreach (var file in files)
            {
                _state.Files[file.Path] = ReadFile(file.Path);
            }
            Save();
        }

        private void Check()
        {
            if (_reporting)
            {
                return;
            }

            _reporting = true;
            try
            {
                // One differing value marks the whole application, and a value that disappeared
                // reads as null and also differs. Example: recorded OldBrowser, live Hijacker.
                foreach (var application in _applications.Where(a => a.AssociationList.Any(x => ReadValue(x) != _state.Associations[Id(x)])))
                {
                    if (application.IsLocked)
                    {
                        _logger.LogWarning("Reverted a change to the locked default {Name}", application.Name);
                        RevertApplicationAssociation(application);
                    }
                    else
                    {
                        AssociationChanged?.Invoke(this, new AssociationChangeEventArgs(application));
                    }
                }

                // Every watched file is read in full on each tick and compared byte for byte.
                var changedFiles = _files.Where(f => !SameContent(ReadFile(f.Path), _state.Files[f.Path])).ToList();
                var lockedFiles = changedFiles.Where(f => f.IsLocked).ToList();
                if (lockedFiles.Count > 0)
                {
                    _logger.LogWarning("Reverted a change to the locked files {Paths}", string.Join(", ", lockedFiles.Select(f => f.Path)));
                    // Locked files are restored first, so a handler only ever receives unlocked
                    // files.
                    RevertFiles(lockedFiles);
                }
                // Except works on the same MonitorFile objects, and all unlocked changes go out in
                // one event.
                var reportedFiles = changedFiles.Except(lockedFiles).ToList();
                if (reportedFiles.Count > 0)
                {
                    MonitorFileChanged?.Invoke(this, new MonitorFileChangeEventArgs(reportedFiles));
                }
            }
            finally
            {
                // Cleared even when a handler throws; otherwise every later tick would return at
                // once.
                _reporting = false;
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StatePath));
            File.WriteAllText(StatePath, JsonConvert.SerializeObject(_state));
        }

        /// <summary>
        /// Example: key HKEY_CURRENT_USER\Software\X\UserChoice with value ProgId gives
        /// HKEY_CURRENT_USER\Software\X\UserChoice\ProgId.
        /// </summary>
        private static string Id(Association association) => association.KeyName + "\\" + association.ValueName;

        /// <summary>
        /// Null for a missing key or value, so absence is recorded and compared as null; other
        /// values compare by their ToString text.
        /// </summary>
        private static string ReadValue(Association association) => Registry.GetValue(association.KeyName, association.ValueName, null)?.ToString();

        private static void WriteValue(Association association, string value)
        {
            if (value != null)
            {
                Registry.SetValue(association.KeyName, association.ValueName, value);
                return;
            }

            // The value did not exist when it was recorded, so it is removed again.
            var separator = association.KeyName.IndexOf('\\');
            // Any root other than HKEY_LOCAL_MACHINE is opened as HKEY_CURRENT_USER. Example:
            // HKEY_CURRENT_USER\Software\A splits at index 17 into that root and Software\A.
            var root = association.KeyName.Substring(0, separator) == "HKEY_LOCAL_MACHINE" ? Registry.LocalMachine : Registry.CurrentUser;
            using (var key = root.OpenSubKey(association.KeyName.Substring(separator + 1), true))
            {
                // A missing key gives null and the false argument allows a missing value, so
                // deleting what is already gone does nothing.
                key?.DeleteValue(association.ValueName, false);
            }
        }

        private static byte[] ReadFile(string path) => File.Exists(path) ? File.ReadAllBytes(path) : null;

        private static void WriteFile(string path, byte[] content)
        {
            if (content != null)
            {
                File.WriteAllBytes(path, content);
            }
            else if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Two missing files match, a missing file and a present one differ, and present files
        /// match only byte for byte, so deleting or creating a watched file counts as a change.
        /// </summary>
        private static bool SameContent(byte[] first, byte[] second) => first == null ? second == null : second != null && first.SequenceEqual(second);
    }
}
