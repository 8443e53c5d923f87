/*
 * One page of an API reply: total Count, Next and Previous page URLs and this page's Results, null
 * unless set; ResultPager stops when Next is null.
 */
using System.Collections.Generic;

namespace Ralvolix.Core.ApiServices.Responses
{
    public class BasePaginatedModel<TResponse> : BaseResponse
    {
        public int Count { get; set; }

        public string Next { get; set; }

        public string Previous { get; set; }

        public List<TResponse> Results { get; set; } = null;
    }
}
