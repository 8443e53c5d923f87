/*
 * Plain error body with description and error text; it does not derive from BaseResponse.
 */
namespace Ralvolix.Core.ApiServices.Responses
{
    public class ErrorResponse
    {
        public string ErrorDescription { get; set; }
        public string Error { get; set; }
    }
}
