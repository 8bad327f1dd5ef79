/*
 * Outcome of one login or refresh call. AuthenticationService stores the three token fields only
 * when IsSuccess is true, and logs out on InvalidCredentials.
 */
using System;
using HttpLibs.Exceptions;

namespace HttpLibs.Authentications
{
    public class OAuth2AuthResult
    {
        public bool IsSuccess { get; set; }
        public AuthErrorReason ErrorReason { get; set; }
        public string ErrorMessage { get; set; }

        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
        public DateTime ExpiresAt { get; set; }
    }
}
