// Stand-in for the backend portal server (not to be had): builds the web application (not started) so
// that Program and the tests can run it, bound to 127.0.0.1 only.
using System;
using System.IO;
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Portal
{
    public static class PortalServer
    {
        /// <summary>
        /// Builds the portal for <paramref name="url"/> (host must be 127.0.0.1; port 0 picks a free
        /// one, read it from app.Urls after start). The seed defaults to seed.json beside the program.
        /// The live state is the PortalState singleton in app.Services.
        /// </summary>
        public static WebApplication Create(string url, string seedPath = null)
        {
            var uri = new Uri(url);
            if (!IPAddress.TryParse(uri.Host, out var address) || !address.Equals(IPAddress.Loopback))
            {
                throw new ArgumentException("The portal binds to 127.0.0.1 only: " + url, nameof(url));
            }

            seedPath ??= Path.Combine(AppContext.BaseDirectory, "seed.json");
            var state = PortalState.Load(seedPath);

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.WebHost.UseUrls(uri.GetLeftPart(UriPartial.Authority));
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.AddSingleton(state);
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower;
                o.SerializerOptions.PropertyNameCaseInsensitive = true;
            });

            var app = builder.Build();

            var open = app.MapGroup("");
            var authorised = app.MapGroup("").AddEndpointFilter<BearerFilter>();
            AuthEndpoints.Map(open);
            UserEndpoints.Map(authorised);
            CatalogueEndpoints.Map(open, authorised);
            ResultEndpoints.Map(authorised);
            return app;
        }

        /// <summary>The body every error carries: the shape the app's ErrorResponse reads.</summary>
        internal static IResult Error(int status, string error, string description) =>
            Results.Json(new { Error = error, ErrorDescription = description }, statusCode: status);

        /// <summary>The absolute address of this server as the client reached it, without a trailing "/".</summary>
        internal static string Host(HttpRequest request) =>
            request.Scheme + "://" + request.Host.Value + request.PathBase.Value;
    }
}
