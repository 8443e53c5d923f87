/*
 * Asks the API whether the running app version is current. GetCurrentBuildStatus adds platform and
 * version as query parameters to the base address from BaseClient, sends a GET, and either
 * deserializes the reply with the shared API serializer settings or returns the body text as the
 * error. Thrown and HTTP failures both come back as a response object, so callers check IsError
 * instead of catching.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Constants;
using Ralvolix.Core.ApiServices.Extensions;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Requests;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.Services
{
    public class VersionControlClient : BaseClient, IVersionControlClient
    {
        private readonly ILogger<VersionControlClient> _logger;
        private readonly HttpClient _httpClient;

        public VersionControlClient(ILogger<VersionControlClient> logger,
            HttpClient httpClient,
            ISessionService sessionService) : base(sessionService)
        {
            _logger = logger;
            _httpClient = httpClient;
        }

        public async Task<VersionControlResponse> GetCurrentBuildStatus(VersionControlRequest versionControlRequest)
        {
            try
            {
                var parameters = new Dictionary<string, object>
                {
                    {"device_platform", versionControlRequest.Platform},
                    {"app_version", versionControlRequest.VersionNumber}
                };

                // E.g. Platform "Android" and VersionNumber "1.2.3" give
                // <base>/api/appversion/?device_platform=Android&app_version=1.2.3; a null value
                // throws inside ToString and lands in the catch.
                var url = (this.BaseAddress + "/api/appversion/").AddQueryParams(parameters);

                using var request = new HttpRequestMessage(HttpMethod.Get, url);

                // ResponseHeadersRead returns once headers arrive, so the body is read from the
                // stream below rather than buffered first.
                var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                if (!responseMessage.IsSuccessStatusCode)
                {
                    var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                    _logger.LogError("GetCurrentBuildStatus Failed: {Error}", error);
                    return new VersionControlResponse
                    {
                        StatusCode = responseMessage.StatusCode,
                        ErrorMessage = error
                    };
                }

                var jsonResponse = await stream.StreamToStringAsync();
                var response = JsonConvert.DeserializeObject<VersionControlResponse>(jsonResponse, SerializerSettings.APISerilizerSettings);
                // A body that deserializes to null makes this line throw, which the catch turns
                // into an Exception response.
                response.StatusCode = responseMessage.StatusCode;

                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "GetCurrentBuildStatus Exception");
                // StatusCode is left at 0, so IsError is true.
                return new VersionControlResponse
                {
                    Exception = e
                };
            }
        }
    }
}
