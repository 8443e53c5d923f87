/*
 * Version check reply: app version status and update link, read from snake_case keys.
 */
using Ralvolix.Core.Enums;
using Newtonsoft.Json;

namespace Ralvolix.Core.ApiServices.Responses
{
    public class VersionControlResponse : BaseResponse
    {
        [JsonProperty("app_version_status")]
        public AppVersionStatus AppVersionStatus { get; set; }
        
        [JsonProperty("update_link")]
        public string UpdateUrl { get; set; }
    }
}
