// Stand-in for the task dialog types and Application.SetHighDpiMode of .NET 5+ Windows Forms, which
// net48 and Mono lack: a plain Windows Forms dialog with only the members that the project calls.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms
{
    public enum HighDpiMode
    {
        DpiUnaware,
        SystemAware,
        PerMonitor,
        PerMonitorV2,
        DpiUnawareGdiScaled
    }

    public static class HighDpiExtensions
    {
        extension(Application)
        {
            /// <summary>
            /// Mono has no DPI awareness to set, so nothing changes and false is returned.
            /// </summary>
            public static bool SetHighDpiMode(HighDpiMode highDpiMode) => false;
        }
    }

    public enum TaskDialogIcon
    {
        None,
        ShieldWarningYellowBar
    }

    public enum TaskDialogStartupLocation
    {
        CenterScreen,
        CenterOwner
    }

    public enum TaskDialogExpanderPosition
    {
        AfterText,
        AfterFootnote
    }

    public class TaskDialogButton
    {
        public TaskDialogButton(string text, bool enabled, bool allowCloseDialog)
        {
            Text = text;
            Enabled = enabled;
            AllowCloseDialog = allowCloseDialog;
        }

        public string Text { get; set; }
        public bool Enabled { get; set; }
        public bool AllowCloseDialog { get; set; }
    }

    public class TaskDialogButtonCollection : Collection<TaskDialogButton>
    {
    }

    public class TaskDialogRadioButton
    {
        public string Text { get; set; }
        public bool Checked { get; set; }
    }

    public class TaskDialogRadioButtonCollection : Collection<TaskDialogRadioButton>
    {
        public TaskDialogRadioButton Add(string text)
        {
            var radioButton = new TaskDialogRadioButton { Text = text };
            Add(radioButton);
            return radioButton;
        }
    }

    public class TaskDialogExpander
    {
        public string Text { get; set; }
        public string CollapsedButtonText { get; set; }
        public string ExpandedButtonText { get; set; }
        public TaskDialogExpanderPosition Position { get; set; }
    }

    public class TaskDialogPage
    {
        public string Caption { get; set; }
        public string Heading { get; set; }
        public TaskDialogIcon Icon { get; set; }
        public TaskDialogButtonCollection Buttons { get; set; } = new TaskDialogButtonCollection();
        public TaskDialogButton DefaultButton { get; set; }
        public bool AllowCancel { get; set; }
        public TaskDialogRadioButtonCollection RadioButtons { get; set; } = new TaskDialogRadioButtonCollection();
        public TaskDialogExpander Expander { get; set; }
    }

    public static class TaskDialog
    {
        public static TaskDialogButton ShowDialog(TaskDialogPage page, TaskDialogStartupLocation startupLocation = TaskDialogStartupLocation.CenterOwner)
            => ShowDialog(IntPtr.Zero, page, startupLocation);

        /// <summary>
        /// Blocks until a button closes the dialog, then writes the chosen radio button back into
        /// the page. Closing it otherwise (only with AllowCancel) leaves the page as it was and
        /// returns null.
        /// </summary>
        public static TaskDialogButton ShowDialog(IntPtr hwndOwner, TaskDialogPage page, TaskDialogStartupLocation startupLocation = TaskDialogStartupLocation.CenterOwner)
        {
            // A cancel close returns null here, where Windows Forms returns
            // TaskDialogButton.Cancel.
            TaskDialogButton result = null;
            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(12) };
            // hwndOwner, startupLocation and page.Icon are ignored: the form is always centred on
            // the screen with no owner and shows no icon or yellow bar, whereas the Windows Forms
            // task dialog can centre on its owner and shows them.
            var form = new Form
            {
                Text = page.Caption,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterScreen,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimizeBox = false,
                MaximizeBox = false,
                TopMost = true
            };
            form.Controls.Add(layout);
            layout.Controls.Add(new Label { Text = page.Heading, AutoSize = true, Font = new Font(form.Font.FontFamily, 11f) });

            var radios = page.RadioButtons.Select(r => new RadioButton { Text = r.Text, Checked = r.Checked, AutoSize = true }).ToList();
            radios.ForEach(r => layout.Controls.Add(r));

            // Expander.Position is ignored: the details always sit after the radio buttons and
            // above the buttons, not after the text or footnote.
            if (page.Expander != null)
            {
                var details = new Label { Text = page.Expander.Text, AutoSize = true, Visible = false };
                var toggle = new Button { Text = page.Expander.CollapsedButtonText, AutoSize = true };
                toggle.Click += (s, e) =>
                {
                    details.Visible = !details.Visible;
                    toggle.Text = details.Visible ? page.Expander.ExpandedButtonText : page.Expander.CollapsedButtonText;
                };
                layout.Controls.Add(toggle);
                layout.Controls.Add(details);
            }

            var buttons = new FlowLayoutPanel { AutoSize = true };
            foreach (var pageButton in page.Buttons)
            {
                var button = new Button { Text = pageButton.Text, Enabled = pageButton.Enabled, AutoSize = true };
                button.Click += (s, e) =>
                {
                    if (!pageButton.AllowCloseDialog)
                    {
                        return;
                    }
                    result = pageButton;
                    form.Close();
                };
                buttons.Controls.Add(button);
                if (pageButton == page.DefaultButton)
                {
                    form.AcceptButton = button;
                }
            }
            layout.Controls.Add(buttons);

            form.FormClosing += (s, e) => e.Cancel = result == null && !page.AllowCancel;
            using (form)
            {
                form.ShowDialog();
            }

            if (result != null)
            {
                for (int i = 0; i < radios.Count; i++)
                {
                    page.RadioButtons[i].Checked = radios[i].Checked;
                }
            }
            return result;
        }
    }
}
