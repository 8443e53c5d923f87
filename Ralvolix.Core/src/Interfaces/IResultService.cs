using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Responses;

namespace Ralvolix.Core.Interfaces
{
    /// <summary>
    /// Uploading local results and paging through the portal's result history.
    /// </summary>
    public interface IResultService
    {
        Task UploadPendingResults();

        /// <summary>
        /// Null filters are left out of the query.
        /// </summary>
        ResultPager GetResultPager(int? patientId, string ordering, int? testTypeId);
    }
}
