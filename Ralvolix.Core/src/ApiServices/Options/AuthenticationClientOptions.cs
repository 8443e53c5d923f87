/*
 * Authentication client options: inherited base address and timeout plus client credentials, named
 * by Key.
 */
namespace Ralvolix.Core.ApiServices.Options
{
    public class AuthenticationClientOptions : HttpClientOptions
    {
        public const string Key = "AuthenticationClient";
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

    }
}
