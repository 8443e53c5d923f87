using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Requests;
using Ralvolix.Core.ApiServices.Responses;

namespace Ralvolix.Core.ApiServices.Interfaces
{
    /// <summary>
    /// The signed-in user's profile and policies, the clinic's patients, the portal version and
    /// the message of the day.
    /// </summary>
    public interface IUserClient
    {
        Task<PatientResponse> GetPatients();

        Task<UserResponse> GetCurrentUserData();

        Task<UserDataUpdateResponse> UpdateUserData(UserDataUpdateRequest requestModel);

        Task<PolicyAcceptResposne> AcceptEula();

        Task<PolicyAcceptResposne> AcceptPrivacyPolicy();

        Task<PortalVersionResponse> GetPortalVersion();

        Task<MotDResponse> GetMotD();
    }
}
