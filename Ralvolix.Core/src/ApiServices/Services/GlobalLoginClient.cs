/*
 * Looks up the regions for a user identifier with a single GET. Unlike the other clients, it does
 * not derive from BaseClient and sends a relative URI. The identifier is passed through
 * CryptoHelper.NormalizeId and placed in the path. A non-success reply returns its status and raw
 * body text, a success returns the parsed regions, and exceptions come back inside the response.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Constants;
using Ralvolix.Core.ApiServices.DTOs;
using Ralvolix.Core.ApiServices.Extensions;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Responses;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.Services
{
    public class GlobalLoginClient : IGlobalLoginClient
    {
        private readonly HttpClient _httpClient;
        private readonly ILogger<GlobalLoginClient> _logger;

        public GlobalLoginClient(
            HttpClient httpClient,
            ILogger<GlobalLoginClient> logger)
        {
            _httpClient = httpClient;
            _logger = logger;
        }

        public async Task<GlobalLoginResponse> GetRegions(string identifier)
        {
            try
            {
                _logger.LogInformation("GetRegions Request Start");
                var normalisedId = CryptoHelper.NormalizeId(identifier);
                var uri = $"/live/ibdoc/users/{normalisedId}/regions";

                // Because the URI is relative, the HttpClient must have a BaseAddress. Without
                // one, SendAsync throws InvalidOperationException, which the catch returns as the
                // response's Exception.
                using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                    var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                        _logger.LogError("GetRegions request error StatusCode: {Code} Error: {Error}", responseMessage.StatusCode, error);
                        return new GlobalLoginResponse()
                        {
                            StatusCode = responseMessage.StatusCode,
                            ErrorMessage = error
                        };
                    }

                    var streamString = await stream.StreamToStringAsync();
                    var response = JsonConvert.DeserializeObject<GlobalRegionsDTO>(streamString, SerializerSettings.APISerilizerSettings);

                    // Only the Regions list is carried over from the DTO. A body of JSON null
                    // leaves response null, so reading Regions throws into the catch.
                    return new GlobalLoginResponse()
                    {
                        StatusCode = responseMessage.StatusCode,
                        Regions = response.Regions
                    };
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "GetRegions request error");
                return new GlobalLoginResponse() { Exception = e };
            }
        }
    }
}
