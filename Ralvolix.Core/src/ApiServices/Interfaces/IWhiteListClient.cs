using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Responses;

namespace Ralvolix.Core.ApiServices.Interfaces
{
    /// <summary>
    /// Downloads the list of supported phone models.
    /// </summary>
    public interface IWhiteListClient
    {
        /// <summary>
        /// Throws on failure, unlike the other clients.
        /// </summary>
        Task<WhiteListResponse> WhiteList();
    }
}
