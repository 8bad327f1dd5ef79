using System;
using System.Net.Http;
using HttpLibs;
using HttpLibs.Authentications;
using HttpLibs.Exceptions;
using HttpLibs.Rests;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Tests.HttpLibs
{
    public class MemoryUserStorage : IUserStorageService
    {
        private StorageModel _model;

        public void Store(StorageModel detail) => _model = detail;
        public bool Has() => _model != null;
        public StorageModel Get() => _model;
        public void Delete() => _model = null;
    }

    public class TokenResponse
    {
        [JsonProperty("access_token")] public string AccessToken { get; set; }
        [JsonProperty("refresh_token")] public string RefreshToken { get; set; }
        [JsonProperty("expires_in")] public int ExpiresIn { get; set; }
        [JsonProperty("error")] public string Error { get; set; }
    }

    /// <summary>
    /// An app's configuration: a JSON token endpoint that answers "invalid_grant" for wrong
    /// credentials and any other error for a failure of its own.
    /// </summary>
    public class TestOAuth2Configuration : OAuth2ConfigurationBase<TokenResponse>
    {
        public override RestRequest CreateLoginRequest(string login, string password) =>
            new RestRequest("token", Method.POST).AddBody(new { grant_type = "password", username = login, password });

        public override RestRequest CreateRefreshRequest(string refreshToken) =>
            new RestRequest("token", Method.POST).AddBody(new { grant_type = "refresh_token", refresh_token = refreshToken });

        protected override OAuth2AuthResult HandleAuthResult(TokenResponse response)
        {
            if (response.Error != null)
            {
                var reason = response.Error == "invalid_grant" ? AuthErrorReason.InvalidCredentials : AuthErrorReason.ServerError;
                return new OAuth2AuthResult { ErrorReason = reason, ErrorMessage = response.Error };
            }

            return new OAuth2AuthResult
            {
                IsSuccess = true,
                AccessToken = response.AccessToken,
                RefreshToken = response.RefreshToken,
                ExpiresAt = DateTime.UtcNow.AddSeconds(response.ExpiresIn)
            };
        }
    }

    public static class HttpFixtures
    {
        /// <summary>The services joined as BaseStartup joins them, on a client named "api".</summary>
        public static ServiceProvider Services(string baseUrl)
        {
            var services = new ServiceCollection();
            services.AddHttpClient("api", c => c.BaseAddress = new Uri(baseUrl)).AddMobilePolicies().AddOAuth2Policy();
            services.AddSingleton<IRequestService>(s => new RequestService(s.GetService<IHttpClientFactory>(), "api"));
            services.AddSingleton<IUserStorageService, MemoryUserStorage>();
            services.AddSingleton<IOAuth2Configuration, TestOAuth2Configuration>();
            services.AddSingleton<IAuthenticationService, AuthenticationService>();
            return services.BuildServiceProvider();
        }
    }
}
