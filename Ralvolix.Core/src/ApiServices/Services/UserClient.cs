/*
 * Wraps the portal's user-facing endpoints: the signed-in user's profile, EULA and privacy
 * acceptance, portal version, message of the day and the active patient list. Each public method
 * sends its requests under BaseAddress from the base class; GetPatients loops over pages. Each
 * returns a response object holding the status code and either an error text or the parsed data,
 * or else the caught Exception; none of them rethrows. UpdateUserData, AcceptEula and
 * AcceptPrivacyPolicy all PATCH the same users/me endpoint and differ only in the body.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Constants;
using Ralvolix.Core.ApiServices.DTOs;
using Ralvolix.Core.ApiServices.Extensions;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Requests;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.Services
{
    public class UserClient : BaseClient, IUserClient
    {
        /// <summary>
        /// Page size passed as the limit for each patient page request.
        /// </summary>
        private const int DefaultPageSize = 20;
        private readonly ILogger<UserClient> _logger;
        private readonly HttpClient _httpClient;

        public UserClient(ILogger<UserClient> logger, HttpClient httpClient, ISessionService sessionService) : base(sessionService)
        {
            _logger = logger;
            _httpClient = httpClient;
        }

        /// <summary>
        /// Collects the active patients by repeating page requests until the server's total Count
        /// is reached or a page comes back empty.
        /// </summary>
        public async Task<PatientResponse> GetPatients()
        {
            _logger.LogTrace("GetPatients Request Start");

            try
            {
                // The list inside patientResponse also serves as the running offset: its Count is
                // passed as the offset for the next page.
                var patientResponse = new PatientResponse();
                BasePaginatedModel<PatientDTO> responseModel;
                do
                {
                    // Worked example, if each page converts to one patient per result: 45 active
                    // patients and a page size of 20 give offsets 0, 20 and 40, collecting 20, 40
                    // and then 45. At 45 the Count check fails and the loop stops after three
                    // requests.
                    responseModel = await GetPatients(DefaultPageSize, patientResponse.Patients.Count);

                    // A failure on any page discards the patients already gathered; the caller
                    // gets only that page's status and error text.
                    if (responseModel.IsError)
                    {
                        _logger.LogError("GetPatients {Error}", responseModel.Error);
                        return new PatientResponse()
                        {
                            StatusCode = responseModel.StatusCode,
                            ErrorMessage = responseModel.ErrorMessage
                        };
                    }

                    patientResponse.Patients.AddRange(responseModel.FromDTO());
                    // An empty page would not move the offset, so it ends the loop.
                } while (responseModel.Results.Count > 0 && responseModel.Count > patientResponse.Patients.Count);
                // The status reported is that of the last page fetched.
                patientResponse.StatusCode = responseModel.StatusCode;

                return patientResponse;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "GetPatients exception");
                return new PatientResponse()
                {
                    Exception = e
                };
            }

        }

        /// <summary>
        /// Returns the profile of the signed-in user; error bodies are logged and passed back as
        /// ErrorMessage.
        /// </summary>
        public async Task<UserResponse> GetCurrentUserData()
        {
            _logger.LogTrace("GetCurrentUserData Request Start");

            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, $"{BaseAddress}/api/users/me/");
                var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                if (!responseMessage.IsSuccessStatusCode)
                {
                    var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                    _logger.LogError("GetCurrentUserData {Error}", error);
                    return new UserResponse()
                    {
                        StatusCode = responseMessage.StatusCode,
                        ErrorMessage = error
                    };
                }

                var json = await stream.StreamToStringAsync();
                // A null JSON body leaves User null rather than throwing, since no property of
                // response is read here.
                var response = JsonConvert.DeserializeObject<UserData>(json, SerializerSettings.APISerilizerSettings);
                return new UserResponse()
                {
                    StatusCode = HttpStatusCode.OK,
                    User = response
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "UserData failed to download from portal (or Deserialize)");
                return new UserResponse()
                {
                    Exception = e,
                };
            }
        }

        /// <summary>
        /// Sends the caller's whole update model; a successful reply yields only the status code,
        /// with nothing parsed.
        /// </summary>
        public async Task<UserDataUpdateResponse> UpdateUserData(UserDataUpdateRequest requestModel)
        {
            _logger.LogTrace("UpdateUserData Request Start");

            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Patch, $"{BaseAddress}/api/users/me/");
                // What reaches the server, including whether null properties are sent, depends on
                // the shared API serializer settings.
                request.Content = new StringContent(JsonConvert.SerializeObject(requestModel, SerializerSettings.APISerilizerSettings), Encoding.UTF8, "application/json");
                var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                // Unlike the GET methods, the success branch comes first and ignores the body;
                // only failures read it.
                if (responseMessage.IsSuccessStatusCode)
                {
                    return new UserDataUpdateResponse()
                    {
                        StatusCode = responseMessage.StatusCode,
                    };
                }

                var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                _logger.LogError("UpdateUserData {Error}", error);
                return new UserDataUpdateResponse()
                {
                    StatusCode = responseMessage.StatusCode,
                    ErrorMessage = error
                };

            }
            catch (Exception e)
            {
                _logger.LogError(e, "UpdateUserData failed");
                return new UserDataUpdateResponse()
                {
                    Exception = e,
                };
            }
        }

        public async Task<PolicyAcceptResposne> AcceptEula()
        {
            try
            {
                // The body holds one flag and is sent as a PATCH to the same endpoint
                // UpdateUserData uses.
                var parameters = new Dictionary<string, object>()
                {
                    { "app_eula_status", true }
                };

                using var request = new HttpRequestMessage(HttpMethod.Patch, $"{BaseAddress}/api/users/me/");
                request.Content = new StringContent(JsonConvert.SerializeObject(parameters, SerializerSettings.APISerilizerSettings), Encoding.UTF8, "application/json");
                var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                if (responseMessage.IsSuccessStatusCode)
                {
                    return new PolicyAcceptResposne()
                    {
                        StatusCode = responseMessage.StatusCode,
                    };
                }

                // Failure bodies are parsed as ErrorResponse and only ErrorDescription is kept. A
                // body that is not JSON throws, and a null body makes response null so the next
                // read throws; either way the caller gets Exception instead of ErrorMessage, and
                // this path itself logs nothing.
                var json = await stream.StreamToStringAsync();
                var response = JsonConvert.DeserializeObject<ErrorResponse>(json, SerializerSettings.APISerilizerSettings);
                return new PolicyAcceptResposne()
                {
                    StatusCode = responseMessage.StatusCode,
                    ErrorMessage = response.ErrorDescription,
                };

            }
            catch (Exception e)
            {
                _logger.LogError(e, "AcceptEula failed");
                return new PolicyAcceptResposne()
                {
                    Exception = e,
                };
            }
        }

        public async Task<PolicyAcceptResposne> AcceptPrivacyPolicy()
        {
            try
            {
                // Same pattern as AcceptEula with a different flag, including the ErrorResponse
                // parsing on failure.
                var parameters = new Dictionary<string, object>()
                {
                    { "app_privacy_status", true }
                };

                using var request = new HttpRequestMessage(HttpMethod.Patch, $"{BaseAddress}/api/users/me/");
                request.Content = new StringContent(JsonConvert.SerializeObject(parameters, SerializerSettings.APISerilizerSettings), Encoding.UTF8, "application/json");
                var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                if (responseMessage.IsSuccessStatusCode)
                {
                    return new PolicyAcceptResposne()
                    {
                        StatusCode = responseMessage.StatusCode,
                    };
                }

                var json = await stream.StreamToStringAsync();
                var response = JsonConvert.DeserializeObject<ErrorResponse>(json, SerializerSettings.APISerilizerSettings);
                return new PolicyAcceptResposne()
                {
                    StatusCode = responseMessage.StatusCode,
                    ErrorMessage = response.ErrorDescription,
                };

            }
            catch (Exception e)
            {
                _logger.LogError(e, "AcceptPrivacyPolicy failed");
                return new PolicyAcceptResposne()
                {
                    Exception = e,
                };
            }
        }

        public async Task<PortalVersionResponse> GetPortalVersion()
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, $"{BaseAddress}/api/version");
                var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                // HTTP failures here are returned without logging; only exceptions reach the
                // logger.
                if (!responseMessage.IsSuccessStatusCode)
                {
                    var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                    return new PortalVersionResponse()
                    {
                        StatusCode = responseMessage.StatusCode,
                        ErrorMessage = error,
                    };
                }

                var json = await stream.StreamToStringAsync();
                // A null JSON body makes response null, and the Version read then throws into the
                // catch.
                var response = JsonConvert.DeserializeObject<PortalVersionModel>(json, SerializerSettings.APISerilizerSettings);
                return new PortalVersionResponse()
                {
                    StatusCode = responseMessage.StatusCode,
                    PortalVersion = response.Version,
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "GetPortalVersion failed");
                return new PortalVersionResponse()
                {
                    Exception = e
                };
            }
        }

        /// <summary>
        /// Message of the day; like GetPortalVersion, it returns HTTP failures without logging
        /// them.
        /// </summary>
        public async Task<MotDResponse> GetMotD()
        {
            _logger.LogTrace("GetMotD Request Start");

            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, $"{BaseAddress}/api/motd");
                var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                if (!responseMessage.IsSuccessStatusCode)
                {
                    var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                    return new MotDResponse()
                    {
                        StatusCode = responseMessage.StatusCode,
                        ErrorMessage = error,
                    };
                }

                var json = await stream.StreamToStringAsync();
                // The body is parsed into a MotDResponse, then only Title and Body are copied into
                // a fresh one, so the status code comes from HTTP rather than from any field in
                // the JSON.
                var response = JsonConvert.DeserializeObject<MotDResponse>(json, SerializerSettings.APISerilizerSettings);
                return new MotDResponse()
                {
                    StatusCode = responseMessage.StatusCode,
                    Title = response.Title,
                    Body = response.Body
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "AsyncGetMotD failed");
                return new MotDResponse()
                {
                    Exception = e
                };
            }
        }
        /// <summary>
        /// Fetches one page of active patients, using the limit and offset given by the public
        /// loop. An error page is returned as data carrying StatusCode and ErrorMessage. Because
        /// there is no catch here, thrown errors surface through the public GetPatients catch.
        /// </summary>
        private async Task<BasePaginatedModel<PatientDTO>> GetPatients(int limit, int offset)
        {
            // Only is_active goes in the dictionary; the paging values are passed to
            // AddQueryParams separately.
            var parameters = new Dictionary<string, object>
            {
                { "is_active", true },
            };
            // is_active, limit and offset go into one query string.
            var url = $"{BaseAddress}/api/patients/".AddQueryParams(parameters, limit, offset);
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

            if (!responseMessage.IsSuccessStatusCode)
            {
                var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                return new BasePaginatedModel<PatientDTO>()
                {
                    StatusCode = responseMessage.StatusCode,
                    ErrorMessage = error,
                };
            }

            var json = await stream.StreamToStringAsync();
            var response = JsonConvert.DeserializeObject<BasePaginatedModel<PatientDTO>>(json, SerializerSettings.APISerilizerSettings);
            // The status is stamped onto the parsed page because the loop reads it for the final
            // response; a null body would throw here.
            response.StatusCode = responseMessage.StatusCode;
            return response;
        }
    }
}
