/*
 * Login body; Json.NET rejects a null or missing user name, password or device model when reading
 * or writing it.
 */
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.Requests
{
    public class LoginRequest
    {
        [JsonRequired]
        public string Username { get; set; }
        [JsonRequired]
        public string Password { get; set; }
        [JsonRequired]
        public string DeviceModel { get; set; }
    }
}
