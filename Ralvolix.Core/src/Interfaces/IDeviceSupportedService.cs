using Ralvolix.Core.Services;

namespace Ralvolix.Core.Interfaces
{
    /// <summary>
    /// Whether this phone model is on the supported list.
    /// </summary>
    public interface IDeviceSupportedService
    {
        DeviceSupportedReturn DeviceSupported { get; }
    }
}
