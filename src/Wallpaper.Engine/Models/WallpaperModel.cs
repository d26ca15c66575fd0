/*
 * Root of the image-list reply; DownloadWallpaper deserializes into it and returns Images.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Wallpaper.Engine.Models
{
    public class WallpaperModel
    {
        [JsonProperty("images")]
        public List<BingWallpaper> Images { get; set; }
    }
}
