/*
 * Downloads the device white list, a JSON object of string keys to string values, from a relative
 * path resolved against the injected HttpClient's base address. HTTP failures come back as a
 * WhiteListResponse with the status and body text as the error, while thrown exceptions are logged
 * and rethrown, so callers must handle both.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Extensions;
using Ralvolix.Core.ApiServices.Responses;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.ApiServices.Services
{
    public class WhiteListClient : IWhiteListClient
    {
        private readonly HttpClient _httpClient;
        private readonly ILogger<ReaderConfigurationClient> _logger;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IAppInfo _appInfo;

        public WhiteListClient(HttpClient httpClient, ILogger<ReaderConfigurationClient> logger, IDeviceInfo deviceInfo, IAppInfo appInfo)
        {
            _httpClient = httpClient;
            _logger = logger;
            _deviceInfo = deviceInfo;
            _appInfo = appInfo;
        }

        public async Task<WhiteListResponse> WhiteList()
        {
            _logger.LogTrace("Eula Request Start");
            try
            {
                // Relative URI, so the HttpClient needs a BaseAddress or SendAsync throws.
                var uri = "ralvolix_devices.json";

                using var request = new HttpRequestMessage(HttpMethod.Get, uri);

                var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                if (!responseMessage.IsSuccessStatusCode)
                {
                    var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                    _logger.LogError("DownloadDeviceWhiteList failed {Error}", error);
                    return new WhiteListResponse
                    {
                        StatusCode = responseMessage.StatusCode,
                        ErrorMessage = error
                    };
                }

                // Read straight from the stream with default Json.NET settings; a JSON null body
                // gives a null WhiteList with a success status.
                var response = stream.DeserializeJsonFromStream<Dictionary<string,string>>();

                return new WhiteListResponse
                {
                    StatusCode = responseMessage.StatusCode,
                    WhiteList = response
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "DownloadDeviceWhiteList failed");
                // Unlike VersionControlClient, the exception propagates instead of being wrapped
                // in a response.
                throw;
            }
        }
    }
}
