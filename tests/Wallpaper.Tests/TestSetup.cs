/*
 * Redirects Preference's settings paths into a fresh temporary folder, removed when the process
 * exits, and writes an app.config whose WallpaperApiUrl points at a LocalServer. With test
 * parallelization off, tests run one at a time over these shared statics and the one server.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Toolkit.Mvvm.DependencyInjection;
using Wallpaper.Common.Configuration;
using Wallpaper.Common.Extensions;
using Wallpaper.Engine.Extensions;
using Wallpaper.Widget.ToDo.Extensions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wallpaper.Tests
{
    /// <summary>
    /// Runs before any test: settings go to a scratch folder, the wallpaper list comes from a
    /// server on this machine, and Ioc holds the program's own registrations.
    /// </summary>
    internal static class TestSetup
    {
        public static LocalServer Server { get; private set; }

        [ModuleInitializer]
        internal static void Initialize()
        {
            Preference.BASE_DIR = Path.Combine(Path.GetTempPath(), "wallpaper-tests-" + Guid.NewGuid().ToString("N"));
            Preference.DEFAULT_WALLPAPER_CONFIG_PATH = Path.Combine(Preference.BASE_DIR, "config_wallpaper.json");
            Preference.DEFAULT_CLOCK_CONFIG_PATH = Path.Combine(Preference.BASE_DIR, "config_clock.json");
            Preference.DEFAULT_TODO_CONFIG_PATH = Path.Combine(Preference.BASE_DIR, "config_todo.json");
            Directory.CreateDirectory(Preference.BASE_DIR);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(Preference.BASE_DIR, true);

            Server = new LocalServer();
            var config = Path.Combine(Preference.BASE_DIR, "app.config");
            // The URL keeps {0} and {1} as format placeholders for screen width and height, and
            // the ampersand is written as &amp; because the file is XML.
            File.WriteAllText(config, "<configuration><appSettings><add key=\"WallpaperApiUrl\" value=\""
                + Server.BaseUrl + "images?screenWidth={0}&amp;screenHeight={1}\" /></appSettings></configuration>");
            // APP_CONFIG_FILE points the AppDomain's configuration at this file, so
            // WallpaperApiUrl is read from it.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", config);

            Ioc.Default.ConfigureServices(new ServiceCollection().AddCommonServices().AddWallpaperServices().AddTodoServices().BuildServiceProvider());
        }
    }
}
