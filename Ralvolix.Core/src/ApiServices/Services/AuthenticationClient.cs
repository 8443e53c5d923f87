/*
 * Sends four account requests as JSON POSTs to paths under the session region's host: password
 * login, third-party token login, token refresh and password reset request. Each public method
 * builds a private request model, adds the client id and secret from the injected options,
 * serializes it with the shared API settings and maps the reply into a response object. Inside the
 * try, a non-success status becomes a response with the status code and error text. Any exception
 * there becomes a response carrying that exception and is not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Constants;
using Ralvolix.Core.ApiServices.Extensions;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Options;
using Ralvolix.Core.ApiServices.Requests;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.ApiServices.Services
{
    /// <summary>
    /// BaseAddress is read from the session on every request, so a change of region in the session
    /// takes effect on the next call without rebuilding this client.
    /// </summary>
    public class AuthenticationClient : BaseClient, IAuthenticationClient
    {
        private readonly HttpClient _httpClient;
        private readonly ILogger<AuthenticationClient> _logger;
        private readonly IDeviceInfo _deviceInfo;
        private readonly AuthenticationClientOptions _options;

        public AuthenticationClient(
            HttpClient httpClient,
            ILogger<AuthenticationClient> logger,
            IOptions<AuthenticationClientOptions> options,
            IDeviceInfo deviceInfo,
            ISessionService sessionService) : base(sessionService)
        {
            _httpClient = httpClient;
            _logger = logger;
            _deviceInfo = deviceInfo;
            // Options are read once through options.Value, so the client id and secret sent later
            // are those present when this client was constructed.
            _options = options.Value;
        }

        #region Login Models
        /// <summary>
        /// These nested models have the same names as the types in the Requests namespace. Inside
        /// this class the plain names resolve to the private classes, which is why the public
        /// signatures spell out Requests.LoginRequest and the others. They are the shapes put on
        /// the wire, combining the caller's fields with the client credentials from options.
        /// </summary>
        private class LoginRequest
        {
            public string ClientId { get; set; }
            public string ClientSecret { get; set; }
            public string DeviceModel { get; set; }
            public string DevicePlatform { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            public string PushNotificationToken { get; set; }
        }

        private class ThirdPartyLoginRequest
        {
            public string ClientId { get; set; }
            public string ClientSecret { get; set; }
            public string DeviceModel { get; set; }
            public string LoginToken { get; set; }
        }

        private class RefreshRequest
        {
            public string ClientId { get; set; }
            public string ClientSecret { get; set; }
            public string AccessToken { get; set; }
            public string RefreshToken { get; set; }
        }
        #endregion

        public async Task<TokenResponse> Login(Requests.LoginRequest loginRequest)
        {
            _logger.LogTrace("Login Start");
            // The device platform comes from the device info service, and the push token is
            // whatever Data.Shared holds at call time. The device model is taken from the caller's
            // request.
            var requestModel = new LoginRequest
            {
                ClientId = _options.ClientId,
                ClientSecret = _options.ClientSecret,
                Username = loginRequest.Username,
                Password = loginRequest.Password,
                DeviceModel = loginRequest.DeviceModel,
                DevicePlatform = _deviceInfo.Platform.ToString(),
                PushNotificationToken = Data.Shared.PushNotificationToken
            };

            // The model is built and serialized before the try, so a null loginRequest or a
            // serialization failure reaches the caller as an exception instead of a TokenResponse.
            var jsonRequest = JsonConvert.SerializeObject(requestModel, SerializerSettings.APISerilizerSettings);
            try
            {
                // BaseAddress is joined to the path by string concatenation. When BaseAddress is
                // null, the URI is just "/api/auth/token/", a relative address.
                using (var request = new HttpRequestMessage(HttpMethod.Post, BaseAddress + "/api/auth/token/"))
                {
                    request.Content = new StringContent(jsonRequest, Encoding.UTF8, "application/json");
                    // ResponseHeadersRead lets SendAsync return as soon as the headers arrive, and
                    // the body is read on the next line. ConfigureAwait(false) keeps the
                    // continuations off the caller's synchronization context.
                    var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                    // Unlike the other methods here, Login reads the body straight into a string,
                    // so stream holds the whole reply text.
                    var stream = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        // The error body is parsed as an ErrorResponse. The null-conditional reads
                        // leave ErrorMessage and ErrorCode null when it parses to null. A body
                        // that is not valid JSON throws and ends up in the catch.
                        var response = JsonConvert.DeserializeObject<ErrorResponse>(stream, SerializerSettings.APISerilizerSettings);
                        _logger.LogError("Login error {Error}", response?.Error);
                        return new TokenResponse()
                        {
                            StatusCode = responseMessage.StatusCode,
                            ErrorMessage = response?.ErrorDescription,
                            ErrorCode = response?.Error
                        };
                    }

                    // The success body is read as a string-to-string map. A reply missing
                    // access_token or refresh_token makes the indexer throw KeyNotFoundException,
                    // which the catch turns into a TokenResponse with only Exception set.
                    var validResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(stream, SerializerSettings.APISerilizerSettings);
                    return new TokenResponse()
                    {
                        StatusCode = responseMessage.StatusCode,
                        AccessToken = validResponse["access_token"],
                        RefreshToken = validResponse["refresh_token"]
                    };
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Login failed");
                // Exception responses carry no status code or tokens, so callers must inspect the
                // response to find out that the call failed.
                return new TokenResponse() { Exception = e };
            }
        }

        /// <summary>
        /// Follows the same flow as Login, but against the third-party endpoint with a login token.
        /// It sends neither the device platform nor the push token. The error body is kept as raw
        /// text rather than parsed. On success only the access token is returned, and RefreshToken
        /// stays unset.
        /// </summary>
        public async Task<TokenResponse> ThirdPartyLogin(Requests.ThirdPartyLoginRequest loginRequest)
        {
            _logger.LogTrace("ThirdPartyLogin Start");
            var requestModel = new ThirdPartyLoginRequest
            {
                ClientId = _options.ClientId,
                ClientSecret = _options.ClientSecret,
                LoginToken = loginRequest.LoginToken,
                DeviceModel = loginRequest.DeviceModel
            };

            var jsonRequest = JsonConvert.SerializeObject(requestModel, SerializerSettings.APISerilizerSettings);
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, BaseAddress + "/api/auth/thirdpartylogin/"))
                {
                    request.Content = new StringContent(jsonRequest, Encoding.UTF8, "application/json");
                    var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                    var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                        return new TokenResponse()
                        {
                            StatusCode = responseMessage.StatusCode,
                            ErrorMessage = error
                        };
                    }
                    // This await has no ConfigureAwait(false), so its continuation may resume on a
                    // captured context, unlike the awaits before it.
                    var streamString = await stream.StreamToStringAsync();
                    var response = JsonConvert.DeserializeObject<Dictionary<string, string>>(streamString, SerializerSettings.APISerilizerSettings);
                    return new TokenResponse()
                    {
                        StatusCode = responseMessage.StatusCode,
                        AccessToken = response["access_token"]
                    };
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ThirdPartyLogin failed");
                return new TokenResponse() { Exception = e };
            }
        }

        /// <summary>
        /// Unlike Login, this method builds and serializes the request model inside the try, so a
        /// null refreshRequest also comes back as a TokenResponse carrying the exception. The
        /// delegating handler calls it after a 401 with the session's current tokens, then stores
        /// both tokens it returns.
        /// </summary>
        public async Task<TokenResponse> Refresh(Requests.RefreshRequest refreshRequest)
        {
            _logger.LogTrace("Token Refresh Start");
            try
            {
                var requestModel = new RefreshRequest
                {
                    ClientId = _options.ClientId,
                    ClientSecret = _options.ClientSecret,
                    AccessToken = refreshRequest.AccessToken,
                    RefreshToken = refreshRequest.RefreshToken,
                };
                var jsonRequest = JsonConvert.SerializeObject(requestModel, SerializerSettings.APISerilizerSettings);
                using (var request = new HttpRequestMessage(HttpMethod.Post, BaseAddress + "/api/auth/refresh/"))
                {
                    request.Content = new StringContent(jsonRequest, Encoding.UTF8, "application/json");
                    var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                    var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                        _logger.LogError("Token refresh failed.  Message: {@Error}", error);
                        return new TokenResponse()
                        {
                            StatusCode = responseMessage.StatusCode,
                            ErrorMessage = error
                        };
                    }
                    var streamString = await stream.StreamToStringAsync();
                    var response = JsonConvert.DeserializeObject<Dictionary<string, string>>(streamString, SerializerSettings.APISerilizerSettings);
                    // Both keys are required here. A reply containing only access_token throws on
                    // the refresh_token lookup and is reported as an exception.
                    return new TokenResponse()
                    {
                        StatusCode = responseMessage.StatusCode,
                        AccessToken = response["access_token"],
                        RefreshToken = response["refresh_token"]
                    };
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Token Refresh failed");
                return new TokenResponse() { Exception = e };
            }
        }

        /// <summary>
        /// Posts only the username, using the ForgotPasswordRequest from the Requests namespace, so
        /// no client id or secret is sent. The body of a successful reply is not read; the caller
        /// gets only the status code.
        /// </summary>
        public async Task<ForgotPasswordResponse> RequestReset(string username)
        {
            _logger.LogInformation("Forgot Password Request Start");
            var requestModel = new ForgotPasswordRequest
            {
                Username = username
            };

            var jsonRequest = JsonConvert.SerializeObject(requestModel, SerializerSettings.APISerilizerSettings);
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, BaseAddress + "/api/auth/password/"))
                {
                    request.Content = new StringContent(jsonRequest, Encoding.UTF8, "application/json");
                    var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                    var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                        _logger.LogError("RequestReset failed {Error}", error);
                        return new ForgotPasswordResponse()
                        {
                            StatusCode = responseMessage.StatusCode,
                            ErrorMessage = error
                        };
                    }

                    return new ForgotPasswordResponse()
                    {
                        StatusCode = responseMessage.StatusCode
                    };
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "RequestReset failed");
                return new ForgotPasswordResponse() { Exception = e };
            }
        }
    }
}
