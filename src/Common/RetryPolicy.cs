using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Access.XProtect.Plugin.Common
{
    /// <summary>
    /// Provides a simple retry policy.
    /// </summary>
    public class RetryPolicy : IRetryPolicy
    {
        /// <summary>
        /// -1 means unlimited. 0 means the first failure is rethrown without a retry.
        /// </summary>
        private readonly int _maxRetry;
        private readonly IExceptionPolicy _exceptionPolicy;

        /// <summary>
        /// Initializes a new instance of the <see cref="RetryPolicy"/> class.
        /// </summary>
        /// <param name="maxRetry">The maximum number of retry operations</param>
        /// <param name="exceptionPolicy">The <see cref="IExceptionPolicy"/> used to discriminate between expected and unexpected exceptions.</param>
        /// <param name="pauseLengthProvider">A function that returns a <see cref="TimeSpan"/> indicating how much time to wait before each retry</param>
        public RetryPolicy(int maxRetry, IExceptionPolicy exceptionPolicy, Func<int, TimeSpan> pauseLengthProvider)
        {
            // -1 is the lowest accepted value because it is the unlimited sentinel.
            if (maxRetry < -1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxRetry));
            }

            this._maxRetry = maxRetry;
            this._exceptionPolicy = exceptionPolicy ?? throw new ArgumentNullException(nameof(exceptionPolicy));
            this.PauseLengthProvider = pauseLengthProvider ?? throw new ArgumentNullException(nameof(pauseLengthProvider));
        }

        /// <summary>
        /// Gets the pause length provider.
        /// </summary>
        public Func<int, TimeSpan> PauseLengthProvider { get; }

        /// <summary>
        /// Returns a value indicating whether the current operation should be retried in response to a transient error.
        /// </summary>
        /// <param name="exception">The exception thrown by the current operation</param>
        /// <returns>A value indicating whether the current operation should be retried</returns>
        public bool ShouldRetry(Exception exception)
        {
            return _exceptionPolicy.IsTransientException(exception);
        }

        /// <summary>
        /// Executes the given <see cref="Task"/> asynchronously, applying the policy when encountering a transient error.
        /// </summary>
        /// <param name="task">The <see cref="Task"/> that needs to be executed by the policy</param>
        /// <param name="onRetry">The callback to invoke after each iteration.</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>A task that represents the completion of the specified task.</returns>
        public async Task ExecuteAsync(Func<Task> task, Action<Exception, int> onRetry,
            CancellationToken cancellationToken)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            // Counts failed attempts. The first value passed to onRetry and to the pause provider
            // is 1.
            var retryCount = 0;
            // If the token is already cancelled, the task never runs and the method throws at the
            // end.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await task.Invoke();
                    return;
                }
                catch (Exception exception)
                {
                    // The counter is incremented before the check. With maxRetry 3, failures 1 to
                    // 3 are retried and the 4th is rethrown, so the task runs at most 4 times.
                    if (!ShouldRetry(exception, ++retryCount))
                    {
                        // A bare throw keeps the original stack trace.
                        throw;
                    }

                    onRetry?.Invoke(exception, retryCount);
                }

                // The delay observes the token, so a cancellation during the pause throws from
                // here. Task.Delay also throws for a negative pause other than an infinite
                // timeout.
                await Task.Delay(PauseLengthProvider.Invoke(retryCount), cancellationToken);
            }

            // This is reached only when cancellation ends the loop, so the method never completes
            // normally unless the task succeeded.
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Returns a value indicating whether the current operation should be retried in response to a transient error.
        /// </summary>
        /// <param name="exception">The exception thrown by the current operation</param>
        /// <param name="retryCount">The retry count</param>
        /// <returns>a value indicating whether the current operation should be retried</returns>
        private bool ShouldRetry(Exception exception, int retryCount)
        {
            // These are never retried, whatever the exception policy says. A cancellation raised
            // by the task therefore ends the loop.
            if (exception is OperationCanceledException ||
                exception is OutOfMemoryException ||
                exception is StackOverflowException)
            {
                return false;
            }

            // The retry limit is checked before the exception policy is consulted.
            if (_maxRetry != -1 && retryCount > _maxRetry)
            {
                return false;
            }

            return _exceptionPolicy.IsTransientException(exception);
        }
    }
}
