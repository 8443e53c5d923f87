using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.DTOs;
using Ralvolix.Core.ApiServices.Requests;
using Ralvolix.Core.ApiServices.Responses;

namespace Ralvolix.Core.ApiServices.Interfaces
{
    /// <summary>
    /// Uploads one result and downloads pages of result history.
    /// </summary>
    public interface IResultClient
    {
        Task<ResultUploadResponse> Upload(ResultUploadRequest requestModel);

        /// <summary>
        /// Fetches one page from a full URL, such as a page's Next link.
        /// </summary>
        Task<BasePaginatedModel<ResultDTO>> Download(string url);
    }
}
