using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Responses;

namespace Ralvolix.Core.ApiServices.Interfaces
{
    /// <summary>
    /// Downloads every test batch, page by page.
    /// </summary>
    public interface IBatchClient
    {
        Task<BatchResponse> GetBatches();
    }
}
