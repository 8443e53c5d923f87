using System;
using System.Threading.Tasks;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.Interfaces
{
    /// <summary>
    /// The camera reader that scans a test.
    /// </summary>
    public interface IReaderService
    {
        /// <summary>
        /// Opens the reader for the result; proceedAction gets the read result.
        /// </summary>
        Task StartReader(ApplicationResultModel resultModel, Action<ApplicationResultModel> proceedAction);

        Task<string> GetReaderVersion();
    }
}
