/*
 * Reply holding a portal version string beside the base status fields.
 */
namespace Ralvolix.Core.ApiServices.Responses
{
    public class PortalVersionResponse : BaseResponse
    {
        public string PortalVersion { get; set; }
    }
}
