// Stand-in for the backend portal server (not to be had): the signed-in user (read, profile and
// notification changes, policy acceptance), a clinic user's patients, portal version, message of the day.
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Portal
{
    /// <summary>
    /// Registers routes on the authorised group, where BearerFilter.CurrentUser gives the signed-in
    /// user. Each handler that reads or changes users or patients does so inside state.Gate, while
    /// a PATCH body is parsed before the lock is taken. Patch checks for a username clash, ignoring
    /// case, before it changes anything. The patients list resolves the user's Patients ids, drops
    /// unknown ones, and orders the rest by id before paging.
    /// </summary>
    internal static class UserEndpoints
    {
        public static void Map(RouteGroupBuilder authorised)
        {
            authorised.MapGet("/api/users/me/", (HttpContext http, PortalState state) =>
            {
                lock (state.Gate)
                {
                    return Results.Json(Views.Me(http.Request, BearerFilter.CurrentUser(http)));
                }
            });

            authorised.MapPatch("/api/users/me/", async (HttpContext http, PortalState state) =>
            {
                var body = await ReadObject(http.Request);
                if (body == null)
                {
                    return PortalServer.Error(400, "invalid_request", "A JSON object is required.");
                }

                lock (state.Gate)
                {
                    return Patch(state, BearerFilter.CurrentUser(http), body);
                }
            });

            authorised.MapGet("/api/patients/", (HttpContext http, PortalState state) =>
            {
                // The app sends "is_active=True?" (its query builder adds a second '?'), so only the start is read.
                var activeOnly = http.Request.Query["is_active"].ToString().StartsWith("true", System.StringComparison.OrdinalIgnoreCase);
                lock (state.Gate)
                {
                    var patients = BearerFilter.CurrentUser(http).Patients
                        .Select(state.User)
                        .Where(p => p != null && (!activeOnly || p.IsActive))
                        .OrderBy(p => p.Id)
                        .Select(Views.Patient)
                        .ToList();
                    return Results.Json(Paging.Page(http.Request, patients));
                }
            });

            authorised.MapGet("/api/version", (PortalState state) => Results.Json(new { Version = state.Data.PortalVersion ?? "0.0.0" }));

            authorised.MapGet("/api/motd", (PortalState state) =>
                state.Data.Motd == null
                    ? PortalServer.Error(404, "not_found", "There is no message of the day.")
                    : Results.Json(state.Data.Motd));
        }

        /// <summary>
        /// Applies the keys present in the body. Null strings are left alone; policy flags only ever go
        /// from false to true (an accepted policy is not revoked by a false); notification flags are set
        /// as sent.
        /// </summary>
        private static IResult Patch(PortalState state, UserRecord user, JsonObject body)
        {
            var username = Text(body, "username");
            if (username != null && state.Data.Users.Any(u => u.Id != user.Id && string.Equals(u.Username, username, System.StringComparison.OrdinalIgnoreCase)))
            {
                return PortalServer.Error(400, "username_taken", "That username is already in use.");
            }

            user.Username = username ?? user.Username;
            user.Email = Text(body, "email") ?? user.Email;
            user.Telephone = Text(body, "telephone") ?? user.Telephone;
            user.FirstName = Text(body, "first_name") ?? user.FirstName;
            user.LastName = Text(body, "last_name") ?? user.LastName;
            user.AppEulaStatus |= Flag(body, "app_eula_status") == true;
            user.AppPrivacyStatus |= Flag(body, "app_privacy_status") == true;
            user.EmailNotifications = Flag(body, "email_notifications") ?? user.EmailNotifications;
            user.PushNotifications = Flag(body, "push_notifications") ?? user.PushNotifications;
            return Results.Json(new { user.Id, user.Username, user.AppEulaStatus, user.AppPrivacyStatus });
        }

        internal static async Task<JsonObject> ReadObject(HttpRequest request)
        {
            try
            {
                return await JsonNode.ParseAsync(request.Body) as JsonObject;
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }

        private static string Text(JsonObject body, string key) =>
            body[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

        private static bool? Flag(JsonObject body, string key) =>
            body[key] is JsonValue v && v.TryGetValue<bool>(out var b) ? b : null;
    }
}
