using System.Threading.Tasks;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.Services
{
    /// <summary>
    /// Reader configurations, downloaded and cached in the app data folder.
    /// </summary>
    public interface IReaderConfigurationService
    {
        Task SyncReaderConfigurations();

        /// <summary>
        /// Null when nothing is cached or no entry has the reader id.
        /// </summary>
        Task<ReaderConfiguration> GetReaderConfiguration(string readerId);
    }
}
