/*
 * Token refresh body carrying the current access and refresh tokens.
 */
namespace Ralvolix.Core.ApiServices.Requests
{
    public class RefreshRequest
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
