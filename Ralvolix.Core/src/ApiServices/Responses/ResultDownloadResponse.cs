/*
 * Result download reply, starting as an empty list so a failed call still enumerates.
 */
using System.Collections.Generic;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.ApiServices.Responses
{
    public class ResultDownloadResponse : BaseResponse
    {
        public List<ApplicationResultModel> Results { get; set; } = new List<ApplicationResultModel>();
    }
}
