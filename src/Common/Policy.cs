using System;

namespace Ixdalin.Access.XProtect.Plugin.Common
{
    /// <summary>
    /// Provides a set of preconfigured policies.
    /// </summary>
    public static class Policy
    {
        /// <summary>
        /// Creates a new instance of the <see cref="PolicyBuilder"/> class.
        /// </summary>
        /// <param name="exceptionPolicy">The exception policy used to discriminate between handled and unhandled exceptions</param>
        /// <returns>A <see cref="PolicyBuilder"/> instance</returns>
        public static PolicyBuilder UseExceptionPolicy(IExceptionPolicy exceptionPolicy)
        {
            // The PolicyBuilder constructor repeats this check, so a null policy fails either way.
            Guard.NotNull(exceptionPolicy, nameof(exceptionPolicy));
            return new PolicyBuilder(exceptionPolicy);
        }

        /// <summary>
        /// Configures a retry policy.
        /// </summary>
        /// <param name="policyBuilder">The policy builder</param>
        /// <param name="maxRetry">The maximum number of retry operations</param>
        /// <param name="pauseLength">The amount of time to wait before performing a new retry</param>
        /// <returns>A <see cref="RetryPolicy"/> instance</returns>
        public static RetryPolicy RetryPolicy(this PolicyBuilder policyBuilder, int maxRetry, TimeSpan pauseLength)
        {
            // This gives the same pause before every retry, whatever the retry number.
            return RetryPolicy(policyBuilder, maxRetry, i => pauseLength);
        }

        /// <summary>
        /// Configures a retry policy.
        /// </summary>
        /// <param name="policyBuilder">The policy builder</param>
        /// <param name="maxRetry">The maximum number of retry operations</param>
        /// <param name="pauseLengthProvider">The function used to obtain the amount of time to wait before performing a new retry</param>
        /// <returns>A <see cref="RetryPolicy"/> instance</returns>
        public static RetryPolicy RetryPolicy(this PolicyBuilder policyBuilder, int maxRetry,
            Func<int, TimeSpan> pauseLengthProvider)
        {
            // maxRetry is validated by the RetryPolicy constructor: values below -1 throw, -1
            // means no limit, and 0 rethrows the first failure.
            return new RetryPolicy(maxRetry, policyBuilder.ExceptionPolicy, pauseLengthProvider);
        }

        /// <summary>
        /// Configures a retry policy that retries indefinitely.
        /// </summary>
        /// <param name="policyBuilder">The policy builder</param>
        /// <param name="pauseLength">The amount of time to wait before performing a new retry</param>
        /// <returns>A <see cref="RetryPolicy"/> instance</returns>
        /// <exception cref="ArgumentNullException">If the <paramref name="policyBuilder"/> is <see langword="null"/></exception>
        public static RetryPolicy RetryForeverPolicy(this PolicyBuilder policyBuilder, TimeSpan pauseLength)
        {
            // The overload it calls performs the null checks on the builder and the provider.
            return RetryForeverPolicy(policyBuilder, i => pauseLength);
        }

        /// <summary>
        /// Configures a retry policy that retries indefinitely.
        /// </summary>
        /// <param name="policyBuilder">The policy builder</param>
        /// <param name="pauseLengthProvider">The function used to obtain the amount of time to wait before performing a new retry</param>
        /// <returns>A <see cref="RetryPolicy"/> instance</returns>
        /// <exception cref="ArgumentNullException">If the <paramref name="policyBuilder"/> or <paramref name="pauseLengthProvider"/> is <see langword="null"/></exception>
        public static RetryPolicy RetryForeverPolicy(this PolicyBuilder policyBuilder,
            Func<int, TimeSpan> pauseLengthProvider)
        {
            Guard.NotNull(policyBuilder, nameof(policyBuilder));
            Guard.NotNull(pauseLengthProvider, nameof(pauseLengthProvider));

            // -1 is the value RetryPolicy treats as having no retry limit.
            return new RetryPolicy(-1, policyBuilder.ExceptionPolicy, pauseLengthProvider);
        }
    }
}
