/*
 * Innermost step of the OAuth2 chain: it puts the stored access token on each outgoing request as
 * a Bearer Authorization header.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using HttpLibs.Authentications;
using Microsoft.Extensions.DependencyInjection;

namespace HttpLibs.Handlers
{
    internal class AddAccessTokenHandler : DelegatingHandler
    {
        private readonly IServiceProvider _services;

        public AddAccessTokenHandler(IServiceProvider services)
        {
            _services = services;
        }
        
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The storage service is resolved and read on every send, so a retry after a refresh
            // picks up the new token. With no stored model or an empty token, the request goes out
            // unchanged.
            string accessToken = _services.GetService<IUserStorageService>().Get()?.AccessToken;
            if (string.IsNullOrEmpty(accessToken))
                return base.SendAsync(request, cancellationToken);

            request.Headers.Authorization = AuthenticationHeaderValue.Parse($"Bearer {accessToken}");
            return base.SendAsync(request, cancellationToken);
        }
    }
}
