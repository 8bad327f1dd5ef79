/*
 * The HTTP verb that a RestRequest is sent with.
 */
namespace HttpLibs.Rests
{
    public enum Method
    {
        GET,
        POST,
        PUT,
        DELETE,
        HEAD,
        OPTIONS,
        PATCH,
        MERGE
    }
}
