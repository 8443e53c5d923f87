/*
 * Reader configuration reply wrapping one configuration model, null unless assigned.
 */
using Ralvolix.Core.Models;

namespace Ralvolix.Core.ApiServices.Responses
{
    public class ReaderConfigurationResponse : BaseResponse
    {
        public ReaderConfigurationJsonModel ReaderConfigurations { get; set; }
    }
}
