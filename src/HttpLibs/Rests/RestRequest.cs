/*
 * Describes one HTTP call and turns it into an HttpRequestMessage. Create substitutes path
 * placeholders, appends the query string, copies the headers and then picks the body. A
 * JSON-serialized object wins over a file upload, and a file is sent only when it has bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using Newtonsoft.Json;

namespace HttpLibs.Rests
{
    public class RestRequest
    {
        public object Body { get; set; }
        public (string filename, byte[] content) File { get; set; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> ContentHeaders { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> UrlSegments { get; } = new Dictionary<string, string>();
        public List<(string, string)> QueryStringsParameters { get; } = new List<(string, string)>();

        public string Url { get; }
        public Method Method { get; }

        public RestRequest(string url, Method method)
        {
            Url = url;
            Method = method;
        }
        
        public HttpRequestMessage Create()
        {
            string url = Url;
            // Each {key} in Url is replaced with the raw value, without URL encoding; for example
            // "users/{id}" with id=42 gives "users/42".
            if (UrlSegments.Count > 0)
            {
                foreach (var pair in UrlSegments)
                    url = url.Replace("{" + pair.Key + "}", pair.Value);
            }

            if (QueryStringsParameters.Count > 0)
            {
                // Keys and values are form-encoded and joined in insertion order; for example (q,
                // "a b") and (page, "2") append "?q=a+b&page=2".
                url += "?" + string.Join("&", QueryStringsParameters.Select(x => HttpUtility.UrlEncode(x.Item1) + "=" + HttpUtility.UrlEncode(x.Item2)));
            }

            var request = new HttpRequestMessage(this.Method.ToHttpMethod(), url);

            foreach (var pair in this.Headers)
            {
                // HttpRequestHeaders.Add validates header names, so content headers such as
                // Content-Type must go in ContentHeaders instead.
                request.Headers.Add(pair.Key, pair.Value);
            }

            if (Body != null)
            {
                string json = JsonConvert.SerializeObject(Body);
                request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                // ContentHeaders are applied only to a JSON body; a file upload ignores them.
                foreach (var pair in this.ContentHeaders)
                {
                    request.Content.Headers.Add(pair.Key, pair.Value);
                }
            }
            else if (this.File is var file && (file.filename != null || file.content != null))
            {
                if (File.content != null && File.content.Length > 0)
                {
                    var byteContent = new ByteArrayContent(File.content);
                    byteContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");

                    // The stored name is used both as the form field name and as the file name.
                    request.Content = new MultipartFormDataContent
                    {
                        { byteContent, File.filename, File.filename }
                    };
                }
            }

            return request;
        }
    }
}
