/*
 * Policy context keys; the other files write these strings out literally, so both places must
 * change together.
 */
namespace HttpLibs.Authentications
{
    internal class AuthenticationConstants
    {
        public const string DISABLE_AUTH_KEY = "disable_auth";
        public const string AUTH_REQUEST_KEY = "auth_request";
    }
}
