/*
 * White-list reply holding a string-to-string map, null unless assigned.
 */
using System.Collections.Generic;

namespace Ralvolix.Core.ApiServices.Responses
{
    public class WhiteListResponse: BaseResponse
    {
        public Dictionary<string, string> WhiteList { get; set; }
    }
}
