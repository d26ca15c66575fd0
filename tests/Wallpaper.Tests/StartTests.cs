/*
 * Resolves the telemetry client, the update client and both view models from Ioc.Default as
 * TestSetup filled it before any test ran; the update client must be exactly
 * WallpaperUpdateClient.
 */
using Microsoft.ApplicationInsights;
using Microsoft.Toolkit.Mvvm.DependencyInjection;
using Microsoft.WIC.CommonLibs.Interfaces;
using Wallpaper.Common.AutoUpdate;
using Wallpaper.Engine.ViewModels;
using Wallpaper.Widget.ToDo.ViewModels;
using Xunit;

namespace Wallpaper.Tests
{
    public class StartTests
    {
        [Fact]
        public void ProgramRegistrationsResolveWhatTheWidgetsAsk()
        {
            Assert.NotNull(Ioc.Default.GetRequiredService<TelemetryClient>());
            Assert.IsType<WallpaperUpdateClient>(Ioc.Default.GetRequiredService<IUpdateClient>());
            Assert.NotNull(Ioc.Default.GetRequiredService<WallpaperViewModel>());
            Assert.NotNull(Ioc.Default.GetRequiredService<TodoViewModel>());
        }
    }
}
