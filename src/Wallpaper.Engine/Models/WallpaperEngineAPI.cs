/*
 * Maps a JSON payload whose top-level "wallpaperengine" object becomes a WallpaperEngine, exposing
 * its file name, version and download link as plain strings.
 */
using Newtonsoft.Json;

namespace Wallpaper.Engine.Models
{
    public class WallpaperEngineAPI
    {
        [JsonProperty("wallpaperengine")]
        public WallpaperEngine WallpaperEngine { get; set; }
    }
    
    public class WallpaperEngine
    {
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("downloadURL")]
        public string DownloadURL { get; set; }
    }
}
