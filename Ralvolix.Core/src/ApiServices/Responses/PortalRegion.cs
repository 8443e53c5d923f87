/*
 * Portal region with a name and an API host read from the api_host key.
 */
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.Responses
{
    public class PortalRegion
    {
        public string Name { get; set; }
        [JsonProperty("api_host")]
        public string APIHost { get; set; }
    }
}
