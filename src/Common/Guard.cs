using System;

namespace Ixdalin.Access.XProtect.Plugin.Common
{
    /// <summary>
    /// Exposes code checks.
    /// </summary>
    public static class Guard
    {
        /// <summary>
        /// Checks that the given <paramref name="parameter"/> is not <see langword="null"/>.
        /// </summary>
        /// <param name="parameter">The value of the parameter to check</param>
        /// <param name="parameterName">The name of the parameter</param>
        /// <typeparam name="T">The type of the given <paramref name="parameter"/></typeparam>
        /// <exception cref="ArgumentNullException">If the <paramref name="parameter"/> is <see langword="null"/></exception>
        public static void NotNull<T>(T parameter, string parameterName) where T : class
        {
            // The class constraint limits this check to reference types, so nullable value types
            // cannot be passed.
            if (parameter == null)
            {
                // A null parameterName still throws, only without a parameter name on the
                // exception.
                throw parameterName != null ? new ArgumentNullException(parameterName) : new ArgumentNullException();
            }
        }
    }
}
