using System.Threading.Tasks;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.Interfaces
{
    /// <summary>
    /// Runs the test flow, resuming a saved one.
    /// </summary>
    public interface IStartTestService
    {
        Task StartTest(ApplicationResultModel resultModel);
    }
}
