using System.Threading.Tasks;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.Interfaces
{
    /// <summary>
    /// This phone's correction parameters, cached in preferences.
    /// </summary>
    public interface IDeviceParameterService
    {
        Task SyncDeviceParameters();

        /// <summary>
        /// Null when no cached set covers the test type.
        /// </summary>
        DeviceParameters GetDeviceParameters(int testTypeId);
    }
}
