// Stand-in for Microsoft.WIC.CommonLibs (not served by the registry): the schema types, the update
// client interface and the telemetry registration that the project calls.
using System.Threading.Tasks;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.WIC.CommonLibs.Schema
{
    public class AppTelemetry
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Source { get; set; }
    }

    public class AutoUpdateSettings
    {
        public int CheckIntervalInHours { get; set; }
        public string Endpoint { get; set; }
        public string Method { get; set; }
    }
}

namespace Microsoft.WIC.CommonLibs.Interfaces
{
    public interface IUpdateClient
    {
        string AppName { get; set; }
        string AppVersion { get; set; }
        string Source { get; set; }
        Task<bool> ConfirmUpdate(string title, string content);
    }
}

namespace Microsoft.WIC.CommonLibs.Clients
{
    public static class TelemetryClients
    {
        /// <summary>
        /// A client on the default configuration: it has no connection string, so it sends nothing.
        /// </summary>
        public static TelemetryClient CreateDefault() => new TelemetryClient(new TelemetryConfiguration());
    }
}

namespace Microsoft.WIC.CommonLibs.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// The connection string is taken as it is handed in; this stand-in neither decodes nor uses it.
        /// </summary>
        public static IServiceCollection AddCommonLibs(this IServiceCollection serviceCollection, string telemetryConnectionString)
        {
            return serviceCollection.AddSingleton(_ => Clients.TelemetryClients.CreateDefault());
        }
    }
}
