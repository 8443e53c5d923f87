/*
 * Reply with Title and Body strings beside the base status fields.
 */
namespace Ralvolix.Core.ApiServices.Responses
{
    public class MotDResponse : BaseResponse
    {
        public string Title { get; set; }

        public string Body { get; set; }
    }
}
