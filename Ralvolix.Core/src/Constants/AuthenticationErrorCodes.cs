/*
 * Four constant string codes, one per kind of authentication failure, so callers can name each
 * failure instead of repeating the literal.
 */
namespace Ralvolix.Core.Constants
{
    public class AuthenticationErrorCodes

    {
        public const string UsernameOrPasswordError = "auth-01";
        public const string UnsupportedDeviceError = "auth-02";
        public const string InvalidThirdPartyToken = "auth-03";
        public const string InvalidRefreshToken = "auth-04";
    }
}
