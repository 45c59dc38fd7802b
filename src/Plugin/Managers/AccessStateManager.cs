/*
 * Keeps the latest state of each device per state type, and reports them to XProtect as one mapped
 * ACState per device. StartAsync caches a snapshot of all current states, opens the state stream,
 * and then reports every device in the snapshot. Each streamed state replaces the cached one of
 * the same device and type, and triggers a report of that device with all its cached states. Only
 * devices found as units in the configuration store are reported. The cache is shared by
 * StartAsync and the stream callback under one lock.
 */
namespace Ixdalin.Access.XProtect.Plugin.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using VideoOS.Platform.AccessControl;
    using VideoOS.Platform.AccessControl.Elements;
    using VideoOS.Platform.AccessControl.Plugin;

    using Ixdalin.Access.XProtect.Plugin.Configuration;
    using Ixdalin.Access.XProtect.Plugin.Configuration.Mappers;
    using Ixdalin.Access.XProtect.Plugin.Constants;
    using Ixdalin.Access.XProtect.Plugin.Extensions;
    using Ixdalin.Access.XProtect.Plugin.Services;
    using Ixdalin.Platform.Access.Client;
    using Ixdalin.Platform.Access.Client.Models;

    using StringResources = Resources.StringResources;

    /// <summary>
    /// Describes a manager that streams the device states of Access Management Server to XProtect.
    /// </summary>
    public class AccessStateManager : ACStateManager, IStatesManager
    {
        #region Private Fields

        private readonly IConfigurationStore _configurationStore;
        private readonly IClientProvider _clientProvider;
        private readonly IAccessEntityMapper _mapper;

        // The latest state of each device, per state type
        private readonly Dictionary<string, Dictionary<string, State>> _deviceStates = new Dictionary<string, Dictionary<string, State>>();
        /// <summary>
        /// Guards _deviceStates, which both StartAsync and the stream callback change.
        /// </summary>
        private readonly object _syncObject = new object();

        /// <summary>
        /// Set by StartAsync and cleared by StopAsync.
        /// </summary>
        private AmsStream<State> _stream;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessStateManager"/> class.
        /// </summary>
        /// <param name="configurationStore">The storage of configuration</param>
        /// <param name="clientProvider">The client provider</param>
        /// <param name="mapper">The access entity mapper</param>
        public AccessStateManager(
            IConfigurationStore configurationStore,
            IClientProvider clientProvider,
            IAccessEntityMapper mapper)
        {
            // Every dependency is required, so a null one throws here rather than on first use.
            _configurationStore = configurationStore ?? throw new ArgumentNullException(nameof(configurationStore));
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        #endregion

        #region IStatesManager Implementation

        /// <inheritdoc />
        public ACStateManager ACStateManager => this;

        /// <inheritdoc />
        public void ReportServerOnlineState(bool isOnline)
        {
            // The server state is reported for the server element of the last applied
            // configuration, and there is none until a configuration holding a server is applied.
            var server = _configurationStore.GetServer();
            if (server == null)
            {
                ACUtil.Log(true, LogLocation.StateManager, "No server is configured, the online state is not reported");
                return;
            }

            // The state type id, the icon and the connection message are each picked by isOnline
            // alone.
            var state = new ACState(
                server.Id,
                new[] { isOnline ? StateTypeConstants.OnlineStateTypeId : StateTypeConstants.OfflineStateTypeId },
                isOnline ? ACBuiltInIconKeys.ServerConnected : ACBuiltInIconKeys.ServerDisconnected,
                new[]
                {
                    new ACProperty(
                        ACBuiltInStateProperties.ServerStatusConnectionMessage,
                        isOnline ? StringResources.StateManagerAmsOnline : StringResources.StateManagerAmsOffline)
                });

            FireStatesChanged(new[] { state });
        }

        /// <inheritdoc />
        public async Task StartAsync(Func<Exception, Task> onClosed)
        {
            // The client is read once, so the snapshot and the stream come from the same client.
            var client = _clientProvider.Client;
            var states = await client.States.GetAllAsync().ConfigureAwait(false);

            lock (_syncObject)
            {
                // Clearing first drops the states cached before an earlier stop, so the cache
                // matches the snapshot just read. If the snapshot holds two states with the same
                // device and type, the later one wins.
                _deviceStates.Clear();
                foreach (var state in states)
                {
                    StoreState(state);
                }
            }

            // From here on, streamed states update the cache seeded above through OnStateChanged.
            _stream = await client.States.OpenStreamAsync(OnStateChanged, onClosed).ConfigureAwait(false);

            ACUtil.Log(false, LogLocation.StateManager, "States stream opened");

            // Each device with at least one snapshot state is reported once, because Distinct
            // collapses its several state types. For example, states of types Lock and Alarm for
            // device D1 give the single id D1.
            ReportStates(states.Select(e => e.SourceId).Distinct());
        }

        /// <inheritdoc />
        public async Task StopAsync()
        {
            var stream = _stream;
            _stream = null;

            if (stream != null)
            {
                await stream.CloseAsync().ConfigureAwait(false);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Caches the state under the lock, then reports the device outside the lock with all its
        /// cached states, not only the new one.
        /// </summary>
        private Task OnStateChanged(State state)
        {
            lock (_syncObject)
            {
                StoreState(state);
            }

            ReportStates(new[] { state.SourceId });

            return Task.CompletedTask;
        }

        /// <summary>
        /// The caller must hold _syncObject. A state replaces the cached one with the same source
        /// and type. For example, D1/Lock=Locked followed by D1/Lock=Unlocked leaves one Lock entry
        /// holding Unlocked, while a later D1/Alarm adds a second entry.
        /// </summary>
        private void StoreState(State state)
        {
            if (!_deviceStates.TryGetValue(state.SourceId, out var statesByType))
            {
                statesByType = new Dictionary<string, State>();
                _deviceStates.Add(state.SourceId, statesByType);
            }

            statesByType[state.TypeId] = state;
        }

        /// <summary>
        /// Builds one mapped state per configured device from the cache and fires them all as one
        /// batch. Devices missing from the configuration are logged and skipped.
        /// </summary>
        private void ReportStates(IEnumerable<string> deviceIds)
        {
            var context = _clientProvider.CreateContext();
            var mappedStates = new List<ACState>();

            foreach (var deviceId in deviceIds)
            {
                if (!_configurationStore.TryGetUnit(deviceId, out var unit))
                {
                    ACUtil.Log(false, LogLocation.StateManager, $"States of device '{deviceId}' skipped, it is not configured");
                    continue;
                }

                // The device family is read from the unit's properties, and a unit without that
                // key gives null.
                var deviceFamily = unit.Properties.FirstOrDefault(e => e.Key == DeviceConstants.DeviceFamilyKey)?.Value;

                List<State> states;
                lock (_syncObject)
                {
                    // The indexer needs the id to be cached. The callers pass only ids of states
                    // they have just stored. The values are copied under the lock, so mapping
                    // works on a list that later updates cannot change.
                    states = _deviceStates[deviceId].Values.ToList();
                }

                // The mapper may return null, and in that case the device adds no state to the
                // batch.
                var mappedState = _mapper.Map(new DeviceState(deviceId, deviceFamily, states), context);
                if (mappedState != null)
                {
                    mappedStates.Add(mappedState);
                }
            }

            // Nothing is fired when no device produced a mapped state.
            if (mappedStates.Count > 0)
            {
                FireStatesChanged(mappedStates);
            }
        }

        #endregion
    }
}
