/*
 * Uploads a single test result and pages through stored results on the portal. Upload converts the
 * request's ResultModel with ToDTO, POSTs it as JSON and returns the server-assigned Id as
 * RemoteId. Download fetches one page from a URL the caller supplies and returns the paginated
 * model with the HTTP status attached. Upload turns every exception into a response field, while
 * Download lets exceptions reach the caller.
 */
using System;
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
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.Services
{
    public class ResultClient : BaseClient, IResultClient
    {
        private const int DefaultPageSize = 20;
        private readonly HttpClient _httpClient;
        private readonly ILogger<ResultClient> _logger;

        public ResultClient(HttpClient httpClient, ILogger<ResultClient> logger, ISessionService sessionService) : base(sessionService)
        {
            _httpClient = httpClient;
            _logger = logger;
        }

        public async Task<ResultUploadResponse> Upload(ResultUploadRequest requestModel)
        {
            try
            {
                // Serialization sits inside the try, so a failing ToDTO or serializer is reported
                // as Exception, just like a network error.
                string jsonRequest = JsonConvert.SerializeObject(requestModel.ResultModel.ToDTO(), SerializerSettings.APISerilizerSettings);
                _logger.LogTrace("Result Upload Json: {@Result}", jsonRequest);

                using var request = new HttpRequestMessage(HttpMethod.Post, $"{BaseAddress}/api/results/");
                request.Content = new StringContent(jsonRequest, Encoding.UTF8, "application/json");
                var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                if (!responseMessage.IsSuccessStatusCode)
                {
                    var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                    _logger.LogError("Upload failed {Error}", error);
                    return new ResultUploadResponse()
                    {
                        StatusCode = responseMessage.StatusCode,
                        ErrorMessage = error,
                    };
                }

                var json = await stream.StreamToStringAsync();
                // Only Id is read from the returned result; a null JSON body makes results null,
                // and the Id read then throws into the catch.
                var results = JsonConvert.DeserializeObject<ResultDTO>(json, SerializerSettings.APISerilizerSettings);
                return new ResultUploadResponse()
                {
                    RemoteId = results.Id,
                    StatusCode = responseMessage.StatusCode,
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Upload failed");
                return new ResultUploadResponse()
                {
                    Exception = e,
                };
            }
        }

        /// <summary>
        /// url is sent exactly as given, so it must be absolute or resolvable against the
        /// HttpClient's own BaseAddress; BaseAddress from the base class is not added here.
        /// </summary>
        public async Task<BasePaginatedModel<ResultDTO>> Download(string url)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

            // A failed page comes back as a model carrying just StatusCode and ErrorMessage, and
            // nothing is logged.
            if (!responseMessage.IsSuccessStatusCode)
            {
                var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                return new BasePaginatedModel<ResultDTO>()
                {
                    StatusCode = responseMessage.StatusCode,
                    ErrorMessage = error
                };
            }

            var json = await stream.StreamToStringAsync();
            var resultsDto = JsonConvert.DeserializeObject<BasePaginatedModel<ResultDTO>>(json, SerializerSettings.APISerilizerSettings);
            // The JSON carries no HTTP status, so it is copied onto the parsed page; a null body
            // would make this line throw to the caller.
            resultsDto.StatusCode = responseMessage.StatusCode;

            return resultsDto;
        }
    }
}
