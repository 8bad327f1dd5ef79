/*
 * Copies an HttpResponseMessage into a plain result: the status, the success flag and the whole
 * body as bytes. Instances come only from the static From factories. These await Initialize, so
 * the body is fully read before the response is returned. The generic variant adds JSON parsing of
 * that body when it is first asked for.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace HttpLibs.Rests
{
    internal class RestResponse : IRestResponse
    {
        public byte[] RawContent { get; private set; } 
        /// <summary>
        /// Decoded from the bytes as UTF-8 on every read, whatever charset the server declared.
        /// </summary>
        public string Content => Encoding.UTF8.GetString(RawContent);
        public HttpStatusCode StatusCode { get; private set; }
        public bool IsSuccess { get; private set; }

        protected RestResponse()
        {
        }

        protected virtual async Task Initialize(HttpResponseMessage response)
        {
            StatusCode = response.StatusCode;
            IsSuccess = response.IsSuccessStatusCode;
            RawContent = await response.Content.ReadAsByteArrayAsync();
        }

        internal static async Task<IRestResponse> From(HttpResponseMessage response)
        {
            var restResponse = new RestResponse();

            await restResponse.Initialize(response);

            return restResponse;
        }
    }
    
    internal class RestResponse<T> : RestResponse, IRestResponse<T>
    {
        private T _data;
        private bool _isSet;

        public T Data
        {
            get
            {
                // The parse is attempted only once: the flag is set before deserializing, and
                // later reads return the stored field.
                if (_isSet)
                     return _data;

                _isSet = true;
                return _data = JsonConvert.DeserializeObject<T>(Content);
            }
        }

        private RestResponse()
        {
        }
        
        /// <summary>
        /// Hides the base factory so callers get the typed response while the same Initialize is
        /// reused.
        /// </summary>
        internal new static async Task<IRestResponse<T>> From(HttpResponseMessage response)
        {
            var restResponse = new RestResponse<T>();
            await restResponse.Initialize(response);
            return restResponse;
        }
    }
}
