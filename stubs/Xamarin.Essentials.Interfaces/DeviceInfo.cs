// Stand-in for Xamarin.Essentials.Interfaces (not served): IDeviceInfo and its implementation over Xamarin.Essentials.DeviceInfo.
using System;

namespace Xamarin.Essentials.Interfaces
{
    /// <summary>
    /// Unlike the library's interface, this one has no Name, Idiom or DeviceType.
    /// </summary>
    public interface IDeviceInfo
    {
        DevicePlatform Platform { get; }

        string Manufacturer { get; }

        string Model { get; }

        string VersionString { get; }

        Version Version { get; }
    }

    public class DeviceInfoImplementation : IEssentialsImplementation, IDeviceInfo
    {
        public DevicePlatform Platform => DeviceInfo.Platform;

        public string Manufacturer => DeviceInfo.Manufacturer;

        public string Model => DeviceInfo.Model;

        public string VersionString => DeviceInfo.VersionString;

        public Version Version => DeviceInfo.Version;
    }
}
