/*
 * Policy context keys, shared by the request service, the handlers and the OAuth2 policy.
 */
namespace HttpLibs.Authentications
{
    internal class AuthenticationConstants
    {
        public const string DISABLE_AUTH_KEY = "disable_auth";
        public const string AUTH_REQUEST_KEY = "auth_request";
    }
}
