using System.Threading.Tasks;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.Interfaces
{
    /// <summary>
    /// Test batches kept in the local database.
    /// </summary>
    public interface IBatchService
    {
        /// <summary>
        /// Replaces the local batches with the portal's when online.
        /// </summary>
        Task SyncLocalBatches();

        /// <summary>
        /// Finds the batch of a scanned code "productId_batchNumber", or of a bare batch number.
        /// </summary>
        Task<Batch> GetBatch(string scannedBatch);
    }
}
