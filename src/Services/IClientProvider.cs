using System;
using System.Threading.Tasks;
using Ixdalin.Platform.Access.Client;

namespace Ixdalin.Access.XProtect.Plugin.Services
{
    /// <summary>
    /// Defines a provider of the underlying client.
    /// </summary>
    public interface IClientProvider : IDisposable
    {
        /// <summary>
        /// Gets a reference to the underlying client.
        /// </summary>
        IAmsClient Client { get; }

        /// <summary>
        /// Gets a value indicating whether the client is initialized.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Initializes the client.
        /// </summary>
        Task InitializeAsync();
    }
}
