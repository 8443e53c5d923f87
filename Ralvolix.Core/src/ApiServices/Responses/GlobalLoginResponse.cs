/*
 * Global login reply listing portal regions, null unless assigned.
 */
using System.Collections.Generic;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.ApiServices.Responses
{
    public class GlobalLoginResponse : BaseResponse
    {
        public List<PortalRegion> Regions { get; set; }
    }
}
