/*
 * Token reply with access and refresh tokens beside base status fields.
 */
namespace Ralvolix.Core.ApiServices.Responses
{
    public class TokenResponse : BaseResponse
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
