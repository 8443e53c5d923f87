// Stand-in for the backend portal server (not to be had): the reference data the app downloads
// (batches, device parameters, translations, app-version check, reader configurations, supported
// phones) and the policy texts its web view opens.
using System;
using System.Linq;
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Portal
{
    internal static class CatalogueEndpoints
    {
        /// <summary>Reader configurations are read by the app with default (PascalCase) names.</summary>
        private static readonly JsonSerializerOptions Pascal = new JsonSerializerOptions();

        public static void Map(RouteGroupBuilder open, RouteGroupBuilder authorised)
        {
            authorised.MapGet("/api/batches/", (HttpRequest request, PortalState state) =>
            {
                lock (state.Gate)
                {
                    return Results.Json(Paging.Page(request, state.Data.Batches.OrderBy(b => b.Id).ToList()));
                }
            });

            authorised.MapGet("/api/devices/", (HttpRequest request, PortalState state) =>
            {
                string model = request.Query["model"];
                lock (state.Gate)
                {
                    var devices = state.Data.Devices
                        .Where(d => string.IsNullOrEmpty(model) || string.Equals(d.Model, model, StringComparison.OrdinalIgnoreCase))
                        .ToList();
                    return Results.Json(Paging.Page(request, devices));
                }
            });

            authorised.MapGet("/api/translations/", (HttpRequest request, PortalState state) =>
            {
                // The served set replaces the app's file for that culture, so only cultures in the seed
                // are served (matched on the Accept-Language language); any other gets a 404.
                foreach (var tag in request.GetTypedHeaders().AcceptLanguage.OrderByDescending(l => l.Quality ?? 1))
                {
                    var language = tag.Value.Value.Split('-')[0].ToLowerInvariant();
                    if (state.Data.Translations.TryGetValue(language, out var texts))
                    {
                        return Results.Json(new { Locale = language, Localisations = texts });
                    }
                }

                return PortalServer.Error(404, "not_found", "No translations for the requested language.");
            });

            open.MapGet("/api/appversion/", (HttpRequest request, PortalState state) =>
            {
                string platform = request.Query["device_platform"];
                var entry = state.Data.AppVersions.FirstOrDefault(a => string.Equals(a.Platform, platform, StringComparison.OrdinalIgnoreCase));
                var version = ParseVersion(request.Query["app_version"]);
                if (entry == null || version == null)
                {
                    return PortalServer.Error(400, "invalid_request", "Unknown device_platform or app_version.");
                }

                var status = version < ParseVersion(entry.Minimum) ? "NotSupported"
                    : version < ParseVersion(entry.Latest) ? "NotLatest"
                    : "Latest";
                return Results.Json(new { AppVersionStatus = status, entry.UpdateLink });
            });

            open.MapGet("/config/ReaderConfiguration", (HttpRequest request, PortalState state) =>
            {
                string model = request.Query["deviceModel"];
                string reader = request.Query["readerId"];
                var configurations = state.Data.ReaderConfigurations
                    .Where(c => string.Equals(c.DeviceModel, model, StringComparison.OrdinalIgnoreCase))
                    .Where(c => string.IsNullOrEmpty(reader) || c.ReaderId == reader)
                    .Select(c => new { c.DeviceModel, c.ReaderId, c.InitialHFactor })
                    .ToList();
                return Results.Json(new { Configurations = configurations }, Pascal);
            });

            open.MapGet("/whitelist/ralvolix_devices.json", (PortalState state) => Results.Json(state.Data.SupportedDevices));

            open.MapGet("/policies/{name}", (string name, PortalState state) =>
            {
                if (!state.Data.Policies.TryGetValue(name, out var policy))
                {
                    return Results.NotFound();
                }

                var html = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(policy.Title)
                    + "</title></head><body><h1>" + WebUtility.HtmlEncode(policy.Title) + "</h1><p>Version "
                    + WebUtility.HtmlEncode(policy.Version) + "</p><p>" + WebUtility.HtmlEncode(policy.Text) + "</p></body></html>";
                return Results.Content(html, "text/html; charset=utf-8");
            });
        }

        /// <summary>"3", "3.1" or "3.1.0.42" → a four-part Version, missing parts 0, so "1.0" equals "1.0.0".</summary>
        private static Version ParseVersion(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            if (!Version.TryParse(text.Contains('.') ? text : text + ".0", out var v))
            {
                return null;
            }

            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }
    }
}
