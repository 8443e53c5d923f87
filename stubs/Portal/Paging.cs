// Stand-in for the backend portal server (not to be had): Django-REST limit/offset pages
// ({count, next, previous, results}) with absolute next/previous links, as the app follows them.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace Portal
{
    internal static class Paging
    {
        public static object Page<T>(HttpRequest request, IReadOnlyList<T> all, int defaultLimit = 20)
        {
            var limit = ReadInt(request, "limit", defaultLimit, 1);
            var offset = ReadInt(request, "offset", 0, 0);
            var results = all.Skip(offset).Take(limit).ToList();
            // Stepping back to the start, this previous link carries offset=0, whereas Django
            // REST's limit/offset paging drops offset there.
            return new
            {
                Count = all.Count,
                Next = offset + limit < all.Count ? Link(request, limit, offset + limit) : null,
                Previous = offset > 0 ? Link(request, limit, Math.Max(0, offset - limit)) : null,
                Results = results,
            };
        }

        private static int ReadInt(HttpRequest request, string name, int fallback, int minimum)
        {
            return int.TryParse(request.Query[name].ToString(), out var value) && value >= minimum ? value : fallback;
        }

        private static string Link(HttpRequest request, int limit, int offset)
        {
            var query = new List<KeyValuePair<string, string>>();
            foreach (var pair in request.Query)
            {
                if (pair.Key != "limit" && pair.Key != "offset" && pair.Key.Length > 0)
                {
                    query.Add(new KeyValuePair<string, string>(pair.Key, pair.Value.ToString()));
                }
            }

            query.Add(new KeyValuePair<string, string>("limit", limit.ToString()));
            query.Add(new KeyValuePair<string, string>("offset", offset.ToString()));
            return QueryHelpers.AddQueryString(PortalServer.Host(request) + request.Path.Value, query);
        }
    }
}
