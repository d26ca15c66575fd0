using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using AntiHackApp;
using Xunit;

namespace AntiHack.Tests
{
    /// <summary>
    /// Builds the form and runs a message loop with no main form, as Program does.
    /// </summary>
    public class TrayTests
    {
        [Fact]
        public void TrayIconIsShownAndItsExitEndsTheMessageLoop()
        {
            using var form = new Form1();
            var icon = (NotifyIcon)typeof(Form1).GetField("notifyIcon1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            Assert.True(icon.Visible);

            var click = new Timer { Interval = 100 };
            click.Tick += (s, e) => { click.Stop(); icon.ContextMenuStrip.Items[0].PerformClick(); };
            click.Start();
            // Ends the loop if the menu does not, so that a broken exit fails instead of hanging.
            var guard = new Timer { Interval = 10000 };
            guard.Tick += (s, e) => { guard.Stop(); Application.ExitThread(); };
            guard.Start();
            var watch = Stopwatch.StartNew();
            Application.Run();
            guard.Stop();

            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5));
            Assert.False(icon.Visible);
        }
    }
}
