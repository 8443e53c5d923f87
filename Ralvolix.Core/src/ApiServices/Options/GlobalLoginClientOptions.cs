/*
 * Global login client options, adding only the Key name to base address and timeout.
 */
namespace Ralvolix.Core.ApiServices.Options
{
    public class GlobalLoginClientOptions : HttpClientOptions
    {
        public const string Key = "GlobalLoginClient";
    }
}
