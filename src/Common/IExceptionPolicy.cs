using System;

namespace Ixdalin.Access.XProtect.Plugin.Common
{
    /// <summary>
    /// Defines a policy for tackling exceptions.
    /// </summary>
    public interface IExceptionPolicy
    {
        /// <summary>
        /// Returns a user friendly version of exceptions thrown by the underlying SDK and plugin.
        /// </summary>
        /// <param name="exception">The exception to convert.</param>
        /// <returns><see cref="string"/> value holding a user friendly exception message.</returns>
        string GetUserFriendlyMessage(Exception exception);

        /// <summary>
        /// Returns a value indicating whether the requested operation can be retried because of a transient error returned by Access Management Server.
        /// </summary>
        /// <param name="exception">The exception to test.</param>
        /// <returns><see langword="true"/>, if the operation can be retried because of a transient error; otherwise, <see langword="false"/>.</returns>
        bool IsTransientException(Exception exception);
    }
}
