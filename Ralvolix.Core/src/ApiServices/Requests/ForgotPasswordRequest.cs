/*
 * Forgot-password body; Json.NET rejects a null or missing Username when reading or writing it.
 */
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.Requests
{
    public class ForgotPasswordRequest
    {
        [JsonRequired]
        public string Username { get; set; }
    }
}
