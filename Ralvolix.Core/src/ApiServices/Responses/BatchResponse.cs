/*
 * Batch list reply, starting as an empty list so callers enumerate without a null check.
 */
using System.Collections.Generic;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.ApiServices.Responses
{
    public class BatchResponse : BaseResponse
    {
        public List<Batch> Batches { get; set; } = new List<Batch>();
    }
}
