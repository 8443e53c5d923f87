// Stand-in for Xamarin.Essentials.Interfaces (not served): IAppInfo and its implementation over Xamarin.Essentials.AppInfo.
using System;

namespace Xamarin.Essentials.Interfaces
{
    /// <summary>
    /// Unlike Xamarin.Essentials' AppInfo, this interface has no Name or ShowSettingsUI.
    /// </summary>
    public interface IAppInfo
    {
        string PackageName { get; }

        string VersionString { get; }

        string BuildString { get; }

        Version Version { get; }
    }

    public class AppInfoImplementation : IEssentialsImplementation, IAppInfo
    {
        public string PackageName => AppInfo.PackageName;

        public string VersionString => AppInfo.VersionString;

        public string BuildString => AppInfo.BuildString;

        public Version Version => AppInfo.Version;
    }
}
