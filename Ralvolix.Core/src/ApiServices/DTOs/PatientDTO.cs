using System.Collections.Generic;
using Ralvolix.Core.Models;
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.DTOs
{
    /// <summary>
    /// A patient as the portal lists it, and as it is nested in a downloaded result.
    /// </summary>
    public class PatientDTO
    {
        /// <summary>
        /// The patient's portal id, kept locally as Patient.RemoteId.
        /// </summary>
        [JsonProperty("id")]
        public int RemoteId { get; set; }

        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        /// <summary>
        /// A downloaded result looks up its test name here, so this must be present in results.
        /// </summary>
        [JsonProperty("test_types")]
        public List<TestTypeModel> TestTypes { get; set; }
    }
}
