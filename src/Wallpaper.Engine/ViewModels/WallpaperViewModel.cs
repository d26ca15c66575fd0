/*
 * Holds the downloaded image list and a selected position for the UI, raising change notifications
 * through SetProperty when either is replaced. RefreshWallpapers loads the list the other methods
 * work on and saves it into the wallpaper preferences file. UpdateIndex moves the position with
 * wrap-around, and SetWallpaper applies the selected or a given entry through the shared service.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.DependencyInjection;
using Newtonsoft.Json.Linq;
using Wallpaper.Common.Configuration;
using Wallpaper.Engine.Models;
using Wallpaper.Engine.Services;

namespace Wallpaper.Engine.ViewModels
{
    public class WallpaperViewModel : ObservableRecipient
    {
        private readonly WallpaperService _service;
        private List<BingWallpaper> _wallpapers;
        private int _index;

        public WallpaperViewModel()
        {
            // Resolves from the default Ioc container, which must already hold WallpaperService,
            // for example registered through AddWallpaperServices.
            _service = Ioc.Default.GetRequiredService<WallpaperService>();
        }

        public List<BingWallpaper> Wallpapers
        {
            get => _wallpapers;
            set => SetProperty(ref _wallpapers, value);
        }

        public int Index
        {
            get => _index;
            set => SetProperty(ref _index, value);
        }

        public void RefreshWallpapers()
        {
            Wallpapers = _service.DownloadWallpaper();
            // Resetting to 0 keeps the position valid for the newly loaded list.
            Index = 0;
            
            // Stores the list under "Wallpapers" and then rewrites the whole preferences object to
            // its config file.
            Preference.Wallpaper["Wallpapers"] = JToken.FromObject(Wallpapers);
            File.WriteAllText(Preference.DEFAULT_WALLPAPER_CONFIG_PATH, Preference.Wallpaper.ToString());
        }

        public void SetWallpaper()
        {
            _service.SetWallpaper(Wallpapers, Index);
        }

        public void SetWallpaper(int index)
        {
            _service.SetWallpaper(Wallpapers, index);
        }

        /// <summary>
        /// Wraps at both ends: with 3 images, left from 0 goes to 2 and right from 2 goes to 0;
        /// with an empty list, left gives -1, which SetWallpaper ignores.
        /// </summary>
        public void UpdateIndex(bool left)
        {
            if (left)
            {
                if (Index > 0)
                {
                    Index--;
                    return;
                }

                Index = Wallpapers.Count - 1;
                return;
            }
            
            if (Index < Wallpapers.Count - 1)
            {
                Index++;
                return;
            }
            
            Index = 0;
        }
    }
}
