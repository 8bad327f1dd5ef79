/*
 * A response as raw bytes, text, status code and success flag; the generic form adds a typed body.
 */
using System.Net;

namespace HttpLibs.Rests
{
    public interface IRestResponse
    {
        byte[] RawContent { get; }
        string Content { get; }
        HttpStatusCode StatusCode { get; }
        bool IsSuccess { get; }
    }

    public interface IRestResponse<out T> : IRestResponse
    {
        T Data { get; }
    }
}
