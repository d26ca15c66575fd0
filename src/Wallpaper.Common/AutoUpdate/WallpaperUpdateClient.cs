/*
 * Adapts the shared update library's IUpdateClient to this app: identity values are copied from
 * the injected AppTelemetry, and update confirmation is handed to the modal dialog in UpdateTool.
 */
using System.Threading.Tasks;
using Microsoft.WIC.CommonLibs.Clients;
using Microsoft.WIC.CommonLibs.Interfaces;
using Microsoft.WIC.CommonLibs.Schema;

namespace Wallpaper.Common.AutoUpdate
{
    public class WallpaperUpdateClient : IUpdateClient
    {

        public WallpaperUpdateClient(AppTelemetry appTelemetry)
        {
            AppName = appTelemetry.Name;
            AppVersion = appTelemetry.Version;
            Source = appTelemetry.Source;
        }

        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string Source { get; set; }

        public Task<bool> ConfirmUpdate(string title, string content)
        {
            // The dialog runs synchronously and blocks the caller until it is answered; the answer
            // comes back as an already completed task.
            return Task.FromResult(UpdateTool.ShowUpdateDialog(title, content));

        }
    }
}
