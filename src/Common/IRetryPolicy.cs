using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Access.XProtect.Plugin.Common
{
    /// <summary>
    /// Defines a retry policy.
    /// </summary>
    public interface IRetryPolicy
    {
        /// <summary>
        /// Gets the pause length provider, which returns a <see cref="TimeSpan"/> value indicating how much time needs to
        /// be paused between two subsequent retries.
        /// </summary>
        Func<int, TimeSpan> PauseLengthProvider { get; }

        /// <summary>
        /// Returns a value indicating whether the current operation should be retried in response to a transient error.
        /// </summary>
        /// <param name="exception">The exception thrown by the current operation</param>
        /// <returns>A value indicating whether the current operation should be retried</returns>
        bool ShouldRetry(Exception exception);

        /// <summary>
        /// Executes the given <see cref="Task"/> asynchronously, applying the policy when encountering a transient error.
        /// </summary>
        /// <param name="task">The <see cref="Task"/> to execute</param>
        /// <param name="onRetry">The callback to invoke after each iteration.</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>A task that represents the completion of the specified task.</returns>
        Task ExecuteAsync(Func<Task> task, Action<Exception, int> onRetry, CancellationToken cancellationToken);
    }
}
