/*
 * Builds and wires the object graph behind one configured access control system and exposes the
 * framework-facing managers from it. The constructor replaces every null argument with a default.
 * It creates the shared pieces first: the exception and retry policies, configuration store,
 * client provider, type and credential holder caches, one entity mapper and one access request
 * cache. It then builds the managers that use them. SetProperties pushes connection options into
 * the store, Init passes the framework configuration to the configuration manager, and Close
 * disposes the client provider.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin
{
    using Common;
    using Configuration;
    using Configuration.Mappers;
    using Constants;
    using Managers;
    using Services;

    public class AccessSystem : ACSystem
    {
        private readonly IConfigurationStore _configurationStore;
        private readonly IClientProvider _clientProvider;
        private readonly IConnectionManager _connectionManager;
        private readonly IConfigurationManager _configurationManager;
        private readonly ICredentialHolderManager _credentialHolderManager;
        private readonly ICommandManager _commandManager;
        private readonly IStatesManager _stateManager;
        private readonly IEventManager _eventManager;
        private readonly List<ACExternalCommand> _externalCommands = new List<ACExternalCommand>();

        /// <summary>
        /// Passes null for every dependency, so the whole graph is built with defaults;
        /// AccessPlugin.GenerateAccessControlSystem uses this constructor.
        /// </summary>
        public AccessSystem()
            : this(null, null, null, null, null, null, null, null, null, null, null, null, null)
        {
        }

        public AccessSystem(
            AccessPluginOptions options,
            IExceptionPolicy exceptionPolicy,
            IRetryPolicy retryPolicy,
            IConfigurationStore configurationStore,
            IClientProvider clientProvider,
            IAccessEntityTypeCache accessEntityTypeCache,
            ICredentialHolderCache credentialHolderCache,
            IConnectionManager connectionManager,
            IConfigurationManager configurationManager,
            ICredentialHolderManager credentialHolderManager,
            ICommandManager commandManager,
            IStatesManager statesManager,
            IEventManager eventManager)
        {
            exceptionPolicy = exceptionPolicy ?? new ExceptionPolicy();
            // The default retry policy wraps the exception policy resolved just above, so that
            // line must come first; it is built with a 5-second TimeSpan.
            retryPolicy = retryPolicy ?? Policy.RetryForeverPolicy(Policy.UseExceptionPolicy(exceptionPolicy), TimeSpan.FromSeconds(5));

            _configurationStore = configurationStore ?? new ConfigurationStore();
            // When options is null, connection options reach the store only through SetProperties.
            if (options != null)
            {
                _configurationStore.SetOptions(options);
            }

            // The default client provider reads from the store assigned above, and both caches
            // below are built on this provider, so this order must stay.
            _clientProvider = clientProvider ?? new ClientProvider(_configurationStore, new Platform.Access.Client.ClientFactory());
            accessEntityTypeCache = accessEntityTypeCache ?? new AccessEntityTypeCache(_clientProvider);
            credentialHolderCache = credentialHolderCache ?? new CredentialHolderCache(_clientProvider, 1000, 333);

            // One mapper instance is shared by the configuration, credential holder, state and
            // event managers.
            var mapper = new AccessEntityMapper(
                new EventEntityMapper(),
                new StateEntityMapper(accessEntityTypeCache),
                new CommandEntityMapper(),
                new DeviceEntityMapper(accessEntityTypeCache),
                new CredentialHolderMapper());

            // The same request cache is given to both the command manager and the event manager,
            // so both work on the same entries.
            var accessRequestCache = new AccessRequestCache();

            _configurationManager = configurationManager
                ?? new AccessConfigurationManager(null, exceptionPolicy, _configurationStore, _clientProvider, accessEntityTypeCache, mapper);
            _credentialHolderManager = credentialHolderManager
                ?? new AccessCredentialHolderManager(_clientProvider, credentialHolderCache, mapper);
            _commandManager = commandManager
                ?? new AccessCommandManager(_clientProvider, accessEntityTypeCache, accessRequestCache);
            _stateManager = statesManager
                ?? new AccessStateManager(_configurationStore, _clientProvider, mapper);
            _eventManager = eventManager
                ?? new AccessEventManager(_configurationStore, _clientProvider, accessEntityTypeCache, accessRequestCache, credentialHolderCache, mapper);
            // Built last because the default connection manager takes the event and state managers
            // resolved above.
            _connectionManager = connectionManager
                ?? new AccessConnectionManager(_clientProvider, accessEntityTypeCache, _eventManager, _stateManager, exceptionPolicy, retryPolicy);
        }

        /// <summary>
        /// Each property returns the framework object held by the wrapped manager, so the wrapper
        /// decides which instance the host sees.
        /// </summary>
        public override ACConnectionManager ConnectionManager => _connectionManager.ACConnectionManager;
        public override ACConfigurationManager ConfigurationManager => _configurationManager.ACConfigurationManager;
        public override ACCredentialHolderManager CredentialHolderManager => _credentialHolderManager.ACCredentialHolderManager;
        public override ACCommandManager CommandManager => _commandManager.ACCommandManager;
        public override ACStateManager StateManager => _stateManager.ACStateManager;
        public override ACEventManager EventManager => _eventManager.ACEventManager;
        public override IEnumerable<ACExternalCommand> ExternalCommands => _externalCommands;

        public override void Init(ACConfiguration configuration)
        {
            // Chooses a log label by checking, in order, for a null configuration, a missing
            // server and a server without an id. For example, a configuration whose ACServer is
            // null logs "Configuration without server item".
            var identification = configuration == null
                    ? "New configuration"
                    : configuration.ACServer == null
                    ? "Configuration without server item"
                    : configuration.ACServer.Id == null
                    ? "Configuration with server without id"
                    : $"Configuration with server id '{configuration.ACServer.Id}'";
            ACUtil.Log(false, LogLocation.ConfigurationManager, $"Initializing: '{identification}'");

            // A null configuration is passed on as is.
            _configurationManager.ACConfigurationManager.ApplyConfiguration(configuration);
        }

        public override void Close()
        {
            ACUtil.Log(true, LogLocation.ConfigurationManager, "Closing...");
            if (_clientProvider != null)
                _clientProvider.Dispose();
        }

        public override void SetProperties(IEnumerable<ACProperty> properties)
        {
            var options = new AccessPluginOptions();
            // Unknown keys are ignored, and a repeated key keeps its last value.
            foreach (var property in properties)
            {
                switch (property.Key)
                {
                    case ConfigurationKeys.DiscoveryUri:
                        options.DiscoveryUri = property.Value;
                        break;
                    case ConfigurationKeys.ClientId:
                        options.ClientId = property.Value;
                        break;
                    case ConfigurationKeys.ClientSecret:
                        options.ClientSecret = property.Value;
                        break;
                }
            }

            // Throws before touching the store, so incomplete input leaves the earlier options in
            // place.
            if (!options.IsComplete())
            {
                throw new InvalidOperationException("The provided properties is incomplete");
            }

            _configurationStore.SetOptions(options);
        }
    }
}
