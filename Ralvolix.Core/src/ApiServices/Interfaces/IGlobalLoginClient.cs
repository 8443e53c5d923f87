using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Responses;

namespace Ralvolix.Core.ApiServices.Interfaces
{
    /// <summary>
    /// Looks up the portal regions that know a user name or e-mail address.
    /// </summary>
    public interface IGlobalLoginClient
    {
        Task<GlobalLoginResponse> GetRegions(string identifier);
    }
}
