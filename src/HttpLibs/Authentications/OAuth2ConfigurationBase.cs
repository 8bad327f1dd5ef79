/*
 * Base class for an app's OAuth2 server settings. Subclasses build the login and refresh requests
 * and map the server's parsed body to an OAuth2AuthResult. Any non-success status is reported as
 * ServerError with the raw body as the message, so InvalidCredentials can only come from a
 * subclass's mapping.
 */
using HttpLibs.Exceptions;
using HttpLibs.Rests;
using Newtonsoft.Json;

namespace HttpLibs.Authentications
{
    public abstract class OAuth2ConfigurationBase<TAuthRequestResponse> : IOAuth2Configuration
    {
        public abstract RestRequest CreateLoginRequest(string login, string password);

        public abstract RestRequest CreateRefreshRequest(string refreshToken);

        public OAuth2AuthResult HandleAuthResult(IRestResponse response)
        {
            if (response.IsSuccess)
            {
                TAuthRequestResponse result = JsonConvert.DeserializeObject<TAuthRequestResponse>(response.Content);

                return HandleAuthResult(result);
            }

            return new OAuth2AuthResult { IsSuccess = false, ErrorReason = AuthErrorReason.ServerError, ErrorMessage = response.Content };
        }

        protected abstract OAuth2AuthResult HandleAuthResult(TAuthRequestResponse response);
    }
}
