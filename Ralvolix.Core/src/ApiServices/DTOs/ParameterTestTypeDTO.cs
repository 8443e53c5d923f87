using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.DTOs
{
    /// <summary>
    /// A phone's correction parameters for one test type: y = A·x² + B·x + C.
    /// </summary>
    public class ParameterTestTypeDTO
    {
        [JsonProperty("test_type_id")]
        public int TestTypeId { get; set; }

        [JsonProperty("mapping_parameter_a")]
        public double A { get; set; }

        [JsonProperty("mapping_parameter_b")]
        public double B { get; set; }

        [JsonProperty("mapping_parameter_c")]
        public double C { get; set; }
    }
}
