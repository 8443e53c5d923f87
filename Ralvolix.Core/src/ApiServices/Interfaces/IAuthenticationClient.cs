using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Requests;
using Ralvolix.Core.ApiServices.Responses;

namespace Ralvolix.Core.ApiServices.Interfaces
{
    /// <summary>
    /// Sign-in, partner sign-in, token refresh and password reset against the session's region.
    /// Failures come back inside the response, not as exceptions.
    /// </summary>
    public interface IAuthenticationClient
    {
        Task<TokenResponse> Login(LoginRequest loginRequest);

        /// <summary>
        /// The response carries an access token only.
        /// </summary>
        Task<TokenResponse> ThirdPartyLogin(ThirdPartyLoginRequest loginRequest);

        Task<TokenResponse> Refresh(RefreshRequest refreshRequest);

        /// <summary>
        /// Asks the portal to send the user a password reset.
        /// </summary>
        Task<ForgotPasswordResponse> RequestReset(string username);
    }
}
