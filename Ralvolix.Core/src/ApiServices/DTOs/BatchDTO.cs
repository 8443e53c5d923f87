/*
 * Json.NET data shape for a test batch as the API sends it, with snake_case wire names mapped onto
 * properties; ResultConverter copies every field except TestTypeId into a Batch model.
 */
using System;
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.DTOs
{
    public class BatchDTO
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Id of the test type; ResultConverter matches it against the patient's test types to fill
        /// TestName.
        /// </summary>
        [JsonProperty("test_type")]
        public int TestTypeId { get; set; }

        [JsonProperty("calibration_parameter_a")]
        public double A { get; set; }
        
        [JsonProperty("calibration_parameter_b")]
        public double B { get; set; }
        
        [JsonProperty("calibration_parameter_c")]
        public double C { get; set; }
        
        [JsonProperty("calibration_parameter_d")]
        public double D { get; set; }

        [JsonProperty("product_id")]
        public string ProductId { get; set; }

        [JsonProperty("batch_no")]
        public string BatchNumber { get; set; }

        [JsonProperty("lower_limit")]
        public double LowerLimit { get; set; }

        [JsonProperty("upper_limit")]
        public double UpperLimit { get; set; }

        [JsonProperty("concentration_units")]
        public string Unit { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Non-nullable, so a date absent from the JSON leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("creation_date")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("expiry_date")]
        public DateTime ExpiryDate { get; set; }
    }
}
