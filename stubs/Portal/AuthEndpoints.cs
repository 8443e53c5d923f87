// Stand-in for the backend portal server (not to be had): region lookup and sign-in (password,
// partner token, refresh, password reset). A plain stand-in: passwords are checked against the seed,
// no external identity provider.
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Portal
{
    internal static class AuthEndpoints
    {
        private class TokenBody
        {
            public string ClientId { get; set; }
            public string ClientSecret { get; set; }
            public string DeviceModel { get; set; }
            public string DevicePlatform { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            public string PushNotificationToken { get; set; }
            public string LoginToken { get; set; }
            public string AccessToken { get; set; }
            public string RefreshToken { get; set; }
        }

        private class ResetBody
        {
            public string Username { get; set; }
        }

        public static void Map(RouteGroupBuilder open)
        {
            open.MapGet("/live/{app}/users/{id}/regions", (HttpRequest request, PortalState state, string id) =>
            {
                lock (state.Gate)
                {
                    var known = state.Data.Users.Any(u => Hash(u.Username) == id || (u.Email != null && Hash(u.Email) == id));
                    var regions = known
                        ? new[] { new { Name = state.Data.RegionName, ApiHost = PortalServer.Host(request) } }
                        : Array.Empty<object>();
                    return Results.Json(new { Regions = regions });
                }
            });

            open.MapPost("/api/auth/token/", (TokenBody body, PortalState state) =>
            {
                lock (state.Gate)
                {
                    if (!ClientOk(state, body))
                    {
                        return PortalServer.Error(400, "invalid_client", "Unknown client id or secret.");
                    }

                    var user = state.Data.Users.FirstOrDefault(u => u.IsActive && u.Password != null
                        && (string.Equals(u.Username, body.Username, StringComparison.OrdinalIgnoreCase)
                            || (u.Email != null && string.Equals(u.Email, body.Username, StringComparison.OrdinalIgnoreCase)))
                        && u.Password == body.Password);
                    if (user == null)
                    {
                        return PortalServer.Error(400, "auth-01", "The username or password is incorrect.");
                    }

                    if (!DeviceOk(state, body.DeviceModel))
                    {
                        return PortalServer.Error(400, "auth-02", "This device is not supported.");
                    }

                    if (!string.IsNullOrEmpty(body.PushNotificationToken) && !user.PushTokens.Any(p => p.Token == body.PushNotificationToken))
                    {
                        user.PushTokens.Add(new PushRegistration
                        {
                            Token = body.PushNotificationToken,
                            DeviceModel = body.DeviceModel,
                            DevicePlatform = body.DevicePlatform,
                            RegisteredAt = DateTime.UtcNow,
                        });
                    }

                    var session = state.Issue(user, true);
                    return Results.Json(new { session.AccessToken, session.RefreshToken, TokenType = "Bearer" });
                }
            });

            open.MapPost("/api/auth/thirdpartylogin/", (TokenBody body, PortalState state) =>
            {
                lock (state.Gate)
                {
                    var user = string.IsNullOrEmpty(body.LoginToken)
                        ? null
                        : state.Data.Users.FirstOrDefault(u => u.IsActive && u.LoginToken == body.LoginToken);
                    if (user == null)
                    {
                        return PortalServer.Error(400, "auth-03", "The partner login token is not valid.");
                    }

                    if (!DeviceOk(state, body.DeviceModel))
                    {
                        return PortalServer.Error(400, "not_supported_device", "This device is not supported.");
                    }

                    var session = state.Issue(user, false);
                    return Results.Json(new { session.AccessToken, TokenType = "Bearer" });
                }
            });

            open.MapPost("/api/auth/refresh/", (TokenBody body, PortalState state) =>
            {
                lock (state.Gate)
                {
                    if (!ClientOk(state, body))
                    {
                        return PortalServer.Error(400, "invalid_client", "Unknown client id or secret.");
                    }

                    var session = state.Refresh(body.AccessToken, body.RefreshToken);
                    return session == null
                        ? PortalServer.Error(400, "auth-04", "The refresh token is not valid.")
                        : Results.Json(new { session.AccessToken, session.RefreshToken, TokenType = "Bearer" });
                }
            });

            open.MapPost("/api/auth/password/", (ResetBody body) =>
                string.IsNullOrWhiteSpace(body?.Username)
                    ? PortalServer.Error(400, "invalid_request", "A username is required.")
                    : Results.Json(new { Detail = "If the account exists, a password reset e-mail has been sent." }));
        }

        private static bool ClientOk(PortalState state, TokenBody body)
        {
            var client = state.Data.Client;
            return client == null || (client.ClientId == body.ClientId && client.ClientSecret == body.ClientSecret);
        }

        private static bool DeviceOk(PortalState state, string model) =>
            model != null && state.Data.SupportedDevices.ContainsKey(model);

        /// <summary>The app's CryptoHelper.NormalizeId: SHA1 hex of the identifier, e-mail domains IDN→ASCII first.</summary>
        private static string Hash(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }

            if (identifier.Contains('@'))
            {
                var parts = identifier.Split('@');
                identifier = parts[0] + "@" + new IdnMapping().GetAscii(parts[1]);
            }

            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(identifier))).ToLowerInvariant();
        }
    }
}
