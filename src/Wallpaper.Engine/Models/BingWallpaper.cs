/*
 * Maps one image entry of the wallpaper API's JSON reply onto properties by its lowercase keys;
 * the view model also saves these entries back to preferences.
 */
using System;
using Newtonsoft.Json;

namespace Wallpaper.Engine.Models
{
    public class BingWallpaper
    {
        [JsonProperty("startdate")]
        public string StartDate { get; set; }

        [JsonProperty("fullstartdate")]
        public string FullStartDate { get; set; }

        /// <summary>
        /// Parsed into a Uri on deserialization; SetWallpaper builds the cache file name from its
        /// AbsoluteUri.
        /// </summary>
        [JsonProperty("url")]
        public Uri Url { get; set; }

        [JsonProperty("copyright")]
        public string Copyright { get; set; }

        [JsonProperty("copyrightlink")]
        public string CopyrightLink { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }
    }
}
