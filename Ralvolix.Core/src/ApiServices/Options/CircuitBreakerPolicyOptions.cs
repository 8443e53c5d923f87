/*
 * Circuit-breaker settings defaulting to a 30-second break after 12 allowed exceptions unless
 * reassigned.
 */
using System;

namespace Ralvolix.Core.ApiServices.Options
{
    public class CircuitBreakerPolicyOptions
    {
        public TimeSpan DurationOfBreak { get; set; } = TimeSpan.FromSeconds(30);

        public int ExceptionsAllowedBeforeBreaking { get; set; } = 12;
    }
}
