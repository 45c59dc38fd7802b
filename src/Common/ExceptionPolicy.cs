using System;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Web;
using Ixdalin.Access.XProtect.Plugin.Resources;

namespace Ixdalin.Access.XProtect.Plugin.Common
{
    /// <summary>
    /// Provides a default implementation of <see cref="IExceptionPolicy" />.
    /// </summary>
    public class ExceptionPolicy : IExceptionPolicy
    {
        /// <summary>
        /// Returns a user friendly version of exceptions thrown by the underlying SDK and plugin.
        /// </summary>
        /// <param name="exception">The exception to convert.</param>
        /// <returns><see cref="string"/> value holding a user friendly exception message.</returns>
        public string GetUserFriendlyMessage(Exception exception)
        {
            // Only the exact types HttpException, HttpRequestException and WebException pass;
            // everything else, including null, gets the generic resource text, so messages from
            // other exception types are never shown.
            if (exception == null || !IsHttpException(exception))
            {
                return StringResources.GenericErrorMessage;
            }

            var httpException = exception;
            // Walks down the InnerException chain while each inner exception is still one of the
            // three HTTP types, stopping at the deepest one in that unbroken run. For example, a
            // WebException wrapping an HttpRequestException that wraps an IOException yields the
            // HttpRequestException message.
            for (;
                httpException.InnerException != null && IsHttpException(httpException.InnerException);
                httpException = httpException.InnerException)
            {
            }

            return httpException.Message;
        }

        /// <summary>
        /// Returns a value indicating whether the requested operation can be retried because of a transient error returned by Access Management Server.
        /// </summary>
        /// <param name="exception">The exception to test.</param>
        /// <returns><see langword="true"/>, if the operation can be retried because of a transient error; otherwise, <see langword="false"/>.</returns>
        public bool IsTransientException(Exception exception)
        {
            if (exception == null)
            {
                return false;
            }

            switch (exception)
            {
                case TimeoutException _:
                    return true;
                case WebSocketException webSocketException:
                    // These four codes count as permanent, so they return false. Any other
                    // WebSocket error code counts as transient.
                    return webSocketException.WebSocketErrorCode != WebSocketError.NotAWebSocket &&
                           webSocketException.WebSocketErrorCode != WebSocketError.UnsupportedVersion &&
                           webSocketException.WebSocketErrorCode != WebSocketError.UnsupportedProtocol &&
                           webSocketException.WebSocketErrorCode != WebSocketError.HeaderError;
                case HttpException httpException:
                    // 401 and 403 are never retried; every other HTTP status code is treated as
                    // transient.
                    return httpException.GetHttpCode() != (int)HttpStatusCode.Forbidden &&
                           httpException.GetHttpCode() != (int)HttpStatusCode.Unauthorized;
                default:
                    // HttpRequestException and WebException are always transient; any other type
                    // is not.
                    return IsHttpException(exception);
            }
        }

        /// <summary>
        /// Returns a value indicating whether the given <paramref name="exception"/> is an HTTP exception.
        /// </summary>
        /// <param name="exception">The exception to analyze</param>
        /// <returns><see langword="true"/>, if the exception is of any of the following types: <see cref="HttpException"/>, <see cref="HttpRequestException"/>, <see cref="WebException"/>; otherwise, <see langword="false"/>.</returns>
        private static bool IsHttpException(Exception exception)
        {
            // This compares the exact runtime type name, so a type derived from one of the three
            // does not match.
            var exceptionTypeName = exception.GetType().FullName;

            return exceptionTypeName == typeof(HttpException).FullName ||
                   exceptionTypeName == typeof(HttpRequestException).FullName ||
                   exceptionTypeName == typeof(WebException).FullName;
        }
    }
}
