/*
 * Json.NET shape for one device's parameters: manufacturer, name and model strings plus the test
 * types it supports.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.DTOs
{
    public class DeviceParametersDTO
    {
        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("model")]
        public string DeviceModel { get; set; }

        [JsonProperty("test_types")]
        public List<ParameterTestTypeDTO> TestTypes { get; set; }
    }
}
