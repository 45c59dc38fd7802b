/*
 * Holds the one access client the plugin uses and rebuilds it from the stored configuration
 * options on demand. InitializeAsync validates the options, disposes any existing client and asks
 * the factory for a new one built from the discovery URI and client credentials. Callers read
 * Client once that has finished.
 */
using Ixdalin.Access.XProtect.Plugin.Configuration;
using Ixdalin.Platform.Access.Client;
using System;
using System.Threading.Tasks;

namespace Ixdalin.Access.XProtect.Plugin.Services
{
    /// <summary>
    /// Provider for <see cref="IAmsClient"/>
    /// </summary>
    public class ClientProvider : IClientProvider, IDisposable
    {
        private readonly IConfigurationStore _configurationStore;
        private readonly IClientFactory _clientFactory;

        /// <summary>
        /// Creates instance of <see cref="ClientProvider"/> using given <see cref="IConfigurationStore"/> and <see cref="IClientFactory"/>.
        /// </summary>
        /// <param name="configurationStore">An instance of <see cref="IConfigurationStore"/>.</param>
        /// <param name="clientFactory">An instance of <see cref="IClientFactory"/>.</param>
        public ClientProvider(IConfigurationStore configurationStore, IClientFactory clientFactory)
        {
            _configurationStore = configurationStore ?? throw new ArgumentNullException(nameof(configurationStore));
            _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        }

        /// <inheritdoc />
        public IAmsClient Client { get; private set; }

        /// <inheritdoc />
        public bool IsInitialized { get; private set; }

        /// <inheritdoc />
        public async Task InitializeAsync()
        {
            // Validation happens before the old client is touched, so incomplete options leave the
            // current client in place.
            var options = _configurationStore.Options;
            if (options == null || !options.IsComplete())
            {
                throw new InvalidOperationException("Options is incomplete");
            }

            // From here until the factory returns, Client is null and IsInitialized is false. If
            // new Uri or the factory throws, they stay that way.
            Client?.Dispose();
            Client = null;
            IsInitialized = false;
            var discoveryUri = new Uri(options.DiscoveryUri);

            Client = await _clientFactory.CreateAccessClientAsync(discoveryUri, options.ClientId, options.ClientSecret);
            IsInitialized = true;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Client is disposed but not cleared, so the property still returns the disposed
            // instance afterwards.
            Client?.Dispose();
        }
    }
}
