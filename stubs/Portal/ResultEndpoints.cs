// Stand-in for the backend portal server (not to be had): result upload and the paged result history.
// A stored result is the posted ResultDTO plus the server's id and user_id; the history adds its batch
// and patient objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Portal
{
    internal static class ResultEndpoints
    {
        public static void Map(RouteGroupBuilder authorised)
        {
            authorised.MapPost("/api/results/", async (HttpContext http, PortalState state) =>
            {
                var body = await UserEndpoints.ReadObject(http.Request);
                if (body == null)
                {
                    return PortalServer.Error(400, "invalid_request", "A JSON object is required.");
                }

                lock (state.Gate)
                {
                    return Store(state, BearerFilter.CurrentUser(http), body);
                }
            });

            authorised.MapGet("/api/results/", (HttpContext http, PortalState state) =>
            {
                var query = http.Request.Query;
                var patientId = Views.Int(JsonValue.Create(query["patient_id"].ToString()));
                var testTypeId = Views.Int(JsonValue.Create(query["test_type_id"].ToString()));
                string ordering = query["ordering"];
                lock (state.Gate)
                {
                    var user = BearerFilter.CurrentUser(http);
                    IEnumerable<JsonObject> visible = state.Data.Results.Where(r => Visible(user, r));
                    if (patientId != null)
                    {
                        visible = visible.Where(r => Views.Int(r["patient_id"]) == patientId);
                    }

                    if (testTypeId != null)
                    {
                        visible = visible.Where(r => state.Batch(Views.Int(r["batch_id"]) ?? 0)?.TestType == testTypeId);
                    }

                    // "date" is oldest first; "-date" (and no ordering) newest first.
                    visible = ordering == "date"
                        ? visible.OrderBy(r => Views.Date(r["date"])).ThenBy(r => Views.Int(r["id"]))
                        : visible.OrderByDescending(r => Views.Date(r["date"])).ThenByDescending(r => Views.Int(r["id"]));
                    var page = visible.Select(r => Views.Result(state, r)).ToList();
                    return Results.Json(Paging.Page(http.Request, page));
                }
            });
        }

        /// <summary>A user sees results about themself, results they uploaded, and those of their patients.</summary>
        private static bool Visible(UserRecord user, JsonObject result)
        {
            var patientId = Views.Int(result["patient_id"]);
            return patientId == user.Id || Views.Int(result["user_id"]) == user.Id
                || (patientId != null && user.Patients.Contains(patientId.Value));
        }

        private static IResult Store(PortalState state, UserRecord user, JsonObject body)
        {
            var patientId = Views.Int(body["patient_id"]) ?? (user.UserType == "PATIENT_USER" ? user.Id : (int?)null);
            if (patientId == null)
            {
                return PortalServer.Error(400, "invalid_patient", "patient_id is required.");
            }

            if (patientId != user.Id && !user.Patients.Contains(patientId.Value))
            {
                return PortalServer.Error(403, "forbidden", "The result's patient is not one of yours.");
            }

            var batch = state.Batch(Views.Int(body["batch_id"]) ?? 0);
            if (batch == null)
            {
                return PortalServer.Error(400, "invalid_batch", "batch_id does not name a known batch.");
            }

            var stored = (JsonObject)body.DeepClone();
            stored.Remove("batch");
            stored.Remove("patient");
            stored["id"] = state.Data.Results.Select(r => Views.Int(r["id"]) ?? 0).DefaultIfEmpty(0).Max() + 1;
            stored["user_id"] = user.Id;
            stored["patient_id"] = patientId.Value;
            var date = Views.Date(stored["date"]) ?? DateTime.UtcNow;
            stored["date"] = date.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'", System.Globalization.CultureInfo.InvariantCulture);
            state.Data.Results.Add(stored);

            var testType = state.User(patientId.Value)?.TestTypes?.FirstOrDefault(t => t.TestTypeId == batch.TestType);
            if (testType != null && (testType.LastResultDate == null || testType.LastResultDate < date))
            {
                testType.LastResultDate = date;
            }

            return Results.Json(Views.Result(state, stored), statusCode: StatusCodes.Status201Created);
        }
    }
}
