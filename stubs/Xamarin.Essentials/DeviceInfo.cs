// Stand-in for Xamarin.Essentials (not usable off Android): the device is an Android phone whose maker,
// model and OS version come from the environment (ESSENTIALS_DEVICE_MANUFACTURER, _MODEL, _VERSION).
using System;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);

        public bool Equals(DevicePlatform other) => string.Equals(_name, other._name, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name == null ? 0 : _name.GetHashCode();

        public override string ToString() => _name ?? string.Empty;
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Always Android in this stub, unlike Xamarin.Essentials, which reports the platform the
        /// app actually runs on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;

        /// <summary>
        /// Read from an environment variable with a fixed fallback, not from the hardware as
        /// Xamarin.Essentials does.
        /// </summary>
        public static string Manufacturer => HostSettings.Get("ESSENTIALS_DEVICE_MANUFACTURER", "Google");

        public static string Model => HostSettings.Get("ESSENTIALS_DEVICE_MODEL", "Pixel 6");

        public static string VersionString => HostSettings.Get("ESSENTIALS_DEVICE_VERSION", "13");

        public static Version Version => HostSettings.ParseVersion(VersionString);
    }
}
