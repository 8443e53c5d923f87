/*
 * Fetches the translation set from the portal and wraps it in a TranslationDownloadResponse.
 * Download sends one GET under BaseAddress from the base class. On a non-success code it returns
 * the status and the body text. On success it returns the parsed locale and key/value map. Any
 * exception becomes the response's Exception instead of being thrown, so callers inspect the
 * result rather than catching.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Constants;
using Ralvolix.Core.ApiServices.Extensions;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.Services
{
    public class LocalisationClient : BaseClient, ILocalisationClient
    {
        private readonly ILogger<LocalisationClient> _logger;
        private readonly HttpClient _client;

        /// <summary>
        /// Private shape of the success body: only Locale and Localisations are read, and Locale is
        /// handed on as Culture.
        /// </summary>
        private class LocalisationResponse
        {
            public string Locale { get; set; }
            public Dictionary<string, string> Localisations { get; set; }
        }

        public LocalisationClient(ILogger<LocalisationClient> logger, HttpClient client, ISessionService sessionService) : base(sessionService)
        {
            _logger = logger;
            _client = client;
        }

        public async Task<TranslationDownloadResponse> Download()
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, $"{BaseAddress}/api/translations/");
                // ResponseHeadersRead lets SendAsync return once the headers arrive, so the status
                // can be checked before the body is read from the stream.
                var responseMessage = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                if (!responseMessage.IsSuccessStatusCode)
                {
                    var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                    _logger.LogError("Download failed {Error}", error);
                    return new TranslationDownloadResponse()
                    {
                        StatusCode = responseMessage.StatusCode,
                        ErrorMessage = error,
                    };
                }

                var json = await stream.StreamToStringAsync();
                // A literal null JSON body deserializes to null, and the property reads below then
                // throw; that lands in the catch and comes back as Exception.
                var response = JsonConvert.DeserializeObject<LocalisationResponse>(json, SerializerSettings.APISerilizerSettings);
                return new TranslationDownloadResponse()
                {
                    StatusCode = responseMessage.StatusCode,
                    Culture = response.Locale,
                    Localisations = response.Localisations,
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Download failed");
                return new TranslationDownloadResponse()
                {
                    Exception = e,
                };
            }
        }
    }
}
