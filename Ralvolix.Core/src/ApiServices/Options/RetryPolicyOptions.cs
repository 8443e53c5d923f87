/*
 * Retry settings defaulting to 3 for Count and 2 for BackoffPower unless reassigned.
 */
namespace Ralvolix.Core.ApiServices.Options
{
    public class RetryPolicyOptions
    {
        public int Count { get; set; } = 3;
        public int BackoffPower { get; set; } = 2;
    }
}
