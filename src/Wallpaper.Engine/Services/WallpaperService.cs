/*
 * Fetches a list of daily images sized to the primary monitor and applies a chosen one as the
 * desktop background, caching image files in a folder under the preference base directory.
 * DownloadWallpaper puts the screen size into the API URL and deserializes the reply, returning an
 * empty list on any failure. SetWallpaper takes that list and an index, downloads the image only
 * when it is not already cached, and keeps the current wallpaper and tile style.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Microsoft.WallpaperEngine;
using Newtonsoft.Json;
using Wallpaper.Common.Configuration;
using Wallpaper.Engine.Models;

namespace Wallpaper.Engine.Services
{
    public class WallpaperService
    {
        /// <summary>
        /// App settings may override this URL; its {0} and {1} placeholders are filled by plain
        /// string replacement, not string.Format, so other braces in an overriding URL are left
        /// untouched.
        /// </summary>
        private static string API_WALLPAPER_API_URL = ConfigurationManager.AppSettings["WallpaperApiUrl"] ?? "https://bingwallpaper.microsoft.com/api/BWC/getHPImages?screenWidth={0}&screenHeight={1}&env=live";
        private static readonly string WPE_API_URL = "https://go.microsoft.com/fwlink/?linkid=2172567";
        private static readonly string DEFAULT_IMAGE_FOLDER = Path.Combine(Preference.BASE_DIR, "BingWallpaper");
        private readonly WallpaperManager _manager;
        private readonly APIHelper _apiHelper;
        private readonly Helper _helper;
        private readonly RegistryHelper _registryHelper;

        /// <summary>
        /// Creates the cache folder up front so downloads and the path built in SetWallpaper can
        /// rely on it existing.
        /// </summary>
        public WallpaperService()
        {
            _manager = new WallpaperManager();
            _apiHelper = new APIHelper();
            _helper = new Helper();
            _registryHelper = new RegistryHelper();
            
            if (!Directory.Exists(DEFAULT_IMAGE_FOLDER))
            {
                Directory.CreateDirectory(DEFAULT_IMAGE_FOLDER);
            }
        }

        public void SetWallpaper(List<BingWallpaper> wallpapers, int index)
        {
            // A null or empty list, or an index outside 0..Count-1, does nothing; with a null list
            // the lifted comparison null > 0 is false.
            if (wallpapers?.Count > 0 && index >= 0 && index < wallpapers.Count)
            {
                var currentWallpaper = wallpapers.ElementAtOrDefault(index);
                var imageUrl = currentWallpaper.Url.AbsoluteUri;
                // The name is the text after the last slash of the URL; filePath relies on
                // DownloadImage saving under this same name in the cache folder.
                var fileName = Path.GetFileName(imageUrl);
                var filePath = Path.Combine(DEFAULT_IMAGE_FOLDER, fileName);
                var currentWall = Path.GetFileName(_manager.GetCurrentImage());
                // Skips work when the image is already the background, compared by file name
                // ignoring case: "a.jpg" against a current path ending in "A.JPG" matches, so
                // nothing is downloaded or set.
                if (!string.IsNullOrEmpty(fileName) && !fileName.Equals(currentWall, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!File.Exists(filePath))
                    {
                        try
                        {
                            // A failed download leaves the current background as it is.
                            _apiHelper.DownloadImage(imageUrl, DEFAULT_IMAGE_FOLDER, true);
                        }
                        catch
                        {
                            return;
                        }
                    }
                    
                    // Passes the current style and tile values back so that only the image
                    // changes.
                    _manager.SetBackground(filePath, _manager.GetCurrentWallpaperStyle().ToString(), _manager.GetCurrentTileStyle().ToString());
                }
            }
        }

        public List<BingWallpaper> DownloadWallpaper()
        {
            try
            {
                // For a 1920 by 1080 monitor the default URL becomes
                // ...screenWidth=1920&screenHeight=1080&env=live.
                _manager.GetResolutionOfPrimaryMonitor(out int screenWidth, out int screenHeight);

                var apiUrl = API_WALLPAPER_API_URL.Replace("{0}", screenWidth.ToString());
                apiUrl = apiUrl.Replace("{1}", screenHeight.ToString());
                var response = _apiHelper.GetAPIResponseAsString(apiUrl, out bool success);

                if (success)
                {
                    var wallpapers = JsonConvert.DeserializeObject<WallpaperModel>(response);
                    // A null result or a reply without "images" still yields an empty list, so
                    // callers never receive null.
                    return wallpapers?.Images ?? new List<BingWallpaper>();
                }
            }
            catch
            {
            }

            return new List<BingWallpaper>();
        }
    }
}
