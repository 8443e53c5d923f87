using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Responses;

namespace Ralvolix.Core.ApiServices.Interfaces
{
    /// <summary>
    /// Downloads the reader configurations for this app and device.
    /// </summary>
    public interface IReaderConfigurationClient
    {
        Task<ReaderConfigurationResponse> DownloadReaderConfigurations();
    }
}
