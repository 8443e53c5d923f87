/*
 * Device parameters reply holding the parameter DTOs, null unless assigned.
 */
using System.Collections.Generic;
using Ralvolix.Core.ApiServices.DTOs;

namespace Ralvolix.Core.ApiServices.Responses
{
    public class DeviceParametersResponse : BaseResponse
    {
        public List<DeviceParametersDTO> DeviceParameters { get; set; }
    }
}
