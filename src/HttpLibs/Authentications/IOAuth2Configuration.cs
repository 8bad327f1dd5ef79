/*
 * Lets an app shape its token requests and turn the server's raw response into an
 * OAuth2AuthResult.
 */
using HttpLibs.Rests;

namespace HttpLibs.Authentications
{
    public interface IOAuth2Configuration
    {
        RestRequest CreateLoginRequest(string login, string password);
        RestRequest CreateRefreshRequest(string refreshToken);
        OAuth2AuthResult HandleAuthResult(IRestResponse response);
    }
}
