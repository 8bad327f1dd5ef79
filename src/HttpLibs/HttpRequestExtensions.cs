/*
 * Helpers shared by the handlers and responses. Two of them read flags from the Polly context
 * attached to a request. One turns a non-success response into the exception
 * EnsureSuccessStatusCode would throw. Two parse JSON from HTTP content with Newtonsoft. The flag
 * checks only test whether a key is present, so a flag stored with the value false still counts as
 * set.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using HttpLibs.Authentications;
using Newtonsoft.Json;
using Polly;

namespace HttpLibs
{
    public static class HttpRequestExtensions
    {
        public static bool IsNoAuth(this HttpRequestMessage request)
        {
            return request.GetPolicyExecutionContext().ContainsKey(AuthenticationConstants.DISABLE_AUTH_KEY);
        }
        
        public static bool IsAuthenticationRequest(this HttpRequestMessage request)
        {
            return request.GetPolicyExecutionContext().ContainsKey(AuthenticationConstants.AUTH_REQUEST_KEY);
        }
        
        /// <summary>
        /// Returns null for a success status. Otherwise it returns the HttpRequestException instead
        /// of throwing it, so the caller can use it as the inner exception of a typed error.
        /// </summary>
        internal static Exception StatusCodeException(this HttpResponseMessage response)
        {
            try
            {
                response.EnsureSuccessStatusCode();
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        public static async Task<T> Deserialize<T>(this HttpContent content)
        {
            return DeserializeJsonFromStream<T>(await content.ReadAsStreamAsync(), true);
        }
        
        /// <summary>
        /// Leaves the stream open and seeks back to its start, so the same content can be read
        /// again; this only works when the content stream is seekable.
        /// </summary>
        public static async Task<T> DeserializeAndRewind<T>(this HttpContent content)
        {
            var stream = await content.ReadAsStreamAsync();
            var ret = DeserializeJsonFromStream<T>(stream, false);
            stream.Seek(0, SeekOrigin.Begin);

            return ret;
        }

        private static T DeserializeJsonFromStream<T>(this Stream stream, bool closeStream)
        {
            if (stream == null || !stream.CanRead) return default(T);

            var sr = new StreamReader(stream);
            var jtr = new JsonTextReader(sr);
            try
            {
                return new JsonSerializer().Deserialize<T>(jtr);
            }
            finally
            {
                if (closeStream)
                {
                    ((IDisposable)jtr).Dispose();
                    sr.Dispose();
                }
            }
        }
    }
}
