/*
 * Sends REST requests, with authentication by default; the generic form also gives the body back
 * as typed Data.
 */
using System.Threading;
using System.Threading.Tasks;
using HttpLibs.Rests;
using Polly;

namespace HttpLibs
{
    public interface IRequestService
    {
        Task<IRestResponse> Execute(RestRequest request, CancellationToken ct, bool withAuthentication = true, Context context = null);

        Task<IRestResponse<T>> Execute<T>(RestRequest request, CancellationToken ct, bool withAuthentication = true);
    }
}
