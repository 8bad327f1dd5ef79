/*
 * A signal with no data: RefreshTokenHandler throws it on a 401 and the OAuth2 retry policy
 * catches it.
 */
using System;

namespace HttpLibs.Exceptions
{
    public class RefreshTokenException : Exception
    {
    }
}
