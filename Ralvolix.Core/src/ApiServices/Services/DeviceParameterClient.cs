/*
 * Fetches all parameter records for one device model by paging through the devices endpoint twenty
 * at a time, filtered by a model query value. It gathers the raw DTOs into one response. The
 * private page method builds the URL from the model, limit and offset, sends a GET and returns
 * either the parsed page stamped with the HTTP status or an error page. The public method stops at
 * the first error, treats an empty result as an unknown device and wraps any exception in the
 * response.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Constants;
using Ralvolix.Core.ApiServices.DTOs;
using Ralvolix.Core.ApiServices.Extensions;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.Services
{
    public class DeviceParameterClient : BaseClient, IDeviceParameterClient
    {
        private const int DefaultPageSize = 20;
        private readonly HttpClient _httpClient;
        private readonly ILogger<DeviceParameterClient> _logger;

        public DeviceParameterClient(
            HttpClient httpClient,
            ILogger<DeviceParameterClient> logger,
            ISessionService sessionService) : base(sessionService)
        {
            _httpClient = httpClient;
            _logger = logger;
        }

        public async Task<DeviceParametersResponse> GetDeviceParameters(string deviceModel)
        {
            _logger.LogInformation("Device Parameter Request Start");
            try
            {
                var response = new DeviceParametersResponse() { DeviceParameters = new List<DeviceParametersDTO>() };
                BasePaginatedModel<DeviceParametersDTO> downloadModel;
                do
                {
                    // The offset is the number of records already gathered. For 25 records the
                    // calls use offsets 0 and 20. The second page of 5 brings the total to 25,
                    // which equals Count and ends the loop.
                    downloadModel = await GetDeviceParams(DefaultPageSize, response.DeviceParameters.Count, deviceModel);
                    if (downloadModel.IsError)
                    {
                        _logger.LogError("GetDeviceParameters Error {Error}", downloadModel.Error);
                        return new DeviceParametersResponse() { StatusCode = downloadModel.StatusCode, ErrorMessage = downloadModel.ErrorMessage };
                    }
                    // An empty page while Count is still larger would keep the offset unchanged, so
                    // it ends the loop as well.
                    response.DeviceParameters.AddRange(downloadModel.Results);
                } while (downloadModel.Results.Count > 0 && downloadModel.Count > response.DeviceParameters.Count);

                // An empty first page ends the loop at once. With no records, the reply carries
                // only the "Device not found" message, without the status code of the successful
                // request.
                if (response.DeviceParameters.Count == 0)
                {
                    return new DeviceParametersResponse() { ErrorMessage = "Device not found" };
                }
                response.StatusCode = downloadModel.StatusCode;
                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "GetDeviceParameters failed");
                return new DeviceParametersResponse() { Exception = e };
            }
        }

        /// <summary>
        /// Like the batch page method, this lets exceptions propagate to the public method's catch.
        /// A success body of JSON null makes the StatusCode assignment throw, which ends in the
        /// same catch.
        /// </summary>
        private async Task<BasePaginatedModel<DeviceParametersDTO>> GetDeviceParams(int limit, int offset, string model)
        {
            var query = new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("model", model),
            };

            var baseUrl = BaseAddress + "/api/devices/";
            // The model value goes in alongside limit and offset, so every page is requested with
            // the same filter.
            var url = baseUrl.AddQueryParams(query, limit, offset);

            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                var responseMessage = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                var stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                if (!responseMessage.IsSuccessStatusCode)
                {
                    var error = await stream.StreamToStringAsync().ConfigureAwait(false);
                    return new BasePaginatedModel<DeviceParametersDTO>() { StatusCode = responseMessage.StatusCode, ErrorMessage = error };
                }
                var streamString = await stream.StreamToStringAsync();
                var deviceParams = JsonConvert.DeserializeObject<BasePaginatedModel<DeviceParametersDTO>>(streamString, SerializerSettings.APISerilizerSettings);
                deviceParams.StatusCode = responseMessage.StatusCode;
                return deviceParams;
            }
        }
    }
}
