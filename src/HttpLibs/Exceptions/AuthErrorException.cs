/*
 * Authentication failure that carries a reason; the constructor that takes only a message leaves
 * ErrorType at the enum's default value.
 */
using System;

namespace HttpLibs.Exceptions
{
    public class AuthErrorException : Exception
    {
        public AuthErrorReason ErrorType { get; }

        public AuthErrorException(string message, AuthErrorReason errorType) : base(message)
        {
            ErrorType = errorType;
        }

        public AuthErrorException(string message) : base(message)
        {
        }
    }
}
