using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.Interfaces
{
    /// <summary>
    /// The signed-in session, its portal region and the per-user clinic PINs. Init must finish
    /// before the other members are read, except Region.
    /// </summary>
    public interface ISessionService
    {
        bool LoggedIn { get; }

        /// <summary>
        /// True once anyone has signed in on this device.
        /// </summary>
        bool PreviouslyLoggedIn { get; }

        string Username { get; }

        /// <summary>
        /// Null when there is no session or no user data.
        /// </summary>
        UserType? UserType { get; }

        /// <summary>
        /// The region chosen at sign-in; its APIHost is the base of the portal calls.
        /// </summary>
        PortalRegion Region { get; }

        string RefreshToken { get; }

        string AccessToken { get; }

        UserData UserData { get; }

        /// <summary>
        /// True for a session started by a partner app.
        /// </summary>
        bool ThirdPartyUser { get; }

        /// <summary>
        /// Loads the stored session and region.
        /// </summary>
        Task Init();

        Task StartSession(string username, string accessToken, string refreshToken, UserData userData, bool thirdPartyUser = false);

        Task UpdateTokens(string accessToken, string refreshToken);

        Task UpdateUserData(UserData userData);

        Task UpdateRegion(PortalRegion region);

        /// <summary>
        /// Forgets the session and region, cancels notifications and clears any saved test flow.
        /// </summary>
        void EndSession();

        Task EndSessionAndGoToLogin();

        /// <summary>
        /// The current user's PIN, or null when none is set.
        /// </summary>
        string GetSecurityPin();

        void UpdateSecurityPin(string pin);
    }
}
