/*
 * Registers the services shared by the wallpaper apps: an AppTelemetry built from the executable's
 * app settings, the auto-update settings and the update client, then the common library's own
 * services. The update client's constructor needs AppTelemetry, which is why the telemetry
 * singleton is registered in the same chain.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.WIC.CommonLibs.Extensions;
using Microsoft.WIC.CommonLibs.Interfaces;
using Microsoft.WIC.CommonLibs.Schema;
using System.Configuration;
using Wallpaper.Common.AutoUpdate;

namespace Wallpaper.Common.Extensions
{
    public static class IocExtensions
    {

        #region For dependency injection

        /// <summary>
        /// Registers the common services of the application in the existing service container.
        /// </summary>
        /// <param name="serviceCollection">The service collection to extend</param>
        public static IServiceCollection AddCommonServices(this IServiceCollection serviceCollection)
        {
            return serviceCollection
                .AddAppTelemetry()
                .AddUpdateDependencies()
                .AddCommonLibs(
                "<TELEMETRY_CONNECTION_STRING_BASE64>"
                );
        }


        #endregion For dependency injection

        private static IServiceCollection AddAppTelemetry(this IServiceCollection serviceCollection)
        {
            // A missing config section or key yields null through the ?. chain, so each value
            // falls back to its UnknownApp, UnknownVersion or UnknownSource default; for example,
            // no Version key gives "UnknownVersion".
            System.Configuration.Configuration? config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            AppTelemetry appTelemetry = new AppTelemetry
            {
                Name = config?.AppSettings?.Settings?["Name"]?.Value ?? "UnknownApp",
                Version = config?.AppSettings?.Settings?["Version"]?.Value ?? "UnknownVersion",
                Source = config?.AppSettings?.Settings?["Source"]?.Value ?? "UnknownSource"
            };

            // The one instance created here is shared by every consumer, including
            // WallpaperUpdateClient.
            return serviceCollection.AddSingleton(appTelemetry);
        }

        private static IServiceCollection AddUpdateDependencies(this IServiceCollection serviceCollection)
        {
            // A CheckIntervalInHours of 72 equals three days.
            AutoUpdateSettings autoUpdateSettings = new()
            {
                CheckIntervalInHours = 72,
                Endpoint = "http://aka.ms/AAdxme0",
                Method = "GET"
            };

            return serviceCollection
                .AddSingleton(autoUpdateSettings)
                .AddSingleton<IUpdateClient, WallpaperUpdateClient>();
        }
    }

}
