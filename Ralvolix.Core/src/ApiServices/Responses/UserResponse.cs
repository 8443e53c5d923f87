/*
 * User reply wrapping one UserData model.
 */
using Ralvolix.Core.Models;

namespace Ralvolix.Core.ApiServices.Responses
{
    public class UserResponse : BaseResponse
    {
        public UserData User { get; set; }
    }
}
