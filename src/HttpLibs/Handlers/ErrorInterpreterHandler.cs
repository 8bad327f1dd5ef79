/*
 * Turns every failure below it into an AccessDataException with a category. Non-success status
 * codes are mapped directly. Any exception thrown by the inner handlers, including those mapped
 * statuses, then goes through InterpretException. Timeout, NoInternetConnexion and ServerError are
 * the categories the AddMobilePolicies retry policy acts on, so this mapping decides which
 * failures get retried.
 */
using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using HttpLibs.Exceptions;

namespace HttpLibs.Handlers
{
    internal class ErrorInterpreterHandler : DelegatingHandler
    {
        private const int STATUS_CODE_INVALID_APP_VERSION = 449;
        
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                HttpResponseMessage response = await base.SendAsync(request, cancellationToken);
                if (response.IsSuccessStatusCode)
                    return response;

                // For example, 404 becomes NotFound, 503 becomes ServerError with the
                // EnsureSuccessStatusCode exception as its inner exception, 449 becomes
                // InvalidAppVersion, and 400 becomes StatusCodeError.
                switch (response.StatusCode)
                {
                    case System.Net.HttpStatusCode.NotFound:
                        throw new AccessDataException(AccessDataException.ErrorType.NotFound);

                    case System.Net.HttpStatusCode.Forbidden:
                        throw new AccessDataException(AccessDataException.ErrorType.Forbidden);

                    case System.Net.HttpStatusCode.Unauthorized:
                        throw new AccessDataException(AccessDataException.ErrorType.UnAuthorized);

                    case System.Net.HttpStatusCode.RequestTimeout:
                        throw new AccessDataException(AccessDataException.ErrorType.Timeout);

                    default:
                    {
                        if (response.StatusCode >= System.Net.HttpStatusCode.InternalServerError)
                            throw new AccessDataException(AccessDataException.ErrorType.ServerError, response.StatusCodeException());

                        if (response.StatusCode == (System.Net.HttpStatusCode)STATUS_CODE_INVALID_APP_VERSION)
                            throw new AccessDataException(AccessDataException.ErrorType.InvalidAppVersion);
                        
                        throw new AccessDataException(AccessDataException.ErrorType.StatusCodeError, response.StatusCodeException());
                    }
                }
            }
            catch (Exception ex)
            {
                // The exceptions thrown just above also land here. InterpretException returns an
                // AccessDataException unchanged, so the category chosen from the status code is
                // kept.
                throw InterpretException(ex);
            }
        }

        private AccessDataException InterpretException(Exception ex)
        {
            // Android exception types are matched by name, so this code needs no reference to
            // Android assemblies. An unknown host or an SSL failure is reported as no connection.
            if (ex.GetType().FullName == "Java.Net.UnknownHostException" || ex.GetType().Name == "SSLException")
                return new AccessDataException(AccessDataException.ErrorType.NoInternetConnexion, ex); 

            bool IsTimeoutException(Exception e)
            {
                // FullName is lowercased, so the Java names are compared in lowercase.
                // TaskCanceledException is in the list, so a cancelled task becomes Timeout
                // whatever cancelled it.
                var typeName = e.GetType().FullName?.ToLowerInvariant();
                return typeName == "java.net.sockettimeoutexception"
                       || typeName == "java.net.socketexception"
                       || typeName == "java.net.connectexception"
                       || typeName == "javax.net.sslhandshakeexception"
                       || e is SocketException
                       || e is TimeoutException
                       || e is System.Threading.Tasks.TaskCanceledException;
            }

            // Walks the inner-exception chain, so a SocketException wrapped in an
            // HttpRequestException is reported here as Timeout.
            if (AnyToDescendant(ex, IsTimeoutException))
                return new AccessDataException(AccessDataException.ErrorType.Timeout, ex);

            // A WebException nested in an HttpRequestException that has any other status falls
            // through to the switch below.
            if (ex is HttpRequestException httpEx && httpEx.InnerException is System.Net.WebException webEx)
            {
                switch (webEx.Status)
                {
                    case System.Net.WebExceptionStatus.ConnectFailure:
                    case System.Net.WebExceptionStatus.NameResolutionFailure:
                        return new AccessDataException(AccessDataException.ErrorType.NoInternetConnexion, ex);

                    case System.Net.WebExceptionStatus.Timeout:
                        return new AccessDataException(AccessDataException.ErrorType.Timeout, ex);
                }
            }


            switch (ex)
            {
                case AccessDataException ade:
                    return ade;

                // Only OperationCanceledException types other than TaskCanceledException reach
                // this case, because TaskCanceledException was already mapped to Timeout above.
                case OperationCanceledException oce when oce.CancellationToken.IsCancellationRequested:
                    return new AccessDataException(AccessDataException.ErrorType.Timeout);
                
                case System.Net.WebException webException:
                    if (webException.Status == System.Net.WebExceptionStatus.ConnectFailure || webException.Status == System.Net.WebExceptionStatus.NameResolutionFailure)
                    {
                        return new AccessDataException(AccessDataException.ErrorType.NoInternetConnexion, ex);
                    }

                    if (webException.Status == System.Net.WebExceptionStatus.Timeout)
                    {
                        return new AccessDataException(AccessDataException.ErrorType.Timeout, ex);
                    }

                    break;

                // Reached by an HttpRequestException whose chain held no recognised cause.
                case HttpRequestException _:
                    return new AccessDataException(AccessDataException.ErrorType.Timeout, ex);
            }
            
            // Everything else, including a direct WebException with any other status, becomes
            // Unknown with the original exception kept as its inner exception.
            return new AccessDataException(AccessDataException.ErrorType.Unknown, ex);
        }

        private static bool AnyToDescendant(Exception baseEx, Func<Exception, bool> predicate)
        {
            // ReSharper disable once TooWideLocalVariableScope
            Exception exCursor = baseEx;

            // Only InnerException is followed; the extra exceptions inside an AggregateException
            // are not visited.
            while (exCursor != null)
            {
                if (predicate.Invoke(exCursor))
                    return true;

                exCursor = exCursor.InnerException;
            }

            return false;
        }
    }
}
