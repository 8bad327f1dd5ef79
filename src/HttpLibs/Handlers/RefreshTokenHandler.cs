/*
 * Turns a 401 on an ordinary request into RefreshTokenException, so the OAuth2 retry policy can
 * refresh the tokens and resend. Requests marked disable_auth or auth_request get their response
 * back unchanged, whatever its status.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using HttpLibs.Exceptions;

namespace HttpLibs.Handlers
{
    internal class RefreshTokenHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);

            if (request.IsNoAuth() || request.IsAuthenticationRequest())
            {
                return response;
            }

            if (!response.IsSuccessStatusCode && response.StatusCode == HttpStatusCode.Unauthorized)
            {
                response.Dispose();
                throw new RefreshTokenException();
            }
            
            return response;
        }
    }
}
