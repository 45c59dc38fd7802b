using Ixdalin.Access.XProtect.Plugin.Configuration;
using Ixdalin.Access.XProtect.Plugin.Services;

namespace Ixdalin.Access.XProtect.Plugin.Extensions
{
    /// <summary>
    /// Provides extension methods for <see cref="IClientProvider"/>.
    /// </summary>
    public static class ClientProviderExtensions
    {
        /// <summary>
        /// Creates a mapping context around the client of the given <paramref name="clientProvider"/>.
        /// </summary>
        /// <param name="clientProvider">The client provider</param>
        /// <returns>An instance of <see cref="AccessApiContext"/></returns>
        public static AccessApiContext CreateContext(this IClientProvider clientProvider)
        {
            return new AccessApiContext(clientProvider.Client);
        }
    }
}
