/*
 * Builds query strings onto URLs: AddQueryParams escapes and joins each key and value with '&' and
 * appends limit and offset; AddPagedQueryParams appends only limit and offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralvolix.Core.ApiServices.Extensions
{
    public static class StringExtensions
    {
        public static string AddQueryParams(this string url, IEnumerable<KeyValuePair<string, object>> arguments = null, int? limit = null, int? offset = null)
        {
            // With no arguments the url comes back unchanged and limit and offset are ignored too.
            if (arguments == null)
            {
                return url;
            }

            // Every value must be non-null since ToString is called on it; e.g. {device_platform:
            // Android} with limit 10 gives url?device_platform=Android&limit=10.
            var concatenatedArguments = string.Join("&", arguments.Select(kvp =>
                $"{Uri.EscapeDataString(kvp.Key)}={Uri.EscapeDataString(kvp.Value.ToString())}"));

            if (limit.HasValue)
            {
                concatenatedArguments += $"&limit={limit}"; 
            }
            if (offset.HasValue)
            {
                concatenatedArguments += $"&offset={offset}"; 
            }

            return $"{url}?{concatenatedArguments}";
        }

        public static string AddPagedQueryParams(this string url, int? limit = null, int? offset = null)
        {
            // Each part starts with '&', so limit 20 and offset 40 give url?&limit=20&offset=40,
            // and neither gives url?.
            var concatenatedArguments = string.Empty;
            if (limit.HasValue)
            {
                concatenatedArguments += $"&limit={limit}"; 
            }
            if (offset.HasValue)
            {
                concatenatedArguments += $"&offset={offset}"; 
            }

            return $"{url}?{concatenatedArguments}";
        }
    }
}
