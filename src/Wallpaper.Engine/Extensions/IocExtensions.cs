/*
 * Registers the wallpaper service and view model as singletons, so every resolution from the same
 * provider shares one instance of each.
 */
using Microsoft.Extensions.DependencyInjection;
using Wallpaper.Engine.Services;
using Wallpaper.Engine.ViewModels;

namespace Wallpaper.Engine.Extensions
{
    public static class IocExtensions
    {
        public static IServiceCollection AddWallpaperServices(this IServiceCollection serviceCollection)
        {
            return serviceCollection
                .AddSingleton<WallpaperService>()
                .AddSingleton<WallpaperViewModel>();
        }
    }
}
