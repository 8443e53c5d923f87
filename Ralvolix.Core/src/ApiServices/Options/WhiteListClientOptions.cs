/*
 * White-list client options, adding only the Key name to base address and timeout.
 */
namespace Ralvolix.Core.ApiServices.Options
{
    public class WhiteListClientOptions : HttpClientOptions
    {
        public const string Key = "WhiteListClient";
    }
}
