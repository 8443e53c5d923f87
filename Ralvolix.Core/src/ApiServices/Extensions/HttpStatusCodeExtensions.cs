/*
 * Any status code from 200 to 299 inclusive counts as success, so 204 does and 0 or 302 do not.
 */
using System.Net;

namespace Ralvolix.Core.ApiServices.Extensions
{
    public static class HttpStatusCodeExtensions
    {
        public static bool IsSuccessStatusCode(this HttpStatusCode statusCode)
        {
            return ((int) statusCode >= 200) && ((int) statusCode <= 299);
        }
    }
}
