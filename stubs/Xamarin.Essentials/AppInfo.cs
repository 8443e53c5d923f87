// Stand-in for Xamarin.Essentials (not usable off Android): the app's package, version and build from the
// environment (ESSENTIALS_APP_PACKAGE, _VERSION, _BUILD; the package default follows the activity names
// of Ralvolix.Droid, "ralvolix.CalApp").
using System;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string PackageName => HostSettings.Get("ESSENTIALS_APP_PACKAGE", "ralvolix.CalApp");

        public static string VersionString => HostSettings.Get("ESSENTIALS_APP_VERSION", "1.0.0");

        public static string BuildString => HostSettings.Get("ESSENTIALS_APP_BUILD", "1");

        public static Version Version => HostSettings.ParseVersion(VersionString);
    }
}
