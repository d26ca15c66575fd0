/*
 * Sets up the dependency container, hooks a crash logger, then starts a MonitorService whose two
 * change events drive the user interaction. Main then runs a Windows Forms message loop without a
 * main form, and stops the monitor once that loop ends. Each event shows the same three-choice
 * task dialog and maps the choice to one of three monitor calls. The first choice reverts the
 * change, the second marks it locked and then reverts, and the third syncs the monitor up to the
 * new state. LoggerContainer resolves its logger from Ioc.Default, so the container must be
 * configured before any logger is created.
 */
using AntiHackServices;
using AntiHackServices.Extensions;
using AntiHackServices.Models;
using AntiHackServices.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Toolkit.Mvvm.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;

namespace AntiHackApp
{
    static class Program
    {
        /// <summary>
        /// Shared between Main and both event handlers, which call back into it to revert or sync
        /// what they report.
        /// </summary>
        private static MonitorService _monitor = null;

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Must run first, because the crash handler and the startup logger both build a
            // LoggerContainer that resolves from Ioc.Default.
            _initIoc();
            _setUnhandledExceptionHandler();

            // Initialize
            ILogger<LoggerContainer> logger = new LoggerContainer().Logger;
            logger.LogInformation("AntiHack Startup");

            _monitor = new MonitorService();
            logger.LogInformation("Monitor Service Initialize");
            _monitor.AssociationChanged += onAssociationChanged;
            _monitor.MonitorFileChanged += onMonitorFileChanged;
            _monitor.Run();
            logger.LogInformation("Monitor Service StartUp");

            System.Windows.Forms.Application.SetHighDpiMode(HighDpiMode.SystemAware);
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            // The form is built but not passed to Run, so it is never shown. Building it still
            // creates the visible tray icon, whose Exit item ends the loop.
            var form1 = new Form1();

            // The loop has no main form, so it returns only after Application.Exit is called, for
            // example from the tray menu or the crash handler.
            System.Windows.Forms.Application.Run();
            _monitor.Stop();
        }

        private static void _initIoc()
        {
            var serviceCollection = new ServiceCollection().AddCommonServices();

            //set isocontainer
            Ioc.Default.ConfigureServices(serviceCollection.BuildServiceProvider());
        }

        /// <summary>
        /// ex is null when the thrown object is not an Exception. Any failure while logging is
        /// swallowed, so the handler itself cannot throw.
        /// </summary>
        private static void _unhandledExceptionHandler(Exception? ex, bool isTerminating)
        {
            ILogger<LoggerContainer> logger = new LoggerContainer().Logger;
            try {
                if (ex == null) {
                    if (logger != null)
                        logger.LogCritical("Caught unhandle exception: exception object is unknown");
                } else {
                    if (logger != null)
                        logger.LogCritical(ex, "Caught unhandle exception");
                }
            } catch {
                // ignored
            }
            // Non-terminating exceptions are only logged, and the loop keeps running.
            if (isTerminating)
                System.Windows.Forms.Application.Exit();
        }


        private static void _setUnhandledExceptionHandler()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                _unhandledExceptionHandler(e.ExceptionObject as Exception, e.IsTerminating);
        }

        /// <summary>
        /// Blocks until the dialog closes, then returns the page so callers can read which radio
        /// button is checked. Index 0 is block (checked by default), 1 is always block and 2 is
        /// allow.
        /// </summary>
        private static TaskDialogPage ShowDialogPage(string warningText, string details)
        {
            var radioButtons = new TaskDialogRadioButtonCollection() {
                    new TaskDialogRadioButton(){Text="阻止", Checked = true},
                    "始终阻止",
                    "允许"
            };
            var okButton = new TaskDialogButton("确定", true, true);
            var page = new TaskDialogPage() {
                Caption = "反劫持提示",
                Heading = warningText,
                Icon = System.Windows.Forms.TaskDialogIcon.ShieldWarningYellowBar,
                RadioButtons = radioButtons
            };
            page.Buttons.Add(okButton);
            page.AllowCancel = true;
            page.Expander = new TaskDialogExpander {
                Text = details,
                CollapsedButtonText = "显示更多详细信息",
                ExpandedButtonText = "隐藏更多详细信息",
                Position = TaskDialogExpanderPosition.AfterFootnote

            };

            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.TaskDialog.ShowDialog(page, TaskDialogStartupLocation.CenterOwner);
            return page;
        }

        static void onAssociationChanged(object sender, AssociationChangeEventArgs e)
        {
            AntiHackServices.Models.Application changedApp = e.ChangedApplication;

            /* Get dialog */
            string title = "检测到您的默认" + changedApp.Name + "被篡改，是否允许？";
            // Key names are joined by newlines after the prefix, so two keys give the prefix, the
            // first key, a newline, then the second key.
            string details = "篡改位置: " + string.Join("\n", changedApp.AssociationList.Select(item => item.KeyName));

            TaskDialogPage page = ShowDialogPage(title, details);

            if (page.RadioButtons[0].Checked) {
                _monitor.RevertApplicationAssociation(changedApp);
            } else if (page.RadioButtons[1].Checked) {
                // The locked flag is set on the same object before it is handed to the revert
                // call.
                changedApp.IsLocked = true;
                _monitor.RevertApplicationAssociation(changedApp);
            } else { //sync up
                _monitor.SyncUpApplicationAssociation(changedApp);
            }
        }

        private static void onMonitorFileChanged(object sender, MonitorFileChangeEventArgs e)
        {
            List<MonitorFile> changedFileList = e.ChangedFileList;

            /* Get dialog */
            string title = changedFileList[0].WarningText;
            string details = "篡改位置: " + string.Join("\n", changedFileList.Select(item => item.Path));
            TaskDialogPage page = ShowDialogPage(title, details);

            if (page.RadioButtons[0].Checked) { //阻止
                _monitor.RevertFiles(changedFileList);
            } else if (page.RadioButtons[1].Checked) { //始终阻止
                // Every file in the batch is marked locked before the single revert call.
                foreach (var file in changedFileList) {
                    file.IsLocked = true;
                }
                _monitor.RevertFiles(changedFileList);
            } else { //sync up
                _monitor.SyncUpFiles(changedFileList);
            }
        }

    }

    /// <summary>
    /// Only serves as the category type for ILogger; constructing it requires the container from
    /// _initIoc.
    /// </summary>
    public class LoggerContainer
    {
        public ILogger<LoggerContainer> Logger;

        public LoggerContainer()
        {
            Logger = Ioc.Default.GetRequiredService<ILogger<LoggerContainer>>();
        }
    }
}
