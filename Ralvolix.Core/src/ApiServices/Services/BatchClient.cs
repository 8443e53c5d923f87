/*
 * Downloads the full batch list by requesting pages of twenty until the server's reported total is
 * reached. Each page of DTOs is converted and appended to a single response. The private page
 * method builds the paged URL, sends a GET and returns either the parsed page stamped with the
 * HTTP status or an empty page carrying the error. The public method turns the first error page
 * into an error response and any exception into a response carrying it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Constants;
using Ralvolix.Core.ApiServices.DTOs;
using Ralvolix.Core.ApiServices.Extensions;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.Services
{
    public class BatchClient : BaseClient, IBatchClient
    {
        private const int DefaultPageSize = 20;
        private readonly HttpClient _httpClient;
        private readonly ILogger<BatchClient> _logger;

        public BatchClient(
            HttpClient httpClient,
            ILogger<BatchClient> logger,
            ISessionService sessionService) : base(sessionService)
        {
            _httpClient = httpClient;
            _logger = logger;
        }

        public async Task<BatchResponse> GetBatches()
        {
            _logger.LogTrace("Batch Request Start");
            try
            {
                var response = new BatchResponse();
                BasePaginatedModel<BatchDTO> downloadModel;
                // Each page is requested at the offset equal to the number of batches already
                // collected. With 45 batches and a page size of 20, the offsets are 0, 20 and 40.
                // The loop stops once the collected count reaches the reported total, or at an
                // empty page, which would not move the offset.
                do
                {
                    downloadModel = await GetBatches(DefaultPageSize, response.Batches.Count);
                    // An error on any page discards the batches gathered so far and returns only
                    // the status code and message.
                    if (downloadModel.IsError)
                        return new BatchResponse() { StatusCode = downloadModel.StatusCode, ErrorMessage = downloadModel.ErrorMessage };

                    response.Batches.AddRange(downloadModel.FromDTO());
                } while (downloadModel.Results.Count > 0 && downloadModel.Count > response.Batches.Count);

                // The status returned is that of the last page fetched.
                response.StatusCode = downloadModel.StatusCode;
                return response;
            }
            catch (Exception e)
            {
                return new BatchResponse() { Exception = e };
            }
        }

        /// <summary>
        /// This method has no try of its own. Network and parse exceptions propagate to the public
        /// GetBatches, whose catch wraps them.
        /// </summary>
        private async Task<BasePaginatedModel<BatchDTO>> GetBatches(int limit, int offset)
        {
            var baseUrl = BaseAddress + "/api/batches/";
            var url = baseUrl.AddPagedQueryParams(limit, offset);
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                if (!responseMessage.IsSuccessStatusCode)
                {
                    var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                    return new BasePaginatedModel<BatchDTO>() { StatusCode = responseMessage.StatusCode, ErrorMessage = error };
                }
                var streamString = await stream.StreamToStringAsync();
                var batchesDto = JsonConvert.DeserializeObject<BasePaginatedModel<BatchDTO>>(streamString, SerializerSettings.APISerilizerSettings);
                // StatusCode is assigned after parsing, so it reflects the HTTP reply rather than
                // anything in the body. A body of JSON null leaves batchesDto null, so this line
                // throws, and the exception ends in the caller's catch.
                batchesDto.StatusCode = responseMessage.StatusCode;
                return batchesDto;
            }
        }
    }
}
