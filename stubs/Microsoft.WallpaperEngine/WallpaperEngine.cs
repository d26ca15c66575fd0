// Stand-in for Microsoft.WallpaperEngine (not served by the registry), with the members that
// WallpaperService calls. WallpaperManager is a plain stand-in for the Windows desktop; APIHelper
// does the real HTTP work.
using System;
using System.IO;
using System.Net.Http;

namespace Microsoft.WallpaperEngine
{
    /// <summary>
    /// Stands in for the desktop: it only remembers what SetBackground last got, for the whole
    /// process, and reports a fixed primary-monitor size.
    /// </summary>
    public class WallpaperManager
    {
        private static string _image = string.Empty;
        private static string _wallpaperStyle = "10";
        private static string _tileStyle = "0";

        public string GetCurrentImage() => _image;

        public string GetCurrentWallpaperStyle() => _wallpaperStyle;

        public string GetCurrentTileStyle() => _tileStyle;

        public void SetBackground(string imagePath, string wallpaperStyle, string tileStyle)
        {
            _image = imagePath;
            _wallpaperStyle = wallpaperStyle;
            _tileStyle = tileStyle;
        }

        public void GetResolutionOfPrimaryMonitor(out int width, out int height)
        {
            width = 1920;
            height = 1080;
        }
    }

    public class APIHelper
    {
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public string GetAPIResponseAsString(string url, out bool success)
        {
            try
            {
                var response = _client.GetAsync(url).GetAwaiter().GetResult();
                success = response.IsSuccessStatusCode;
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
            catch
            {
                success = false;
                return string.Empty;
            }
        }

        /// <summary>
        /// Saves the content at url into folder under the url's file name.
        /// </summary>
        public void DownloadImage(string url, string folder, bool overwrite)
        {
            var filePath = Path.Combine(folder, Path.GetFileName(url));
            if (!overwrite && File.Exists(filePath))
            {
                return;
            }

            var bytes = _client.GetByteArrayAsync(url).GetAwaiter().GetResult();
            File.WriteAllBytes(filePath, bytes);
        }
    }

    /// <summary>
    /// Only constructed by WallpaperService.
    /// </summary>
    public class Helper
    {
    }

    /// <summary>
    /// Only constructed by WallpaperService.
    /// </summary>
    public class RegistryHelper
    {
    }
}
