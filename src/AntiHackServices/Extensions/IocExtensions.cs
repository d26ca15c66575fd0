using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace AntiHackServices.Extensions
{
    public static class IocExtensions
    {
        /// <summary>
        /// Registers console logging, from which LoggerContainer and MonitorService take their loggers.
        /// </summary>
        public static IServiceCollection AddCommonServices(this IServiceCollection serviceCollection)
        {
            return serviceCollection.AddLogging(builder => builder.AddConsole());
        }
    }
}
