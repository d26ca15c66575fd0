/*
 * Looks up a string by key in a .resx file, opening and disposing the file on every call.
 */
using System.Resources;
using System.Windows.Controls;

namespace Wallpaper.Extensions
{
    public static class CommonExtensions
    {
        /// <summary>
        /// Relative path, so it resolves against the process's current working directory.
        /// </summary>
        private const string resxFile = @"..\Resources\zh-cn\Resources.resx";

        public static string GetString(this string name)
        {
            using (ResXResourceSet resourceSet = new ResXResourceSet(resxFile))
            {
                return resourceSet.GetString(name);
            }
        }
    }
}
