// Stand-in for the backend portal server (not to be had): the wire shapes built from the state
// (UserData, PatientDTO, ResultDTO with its batch and patient), snake_case through the JSON options.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Portal
{
    internal static class Views
    {
        /// <summary>UserData: every JsonRequired member of the app's model is present and non-null.</summary>
        public static object Me(HttpRequest request, UserRecord u) => new
        {
            u.Id,
            u.UserType,
            Username = u.Username ?? string.Empty,
            FirstName = u.FirstName ?? string.Empty,
            LastName = u.LastName ?? string.Empty,
            u.Email,
            u.Telephone,
            u.AppEulaStatus,
            AppEulaLink = PortalServer.Host(request) + "/policies/eula",
            u.AppPrivacyStatus,
            AppPrivacyLink = PortalServer.Host(request) + "/policies/privacy",
            Settings = u.Settings ?? new Dictionary<string, string>(),
            u.TreatingPhysicianName,
            u.Clinic,
            u.EmailNotifications,
            u.PushNotifications,
            TestTypes = u.TestTypes ?? new List<TestTypeRecord>(),
        };

        /// <summary>PatientDTO: the patient's user id, names and test types.</summary>
        public static object Patient(UserRecord u) => new
        {
            u.Id,
            u.Username,
            u.FirstName,
            u.LastName,
            TestTypes = u.TestTypes ?? new List<TestTypeRecord>(),
        };

        /// <summary>A stored result as ResultDTO, with the batch and patient objects the app's FromDTO needs.</summary>
        public static JsonObject Result(PortalState state, JsonObject stored)
        {
            var copy = (JsonObject)stored.DeepClone();
            var batch = state.Batch(Int(stored["batch_id"]) ?? 0);
            var patient = state.User(Int(stored["patient_id"]) ?? 0);
            copy["batch"] = batch == null ? null : JsonSerializer.SerializeToNode(batch, PortalState.SeedJson);
            copy["patient"] = patient == null ? null : JsonSerializer.SerializeToNode(Patient(patient), PortalState.SeedJson);
            return copy;
        }

        public static int? Int(JsonNode node)
        {
            if (node is JsonValue value)
            {
                if (value.TryGetValue<int>(out var number))
                {
                    return number;
                }

                if (value.TryGetValue<string>(out var text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    return number;
                }
            }

            return null;
        }

        public static DateTime? Date(JsonNode node)
        {
            if (node is JsonValue value && value.TryGetValue<string>(out var text)
                && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date))
            {
                return date;
            }

            return null;
        }
    }
}
