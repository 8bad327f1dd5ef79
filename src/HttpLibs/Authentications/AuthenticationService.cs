/*
 * Logs in with credentials or with a stored refresh token, and keeps the result in user storage.
 * Both paths go through ExecuteAuthRequest, which tags the call with the auth_request context so
 * that RefreshTokenHandler and the OAuth2 retry policy leave it alone. The configuration then
 * interprets the response; new tokens are stored, and InvalidCredentials clears them. The OAuth2
 * policy calls LoginWithRefreshToken through IAuthenticationService after a 401.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using HttpLibs.Exceptions;
using HttpLibs.Rests;
using Polly;

namespace HttpLibs.Authentications
{
    public class AuthenticationService : IAuthenticationService
    {
        private readonly IRequestService _requestService;
        private readonly IUserStorageService _storageService;
        private readonly IOAuth2Configuration _configuration;
        /// <summary>
        /// Allows one auth request at a time, so concurrent refreshes run one after another, each
        /// sending the refresh token that the one before stored, and each stores its result in turn.
        /// </summary>
        private readonly SemaphoreSlim _mutex = new SemaphoreSlim(1,1);

        public AuthenticationService(
            IRequestService requestService, 
            IUserStorageService storageService, 
            IOAuth2Configuration configuration)
        {
            _requestService = requestService;
            _storageService = storageService;
            _configuration = configuration;
        }
        
        public bool CanLoginWithRefreshToken()
        {
            return _storageService.Get() != null;
        }

        public async Task<bool> LoginWithCredentials(string login, string password)
        {
            var result = await ExecuteAuthRequest(() => _configuration.CreateLoginRequest(login, password), false);
            return result.IsSuccess;
        }

        public async Task<bool> LoginWithRefreshToken()
        {
            if (!CanLoginWithRefreshToken())
                return false;
            
            var result = await ExecuteAuthRequest(() => _configuration.CreateRefreshRequest(_storageService.Get()?.RefreshToken), true);
            return result.IsSuccess;
        }

        public Task Logout()
        {
            _storageService.Delete();
            return Task.CompletedTask;
        }
        
        private async Task<OAuth2AuthResult> ExecuteAuthRequest(Func<RestRequest> createRequest, bool withAuthentication)
        {
            await _mutex.WaitAsync();

            try
            {
                // Because a context is passed, RequestService attaches it as given and does not
                // apply withAuthentication. CancellationToken.None means the caller cannot cancel
                // this call.
                var response = await _requestService.Execute(createRequest(), CancellationToken.None, withAuthentication, new Context {{ AuthenticationConstants.AUTH_REQUEST_KEY, true }});

                var result = _configuration.HandleAuthResult(response);

                if (result.IsSuccess)
                {
                    _storageService.Store(new StorageModel
                    {
                        RefreshToken = result.RefreshToken,
                        AccessToken = result.AccessToken,
                        ExpireDate = result.ExpiresAt
                    });
                }
                else if (result.ErrorReason == AuthErrorReason.InvalidCredentials)
                {
                    // Only InvalidCredentials clears storage; other failures, such as ServerError,
                    // keep the stored tokens for a later attempt.
                    await Logout();
                }
                
                return result;
            }
            finally
            {
                // Released in finally, so a failing request or a failing store does not leave
                // later auth calls waiting forever.
                _mutex.Release();
            }
        }
    }
}
