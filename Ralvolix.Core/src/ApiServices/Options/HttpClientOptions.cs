/*
 * Shared base for client options; Timeout stays TimeSpan.Zero unless set.
 */
using System;

namespace Ralvolix.Core.ApiServices.Options
{
    public abstract class HttpClientOptions
    {
        public Uri BaseAddress { get; set; }

        public TimeSpan Timeout { get; set; }
    }
}
