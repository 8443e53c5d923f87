/*
 * Wraps one application result model for upload.
 */
using Ralvolix.Core.Models;

namespace Ralvolix.Core.ApiServices.Requests
{
    public class ResultUploadRequest
    {
        public ApplicationResultModel ResultModel { get; set; }
    }
}
