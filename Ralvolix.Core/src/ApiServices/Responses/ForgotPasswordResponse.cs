/*
 * Forgot-password reply carrying only the base status and error fields.
 */
namespace Ralvolix.Core.ApiServices.Responses
{
    public class ForgotPasswordResponse : BaseResponse
    {
    }
}
