namespace Ixdalin.Access.XProtect.Plugin.Common
{
    /// <summary>
    /// Provides a builder to configure several policies.
    /// </summary>
    public sealed class PolicyBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PolicyBuilder"/> class.
        /// </summary>
        /// <param name="exceptionPolicy">The <see cref="IExceptionPolicy"/> to use.</param>
        public PolicyBuilder(IExceptionPolicy exceptionPolicy)
        {
            // The builder only carries the exception policy, which the RetryPolicy extension
            // methods read when they build policies.
            Guard.NotNull(exceptionPolicy, nameof(exceptionPolicy));

            ExceptionPolicy = exceptionPolicy;
        }

        /// <summary>
        /// Gets a reference to the underlying <see cref="IExceptionPolicy"/>.
        /// </summary>
        public IExceptionPolicy ExceptionPolicy { get; }
    }
}
