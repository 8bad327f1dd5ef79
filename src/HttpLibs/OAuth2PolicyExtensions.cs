/*
 * Registers the handler chains for named HTTP clients. AddMobilePolicies wraps
 * ErrorInterpreterHandler in a wait-and-retry policy, so only the typed timeout, no-connection and
 * server errors that handler throws are retried. AddOAuth2Policy puts a single retry around
 * RefreshTokenHandler and AddAccessTokenHandler. The first 401 surfaces as RefreshTokenException,
 * the tokens are refreshed, and the request is sent again with the new access token.
 */
using System;
using System.Net.Http;
using HttpLibs.Authentications;
using HttpLibs.Exceptions;
using HttpLibs.Handlers;
using Microsoft.Extensions.DependencyInjection;
using Polly;

namespace HttpLibs
{
    public static class OAuth2PolicyExtensions
    {
        /// <summary>
        /// Allows up to three retries, so at most four attempts in all, waiting 1, 3 and then 5
        /// seconds before each retry.
        /// </summary>
        private static readonly TimeSpan[] _retries =
        {
            TimeSpan.FromSeconds(1),
            TimeSpan.FromSeconds(3),
            TimeSpan.FromSeconds(5),
        };
        
        public static IHttpClientBuilder AddMobilePolicies(this IHttpClientBuilder builder)
        {
            // Add policies for all bound http clients
            return builder 
                .AddPolicyHandler(Policy<HttpResponseMessage>
                    .Handle<AccessDataException>(ex => ex.Type == AccessDataException.ErrorType.Timeout
                                                       || ex.Type == AccessDataException.ErrorType.NoInternetConnexion
                                                       || ex.Type == AccessDataException.ErrorType.ServerError)
                    .WaitAndRetryAsync(_retries))
                .AddHttpMessageHandler(() => new ErrorInterpreterHandler());
        }

        public static IHttpClientBuilder AddOAuth2Policy(this IHttpClientBuilder builder)
        {
            // Handle authentication
            return builder
                .AddPolicyHandler((services, request) => Policy<HttpResponseMessage>
                    .Handle<RefreshTokenException>()
                    .RetryAsync(1, async (exception, retryCount, context) =>
                    {
                        // Requests tagged as auth requests skip the refresh call, so a refresh can
                        // never start another refresh; the one retry still happens.
                        if (context.ContainsKey(AuthenticationConstants.AUTH_REQUEST_KEY))
                        {
                            return;
                        }
            
                        await services.GetService<IAuthenticationService>().LoginWithRefreshToken();
                    }))
                .AddHttpMessageHandler(() => new RefreshTokenHandler())
                .AddHttpMessageHandler(services => new AddAccessTokenHandler(services));
        }
    }
}
