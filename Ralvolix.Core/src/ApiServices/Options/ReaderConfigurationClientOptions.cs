/*
 * Reader configuration client options, adding only the Key name to base address and timeout.
 */
namespace Ralvolix.Core.ApiServices.Options
{
    public class ReaderConfigurationClientOptions : HttpClientOptions
    {
        public const string Key = "ReaderConfigurationClient";
    }
}
