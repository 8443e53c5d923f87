// Stand-in for Xamarin.Essentials (not usable off Android): version tracking, the launched versions kept
// in preferences (preferences.versiontracking.json), the current version taken from AppInfo.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        private const string SharedName = "versiontracking";
        private const string VersionsKey = "VersionTracking.Versions";
        private const string BuildsKey = "VersionTracking.Builds";

        private static readonly object Gate = new object();
        private static bool _tracked;
        private static bool _isFirstLaunchEver;
        private static bool _isFirstLaunchForCurrentVersion;

        /// <summary>
        /// Records this launch: reads the versions launched before and adds the current one. The app
        /// calls it once a launch, so a host that launches the app again in one process gets the
        /// state of that launch.
        /// </summary>
        public static void Track()
        {
            lock (Gate)
            {
                _tracked = false;
                EnsureTracked();
            }
        }

        /// <summary>
        /// True in the launch that recorded the first launch ever, false in every later one.
        /// </summary>
        public static bool IsFirstLaunchEver
        {
            get
            {
                EnsureTracked();
                return _isFirstLaunchEver;
            }
        }

        /// <summary>
        /// True in the launch that recorded the first launch of the current version.
        /// </summary>
        public static bool IsFirstLaunchForCurrentVersion
        {
            get
            {
                EnsureTracked();
                return _isFirstLaunchForCurrentVersion;
            }
        }

        private static void EnsureTracked()
        {
            lock (Gate)
            {
                if (_tracked)
                {
                    return;
                }

                var versions = ReadTrail(VersionsKey);
                var builds = ReadTrail(BuildsKey);
                var version = AppInfo.VersionString;
                var build = AppInfo.BuildString;

                _isFirstLaunchEver = versions.Count == 0 && builds.Count == 0;
                _isFirstLaunchForCurrentVersion = !versions.Contains(version);

                if (!versions.Contains(version))
                {
                    versions.Add(version);
                    Preferences.Set(VersionsKey, string.Join("|", versions), SharedName);
                }

                if (!builds.Contains(build))
                {
                    builds.Add(build);
                    Preferences.Set(BuildsKey, string.Join("|", builds), SharedName);
                }

                _tracked = true;
            }
        }

        private static List<string> ReadTrail(string key)
        {
            var text = Preferences.Get(key, string.Empty, SharedName);
            return text.Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
