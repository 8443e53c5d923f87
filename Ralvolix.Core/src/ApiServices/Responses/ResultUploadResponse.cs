/*
 * Upload reply carrying the server-side id given to the result.
 */
namespace Ralvolix.Core.ApiServices.Responses
{
    public class ResultUploadResponse : BaseResponse
    {
        public int RemoteId { get; set; }
    }
}
