/*
 * Starts the desktop program: it builds the service container, applies a wallpaper from a freshly
 * refreshed list, opens the clock, to-do and note widgets, and adds a tray menu whose items step
 * through the wallpapers or exit.
 */
using System.Drawing;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Toolkit.Mvvm.DependencyInjection;
using Wallpaper.Common.Extensions;
using Wallpaper.Engine.Extensions;
using Wallpaper.Engine.ViewModels;
using Wallpaper.Widget.Clock;
using Wallpaper.Widget.StickyNote;
using Wallpaper.Widget.ToDo;
using Wallpaper.Widget.ToDo.Extensions;

namespace Wallpaper
{
    /// <summary>
    /// Applies the wallpaper, shows the widgets and keeps a tray icon; only its exit item ends the
    /// program, since the widgets just hide themselves.
    /// </summary>
    public partial class App : Application
    {
        private System.Windows.Forms.NotifyIcon _notifyIcon;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Configured first because the view model below is resolved from Ioc.Default.
            Ioc.Default.ConfigureServices(new ServiceCollection().AddCommonServices().AddWallpaperServices().AddTodoServices().BuildServiceProvider());

            var wallpapers = Ioc.Default.GetRequiredService<WallpaperViewModel>();
            wallpapers.RefreshWallpapers();
            wallpapers.SetWallpaper();

            new ClockWindow().Show();
            new TodoWindow().Show();
            new NoteWindow().Show();

            var menu = new System.Windows.Forms.ContextMenuStrip();
            // The items read previous wallpaper, next wallpaper and exit. Each move steps the
            // index, which wraps round, then applies the wallpaper at the new index.
            menu.Items.Add("上一张壁纸", null, (s, a) => { wallpapers.UpdateIndex(true); wallpapers.SetWallpaper(); });
            menu.Items.Add("下一张壁纸", null, (s, a) => { wallpapers.UpdateIndex(false); wallpapers.SetWallpaper(); });
            // The icon is disposed before Shutdown so it leaves the tray at once; the lambda reads
            // the field only when clicked, after it has been set below.
            menu.Items.Add("退出", null, (s, a) => { _notifyIcon.Dispose(); Shutdown(); });
            _notifyIcon = new System.Windows.Forms.NotifyIcon { Icon = SystemIcons.Application, Text = "Wallpaper", ContextMenuStrip = menu, Visible = true };
        }
    }
}
