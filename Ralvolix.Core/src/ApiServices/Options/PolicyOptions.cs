/*
 * Groups circuit-breaker and retry settings; either stays null unless assigned.
 */
namespace Ralvolix.Core.ApiServices.Options
{
    public class PolicyOptions
    {
        public CircuitBreakerPolicyOptions HttpCircuitBreaker { get; set; }
        
        public RetryPolicyOptions HttpRetry { get; set; }
    }
}
