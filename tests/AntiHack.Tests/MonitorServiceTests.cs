/*
 * Drives MonitorService against a real HKEY_CURRENT_USER key and a temporary file, covering four
 * cases: reverting or keeping a change, silent reverts of locked items across instances, and
 * reports at start-up for changes made while stopped. Each test points the monitor's static list
 * and state paths into its own folder before building a monitor. It then counts the lines its
 * handlers add to _reports, and because the paths are static the tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AntiHackServices.Extensions;
using AntiHackServices.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Toolkit.Mvvm.DependencyInjection;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AntiHack.Tests
{
    /// <summary>
    /// Each test watches a registry key and a file of its own, answers the change events as
    /// Program does, and pumps the message loop that the monitor's timer runs on.
    /// </summary>
    public class MonitorServiceTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "antihack-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Fresh GUID names keep each test's key and folder apart from other runs and from real
        /// settings.
        /// </summary>
        private readonly string _subKey = @"Software\AntiHackTests\" + Guid.NewGuid().ToString("N");
        private readonly string _keyName;
        private readonly string _file;
        private readonly List<string> _reports = new List<string>();

        static MonitorServiceTests()
        {
            // The monitor's constructor resolves its logger from Ioc.Default, so the container is
            // configured once before any test builds one.
            Ioc.Default.ConfigureServices(new ServiceCollection().AddCommonServices().BuildServiceProvider());
        }

        public MonitorServiceTests()
        {
            Directory.CreateDirectory(_folder);
            _keyName = @"HKEY_CURRENT_USER\" + _subKey + @"\UserChoice";
            _file = Path.Combine(_folder, "hosts");
            File.WriteAllText(_file, "127.0.0.1 localhost");
            Registry.SetValue(_keyName, "ProgId", "OldBrowser");
            MonitorService.MonitorListPath = Path.Combine(_folder, "MonitorList.json");
            // The state folder does not exist yet, so Save has to create it.
            MonitorService.StatePath = Path.Combine(_folder, "state", "state.json");
            // One application with the ProgId value and one file; backslashes are doubled to make
            // valid JSON strings.
            File.WriteAllText(MonitorService.MonitorListPath,
                "{\"Applications\":[{\"Name\":\"浏览器\",\"AssociationList\":[{\"KeyName\":\"" + _keyName.Replace(@"\", @"\\") + "\",\"ValueName\":\"ProgId\"}]}],"
                + "\"MonitorFiles\":[{\"Path\":\"" + _file.Replace(@"\", @"\\") + "\",\"WarningText\":\"hosts\"}]}");
        }

        public void Dispose()
        {
            // The false argument keeps cleanup quiet if the key is already gone.
            Registry.CurrentUser.DeleteSubKeyTree(_subKey, false);
            Directory.Delete(_folder, true);
        }

        private static string ProgId(string keyName) => (string)Registry.GetValue(keyName, "ProgId", null);

        /// <summary>
        /// The until check runs before each round, so Pump(5, () =&gt; _reports.Count &gt; 0)
        /// returns as soon as a report arrives or after 5 seconds.
        /// </summary>
        private static void Pump(double seconds, Func<bool> until = null)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds && (until == null || !until()))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Answers as Program does: 0 blocks, 1 always blocks, 2 allows.
        /// </summary>
        private MonitorService Start(Func<int> choice)
        {
            var monitor = new MonitorService();
            monitor.AssociationChanged += (s, e) =>
            {
                _reports.Add(e.ChangedApplication.Name + ": " + string.Join(",", e.ChangedApplication.AssociationList.Select(a => a.KeyName)));
                var answer = choice();
                if (answer == 2)
                {
                    monitor.SyncUpApplicationAssociation(e.ChangedApplication);
                    return;
                }
                // Answer 0 clears IsLocked and answer 1 sets it before the revert, which is what
                // stores the lock in the state file.
                e.ChangedApplication.IsLocked = answer == 1;
                monitor.RevertApplicationAssociation(e.ChangedApplication);
            };
            monitor.MonitorFileChanged += (s, e) =>
            {
                _reports.Add(e.ChangedFileList[0].WarningText + ": " + string.Join(",", e.ChangedFileList.Select(f => f.Path)));
                var answer = choice();
                if (answer == 2)
                {
                    monitor.SyncUpFiles(e.ChangedFileList);
                    return;
                }
                e.ChangedFileList.ForEach(f => f.IsLocked = answer == 1);
                monitor.RevertFiles(e.ChangedFileList);
            };
            monitor.Run();
            return monitor;
        }

        [Fact]
        public void AssociationChangeIsReportedOnceAndRevertedOrKept()
        {
            // The first answer waits as an open dialog would, while the timer keeps ticking.
            var answers = new Queue<int>(new[] { 0, 2 });
            // Pumping for 2.5 seconds lets two or more ticks fall due while the value is still
            // changed; only one report is expected because ticks are ignored while a handler runs.
            var monitor = Start(() => { Pump(2.5); return answers.Dequeue(); });

            Registry.SetValue(_keyName, "ProgId", "Hijacker");
            Pump(5, () => _reports.Count > 0);
            Assert.Equal(new[] { "浏览器: " + _keyName }, _reports);
            Assert.Equal("OldBrowser", ProgId(_keyName));

            Registry.SetValue(_keyName, "ProgId", "NewBrowser");
            Pump(5, () => _reports.Count > 1);
            // Ticks after the second answer must stay quiet, since SyncUp made NewBrowser the
            // baseline.
            Pump(1.5);
            monitor.Stop();
            Assert.Equal(2, _reports.Count);
            Assert.Equal("NewBrowser", ProgId(_keyName));
        }

        [Fact]
        public void FileChangeIsReportedAndRevertedOrKept()
        {
            var answers = new Queue<int>(new[] { 0, 2 });
            var monitor = Start(() => answers.Dequeue());

            File.AppendAllText(_file, "\n1.2.3.4 example.com");
            Pump(5, () => _reports.Count > 0);
            Assert.Equal(new[] { "hosts: " + _file }, _reports);
            // The revert restores the recorded bytes, dropping the appended line.
            Assert.Equal("127.0.0.1 localhost", File.ReadAllText(_file));

            File.AppendAllText(_file, "\n5.6.7.8 example.org");
            Pump(5, () => _reports.Count > 1);
            Pump(1.5);
            monitor.Stop();
            Assert.Equal(2, _reports.Count);
            Assert.Equal("127.0.0.1 localhost\n5.6.7.8 example.org", File.ReadAllText(_file));
        }

        [Fact]
        public void LockedItemsAreRevertedWithoutAnEvent()
        {
            // Answer 1 locks each item while reverting it, giving one report for the key and one
            // for the file.
            var monitor = Start(() => 1);
            Registry.SetValue(_keyName, "ProgId", "Hijacker");
            File.AppendAllText(_file, "\n1.2.3.4 example.com");
            Pump(5, () => _reports.Count > 1);
            monitor.Stop();
            Assert.Equal(2, _reports.Count);

            // The locks outlast the monitor that set them.
            monitor = Start(() => 2);
            Registry.SetValue(_keyName, "ProgId", "Hijacker");
            File.AppendAllText(_file, "\n1.2.3.4 example.com");
            Pump(3, () => ProgId(_keyName) == "OldBrowser" && File.ReadAllText(_file) == "127.0.0.1 localhost");
            monitor.Stop();
            Assert.Equal(2, _reports.Count);
            Assert.Equal("OldBrowser", ProgId(_keyName));
            Assert.Equal("127.0.0.1 localhost", File.ReadAllText(_file));
        }

        [Fact]
        public void ChangeMadeWhileNotRunningIsReportedByTheNextRun()
        {
            Start(() => 0).Stop();
            Registry.SetValue(_keyName, "ProgId", "Hijacker");

            // Run checks once before returning, so the second monitor reports and reverts the
            // change without any pumping.
            Start(() => 0).Stop();

            Assert.Single(_reports);
            Assert.Equal("OldBrowser", ProgId(_keyName));
        }
    }
}
