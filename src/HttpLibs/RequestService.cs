/*
 * Sends a RestRequest through the named client taken from the factory and wraps the fully read
 * response. Turning authentication off attaches a Polly context with the disable_auth key, which
 * RefreshTokenHandler reads through IsNoAuth to skip its 401 check.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using HttpLibs.Authentications;
using HttpLibs.Rests;
using Polly;

namespace HttpLibs
{
    public class RequestService : IRequestService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly string _httpClientName;

        public RequestService(IHttpClientFactory httpClientFactory, string httpClientName)
        {
            _httpClientFactory = httpClientFactory;
            _httpClientName = httpClientName;
        }

        public async Task<IRestResponse> Execute(RestRequest request, CancellationToken ct, bool withAuthentication = true, Context context = null)
        {
            // A context passed by the caller is attached as given, and withAuthentication is not
            // applied to it; AuthenticationService relies on this to tag its calls with
            // auth_request.
            if (!withAuthentication && context == null)
                context = new Context { { AuthenticationConstants.DISABLE_AUTH_KEY, true } };

            HttpRequestMessage message = request.Create();
            if (context != null)
                message.SetPolicyExecutionContext(context);

            return await RestResponse.From(await _httpClientFactory.CreateClient(_httpClientName).SendAsync(message, ct));
        }
        
        /// <summary>
        /// Same flow, but it takes no caller context; the body is parsed lazily by
        /// RestResponse&lt;T&gt;.
        /// </summary>
        public virtual async Task<IRestResponse<T>> Execute<T>(RestRequest request, CancellationToken ct, bool withAuthentication = true)
        {
            Context context = null;
            
            if (!withAuthentication)
                context = new Context { { AuthenticationConstants.DISABLE_AUTH_KEY, true } };

            HttpRequestMessage message = request.Create();
            if (context != null)
                message.SetPolicyExecutionContext(context);

            return await RestResponse<T>.From(await _httpClientFactory.CreateClient(_httpClientName).SendAsync(message, ct));
        }
    }
}
