/*
 * Puts the session's access token as a bearer header on each outgoing request. When the server
 * answers 401, it tries once to refresh the token pair through the authentication client. A
 * successful refresh stores both new tokens in the session and replaces the header. A failed
 * refresh logs, then either returns to the wrapper or ends the session and goes to login. In both
 * cases the same request is sent again, and that second response is returned whatever its status.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Requests;
using Ralvolix.Core.Data;
using Ralvolix.Core.Interfaces;
using Microsoft.Extensions.Logging;
using MvvmCross;

namespace Ralvolix.Core.ApiServices.Services
{
    public class AuthenticationDelegatingHandler : DelegatingHandler
    {
        private readonly ILogger<AuthenticationDelegatingHandler> _logger;
        private readonly ISessionService _sessionService;
        private readonly IAuthenticationClient _authenticationClient;
        public AuthenticationDelegatingHandler(
            ILogger<AuthenticationDelegatingHandler> logger,
            ISessionService sessionService,
            IAuthenticationClient authenticationClient)
        {
            _logger = logger;
            _sessionService = sessionService;
            _authenticationClient = authenticationClient;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The header is set from the session on every send, so a token stored by an earlier
            // refresh is used here.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _sessionService.AccessToken);
            var response = await base.SendAsync(request, cancellationToken);

            // Only a 401 triggers the refresh, and at most once per call. A second 401 after the
            // retry is passed back as it is.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                //Token Refresh
                var tokenResponse = await _authenticationClient.Refresh(new RefreshRequest()
                {
                    AccessToken = _sessionService.AccessToken,
                    RefreshToken = _sessionService.RefreshToken
                });

                if (!tokenResponse.IsError)
                {
                    await _sessionService.UpdateTokens(tokenResponse.AccessToken, tokenResponse.RefreshToken);
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", tokenResponse.AccessToken);
                }
                else
                {
                    _logger.LogError("Token refresh failed - End session and go to login {@Response}", tokenResponse);

                    // WrapperData.IsWrapper is checked at this moment, and the wrapper service is
                    // resolved from the container only on this path.
                    if (WrapperData.IsWrapper)
                        Mvx.IoCProvider.Resolve<IWrapperHelperService>().ReturnToWrapper(false, Enums.EWrapperError.AuthenticationFailure);
                    else
                        await _sessionService.EndSessionAndGoToLogin();
                }

                response = await base.SendAsync(request, cancellationToken);
            }

            return response;
        }
    }
}
