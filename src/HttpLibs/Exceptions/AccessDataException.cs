/*
 * An exception that names which kind of data access failure happened; its message is the kind's
 * name, so UnAuthorized gives the message "UnAuthorized".
 */
using System;

namespace HttpLibs.Exceptions
{
    public class AccessDataException : Exception
    {
        public enum ErrorType
        {
            NotFound,
            Forbidden,
            UnAuthorized,
            Timeout,
            ServerError,
            InvalidAppVersion,
            StatusCodeError,
            NoInternetConnexion,
            Unknown
        }

        public ErrorType Type { get; }

        public AccessDataException(ErrorType type) : base(type.ToString())
        {
            Type = type;
        }

        /// <summary>
        /// Keeps the underlying failure as InnerException alongside the kind.
        /// </summary>
        public AccessDataException(ErrorType type, Exception inner) : base(type.ToString(), inner)
        {
            Type = type;
        }
    }
}
