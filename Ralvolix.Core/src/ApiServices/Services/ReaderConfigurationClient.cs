/*
 * Downloads reader configuration for this app and device. The query carries the app package,
 * version and build from IAppInfo, the OS version and model from IDeviceInfo, and a fixed reader
 * id. The URI is relative, so the HttpClient resolves it against its own BaseAddress; this class
 * has no base class to supply one. Results follow the same pattern as the other clients: status
 * and body text on failure, the parsed model on success, and Exception on any throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Constants;
using Ralvolix.Core.ApiServices.Extensions;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.ApiServices.Services
{
    public class ReaderConfigurationClient : IReaderConfigurationClient
    {
        private readonly HttpClient _httpClient;
        private readonly ILogger<ReaderConfigurationClient> _logger;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IAppInfo _appInfo;

        public ReaderConfigurationClient(
            HttpClient httpClient,
            ILogger<ReaderConfigurationClient> logger,
            IDeviceInfo deviceInfo,
            IAppInfo appInfo)
        {
            _httpClient = httpClient;
            _logger = logger;
            _deviceInfo = deviceInfo;
            _appInfo = appInfo;
        }
        
        public async Task<ReaderConfigurationResponse> DownloadReaderConfigurations()
        {
            _logger.LogTrace("Eula Request Start");
            try
            {
                // Every value here passes through Uri.EscapeDataString below, which throws on
                // null, so a missing platform value ends in the catch rather than in a malformed
                // URI.
                var query = new Dictionary<string, string>()
                {
                    { "bundleId", _appInfo.PackageName },
                    { "appVersion", _appInfo.VersionString },
                    { "buildNo", _appInfo.BuildString },
                    { "osVersion", _deviceInfo.VersionString },
                    { "deviceModel", _deviceInfo.Model },
                    { "readerId", "Ralvolix_Calprotectin" }
                };

                // Keys and values are escaped separately so that '=' and '&' appear only as
                // separators; for example a model of "iPhone 12" becomes deviceModel=iPhone%2012.
                var parameterString = string.Join ("&", 
                    query.Select (kvp => 
                        Uri.EscapeDataString (kvp.Key) + "=" + Uri.EscapeDataString (kvp.Value)));
                
                // Under standard URI resolution a relative path with no leading slash replaces
                // only the last segment of the HttpClient's BaseAddress, so a BaseAddress ending
                // in '/' keeps its whole path.
                string uri = $"ReaderConfiguration?{parameterString}";
                using var request = new HttpRequestMessage(HttpMethod.Get, uri);
                var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                if (!responseMessage.IsSuccessStatusCode)
                {
                    var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                    _logger.LogError("DownloadReaderConfigurations failed {Error}", error);
                    return new ReaderConfigurationResponse()
                    {
                        StatusCode = responseMessage.StatusCode,
                        ErrorMessage = error,
                    };
                }

                // The body is parsed straight from the stream into ReaderConfigurationJsonModel,
                // without first being read as a string as the other clients do.
                var response = stream.DeserializeJsonFromStream<ReaderConfigurationJsonModel>();
                return new ReaderConfigurationResponse()
                {
                    StatusCode = responseMessage.StatusCode,
                    ReaderConfigurations = response
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "DownloadReaderConfigurations failed");
                return new ReaderConfigurationResponse()
                {
                    Exception = e,
                };
            }

        }
    }
}
