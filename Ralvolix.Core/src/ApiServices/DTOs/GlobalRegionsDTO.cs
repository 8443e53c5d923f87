/*
 * Wrapper holding a list of portal regions, each with a name and API host.
 */
using System.Collections.Generic;
using Ralvolix.Core.ApiServices.Responses;

namespace Ralvolix.Core.ApiServices.DTOs
{
    public class GlobalRegionsDTO
    {
        public List<PortalRegion> Regions { get; set; }
    }
}
