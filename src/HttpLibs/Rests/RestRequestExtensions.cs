/*
 * Fluent helpers that fill a RestRequest and return it for chaining, plus the mapping from Method
 * to HttpMethod that Create uses. The numeric overloads only convert their value to a string and
 * then call the string overloads.
 */
using System;
using System.Globalization;
using System.Net.Http;

namespace HttpLibs.Rests
{    
    public static class RestRequestExtensions
    {
        /// <summary>
        /// .NET Standard 2.0 has no HttpMethod.Patch, so the PATCH verb and the non-standard MERGE
        /// verb are built once here and reused.
        /// </summary>
        private static readonly HttpMethod _patch = new HttpMethod("PATCH");
        private static readonly HttpMethod _merge = new HttpMethod("MERGE");
        
        public static RestRequest AddHeader(this RestRequest request, string header, string value)
        {
            // Headers is a Dictionary, so adding the same header name twice throws
            // ArgumentException instead of sending a repeated header.
            request.Headers.Add(header, value);
            return request;
        }
        
        public static RestRequest AddHeader(this RestRequest request, string header, int value)
        {
            return request.AddHeader(header, value.ToString());
        }

        public static RestRequest AddBody(this RestRequest request, object body)
        {
            // Replaces any earlier body; a non-null body also makes Create ignore any file that
            // was added.
            request.Body = body;
            return request;
        }
        
        public static RestRequest AddUrlSegment(this RestRequest request, string segment, string value)
        {
            // Same rule as for headers: each segment name can be added only once. The key is given
            // without braces, for example "id" for {id}.
            request.UrlSegments.Add(segment, value);
            return request;
        }
        
        public static RestRequest AddUrlSegment(this RestRequest request, string segment, Guid value)
        {
            // The D format writes the 32 hex digits in groups separated by hyphens.
            return request.AddUrlSegment(segment, value.ToString("D"));
        }
        
        public static RestRequest AddUrlSegment(this RestRequest request, string segment, int value)
        {
            return request.AddUrlSegment(segment, value.ToString());
        }
        
        public static RestRequest AddUrlSegment(this RestRequest request, string segment, long value)
        {
            return request.AddUrlSegment(segment, value.ToString());
        }
        
        public static RestRequest AddQueryParameter(this RestRequest request, string key, string value)
        {
            // Query parameters are kept in a list, so a key may repeat and every pair is sent, for
            // example ids=1&ids=2.
            request.QueryStringsParameters.Add((key, value));
            return request;
        }

        public static RestRequest AddQueryParameter(this RestRequest request, string key, int value)
        {
            return request.AddQueryParameter(key, value.ToString());
        }

        public static RestRequest AddQueryParameter(this RestRequest request, string key, long value)
        {
            return request.AddQueryParameter(key, value.ToString());
        }

        public static RestRequest AddQueryParameter(this RestRequest request, string key, float value)
        {
            // The invariant culture keeps the decimal point a dot, so 1.5 becomes "1.5" even on a
            // device whose culture writes "1,5".
            return request.AddQueryParameter(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static RestRequest AddQueryParameter(this RestRequest request, string key, double value)
        {
            return request.AddQueryParameter(key, value.ToString(CultureInfo.InvariantCulture));
        }
        
        public static RestRequest AddFile(this RestRequest request, string parameterName, byte[] data)
        {
            // Only one file is kept, and a later call replaces it; Create uses the name as both
            // the field name and the file name.
            request.File = (parameterName, data);
            return request;
        }
        
        internal static HttpMethod ToHttpMethod(this Method method)
        {
            switch (method)
            {
                case Method.GET:
                    return HttpMethod.Get;
                case Method.POST:
                    return HttpMethod.Post;
                case Method.PUT:
                    return HttpMethod.Put;
                case Method.DELETE:
                    return HttpMethod.Delete;
                case Method.HEAD:
                    return HttpMethod.Head;
                case Method.OPTIONS:
                    return HttpMethod.Options;
                case Method.PATCH:
                    return _patch;
                case Method.MERGE:
                    return _merge;
                // Any value without its own case is sent as GET.
                default:
                    return HttpMethod.Get;
            }
        }
    }
}
