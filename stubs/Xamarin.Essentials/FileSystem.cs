// Stand-in for Xamarin.Essentials (not usable off Android): the app's folders, a folder on this machine
// named by ESSENTIALS_APPDATA (default: ralvolix-appdata under the system temp folder).
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>
        /// The app data folder, created on demand.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                var path = HostSettings.Get("ESSENTIALS_APPDATA", Path.Combine(Path.GetTempPath(), "ralvolix-appdata"));
                path = Path.GetFullPath(path);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// The "cache" folder inside the app data folder, created on demand.
        /// </summary>
        public static string CacheDirectory
        {
            get
            {
                var path = Path.Combine(AppDataDirectory, "cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
