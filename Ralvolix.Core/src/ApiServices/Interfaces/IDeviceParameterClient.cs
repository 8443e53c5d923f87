using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Responses;

namespace Ralvolix.Core.ApiServices.Interfaces
{
    /// <summary>
    /// Downloads the calibration parameters of one phone model.
    /// </summary>
    public interface IDeviceParameterClient
    {
        Task<DeviceParametersResponse> GetDeviceParameters(string deviceModel);
    }
}
