/*
 * Checks the wallpaper view model against TestSetup.Server. It covers fetching the list and saving
 * it, downloading and applying an image, stepping the index with wrap-around, and ending with an
 * empty list when the server fails or lists nothing. The expected titles and bytes are those
 * LocalServer serves.
 */
using System.IO;
using Microsoft.Toolkit.Mvvm.DependencyInjection;
using Microsoft.WallpaperEngine;
using Newtonsoft.Json.Linq;
using Wallpaper.Common.Configuration;
using Wallpaper.Engine.ViewModels;
using Xunit;

namespace Wallpaper.Tests
{
    public class WallpaperTests
    {
        private readonly WallpaperViewModel _viewModel = Ioc.Default.GetRequiredService<WallpaperViewModel>();

        [Fact]
        public void FetchedWallpaperIsDownloadedAndApplied()
        {
            _viewModel.RefreshWallpapers();

            Assert.Equal(new[] { "One", "Two" }, _viewModel.Wallpapers.ConvertAll(w => w.Title));
            var saved = JObject.Parse(File.ReadAllText(Preference.DEFAULT_WALLPAPER_CONFIG_PATH));
            Assert.Equal(2, ((JArray)saved["Wallpapers"]!).Count);

            // UpdateIndex(true) moves from index 0 to 1, so the second listed image, two.jpg, is
            // the one downloaded and applied.
            _viewModel.UpdateIndex(true);
            _viewModel.SetWallpaper();

            var image = new WallpaperManager().GetCurrentImage();
            Assert.Equal("two.jpg", Path.GetFileName(image));
            // The applied image must be a file under Preference.BASE_DIR holding exactly the bytes
            // served for two.jpg.
            Assert.StartsWith(Preference.BASE_DIR, image);
            Assert.Equal(LocalServer.ImageBytes("two.jpg"), File.ReadAllBytes(image));
        }

        [Fact]
        public void IndexWrapsAtBothEnds()
        {
            _viewModel.RefreshWallpapers();

            _viewModel.UpdateIndex(true);
            Assert.Equal(1, _viewModel.Index);
            _viewModel.UpdateIndex(false);
            Assert.Equal(0, _viewModel.Index);
            _viewModel.UpdateIndex(false);
            // With two wallpapers, stepping back from 0 wraps round to the last index, 1.
            Assert.Equal(1, _viewModel.Index);
        }

        [Fact]
        public void FailingServerOrAnswerWithoutImagesGivesAnEmptyList()
        {
            TestSetup.Server.Failing = true;
            try
            {
                _viewModel.RefreshWallpapers();
                Assert.Empty(_viewModel.Wallpapers);
            }
            finally
            {
                // Reset in finally because the server is shared with the other tests and must not
                // stay failing.
                TestSetup.Server.Failing = false;
            }

            TestSetup.Server.WithoutImages = true;
            try
            {
                _viewModel.RefreshWallpapers();
                Assert.Empty(_viewModel.Wallpapers);
            }
            finally
            {
                TestSetup.Server.WithoutImages = false;
            }
        }
    }
}
