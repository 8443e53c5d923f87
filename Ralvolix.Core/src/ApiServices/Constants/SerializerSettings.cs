using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ralvolix.Core.ApiServices.Constants
{
    /// <summary>
    /// JSON settings shared by the portal clients.
    /// </summary>
    public static class SerializerSettings
    {
        /// <summary>
        /// Property names are written and read in snake_case, so AppEulaStatus is
        /// "app_eula_status"; JsonProperty names and dictionary keys are kept as they are. Nulls
        /// are written.
        /// </summary>
        public static JsonSerializerSettings APISerilizerSettings { get; } = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new SnakeCaseNamingStrategy()
            }
        };
    }
}
