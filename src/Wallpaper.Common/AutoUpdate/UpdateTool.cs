/*
 * Asks the user a yes/no question in a Windows Forms task dialog and reports whether the
 * affirmative button was chosen; WallpaperUpdateClient uses it to confirm updates.
 */
using System;
using System.Windows.Forms;

namespace Wallpaper.Common.AutoUpdate
{
    public static class UpdateTool
    {
        public static bool ShowUpdateDialog(string title, string content)
        {

            TaskDialogButton yesButton = new("是", true, true);
            TaskDialogButton noButton = new("否", true, true);
            // Cancel is disabled, so the dialog can only close through one of the two buttons.
            TaskDialogPage page = new()
            {
                Caption = title,
                Heading = content,
                Buttons = { noButton, yesButton },
                DefaultButton = yesButton,
                AllowCancel = false
            };
            Application.EnableVisualStyles();
            var result = TaskDialog.ShowDialog(IntPtr.Zero, page, TaskDialogStartupLocation.CenterOwner);

            return result == yesButton;
        }
    }
}
