using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Requests;
using Ralvolix.Core.ApiServices.Responses;

namespace Ralvolix.Core.ApiServices.Interfaces
{
    /// <summary>
    /// Asks whether this app version is the latest, an older supported one or no longer supported.
    /// </summary>
    public interface IVersionControlClient
    {
        Task<VersionControlResponse> GetCurrentBuildStatus(VersionControlRequest versionControlRequest);
    }
}
