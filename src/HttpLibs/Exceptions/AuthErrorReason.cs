/*
 * Why a login failed: rejected credentials or a fault on the server.
 */
namespace HttpLibs.Exceptions
{
    public enum AuthErrorReason
    {
        InvalidCredentials,
        ServerError
    }
}
