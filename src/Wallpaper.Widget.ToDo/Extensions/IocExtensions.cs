using Microsoft.Extensions.DependencyInjection;
using Wallpaper.Widget.ToDo.ViewModels;

namespace Wallpaper.Widget.ToDo.Extensions
{
    public static class IocExtensions
    {
        /// <summary>
        /// The view model is registered as a singleton, so every resolve shares one set of task
        /// lists.
        /// </summary>
        public static IServiceCollection AddTodoServices(this IServiceCollection serviceCollection)
        {
            return serviceCollection
                .AddSingleton<TodoViewModel>();
        }
    }
}
