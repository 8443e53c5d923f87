/*
 * Third-party login body; Json.NET rejects a null or missing token or device model.
 */
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.Requests
{
    public class ThirdPartyLoginRequest
    {
        [JsonRequired]
        public string LoginToken { get; set; }
        [JsonRequired]
        public string DeviceModel { get; set; }
    }
}
