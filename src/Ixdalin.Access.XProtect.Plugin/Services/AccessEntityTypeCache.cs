/*
 * Loads the device, event, command and state type catalogs from the access client once and serves
 * lookups from in-memory dictionaries keyed by id. Every getter first runs InitializeAsync
 * synchronously. That method takes a one-slot semaphore, returns at once after a successful load,
 * and otherwise fetches all catalogs. Command types are kept only when HasPermission accepts them
 * against the permission list fetched in the same load.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Access.XProtect.Plugin.Constants;
using Ixdalin.Platform.Access.Client;
using Ixdalin.Platform.Access.Client.Models;
using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin.Services
{
    public class AccessEntityTypeCache : IAccessEntityTypeCache
    {
        private readonly IClientProvider _clientProvider;
        /// <summary>
        /// Allows one loader at a time, so concurrent first calls fetch the catalogs once; the
        /// others wait and then see _isPreloaded set.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        private Dictionary<string, StateType> _stateTypes;
        private Dictionary<string, DeviceType> _deviceTypes;
        private Dictionary<string, EventType> _eventTypes;
        private Dictionary<string, CommandType> _commandTypes;
        /// <summary>
        /// Set only after all four dictionaries are built. If any fetch or ToDictionary fails, it
        /// stays false and the next call loads again; duplicate ids make ToDictionary throw.
        /// </summary>
        private bool _isPreloaded;

        public AccessEntityTypeCache(IClientProvider clientProvider)
        {
            _clientProvider = clientProvider ?? throw new System.ArgumentNullException(nameof(clientProvider));
        }

        public async Task InitializeAsync(CancellationToken cancellationToken = default)
        {
            await _semaphore.WaitAsync(cancellationToken);
            try
            {
                if (_isPreloaded)
                {
                    return;
                }

                var client = _clientProvider.Client;

                var deviceTypes = await client.DeviceTypes.GetAllAsync(cancellationToken: cancellationToken);
                _deviceTypes = deviceTypes.ToDictionary(e => e.Id);

                var eventTypes = await client.EventTypes.GetAllAsync(cancellationToken: cancellationToken);
                _eventTypes = eventTypes.ToDictionary(e => e.Id);

                // Permissions are fetched before command types because the filter below needs
                // them.
                var permissions = await client.Permissions.GetAllAsync(cancellationToken: cancellationToken);

                var commandTypes = await client.CommandTypes.GetAllAsync(cancellationToken: cancellationToken);
                _commandTypes = FilterCommandTypes(commandTypes, permissions).ToDictionary(e => e.Id);

                var stateTypes = await client.StateTypes.GetAllAsync(cancellationToken: cancellationToken);
                _stateTypes = stateTypes.ToDictionary(e => e.Id);

                _isPreloaded = true;
            }
            finally
            {
                // Runs in finally, so a failed or cancelled load still frees the semaphore for
                // later callers.
                _semaphore.Release();
            }
        }

        public StateType GetStateType(string id)
        {
            InitializeAsync().GetAwaiter().GetResult();
            // A missing id yields null rather than an exception; a null id makes the dictionary
            // throw.
            _stateTypes.TryGetValue(id, out var result);
            return result;
        }

        public IReadOnlyList<StateType> GetAllStateTypes()
        {
            InitializeAsync().GetAwaiter().GetResult();
            // Returns a fresh list on each call, so callers cannot change the cached dictionary
            // through it.
            return _stateTypes.Values.ToList();
        }

        public DeviceType GetDeviceType(string id)
        {
            InitializeAsync().GetAwaiter().GetResult();
            _deviceTypes.TryGetValue(id, out var result);
            return result;
        }

        public IReadOnlyList<DeviceType> GetAllDeviceTypes()
        {
            InitializeAsync().GetAwaiter().GetResult();
            return _deviceTypes.Values.ToList();
        }

        public EventType GetEventType(string id)
        {
            InitializeAsync().GetAwaiter().GetResult();
            _eventTypes.TryGetValue(id, out var result);
            return result;
        }

        public IReadOnlyList<EventType> GetAllEventTypes()
        {
            InitializeAsync().GetAwaiter().GetResult();
            return _eventTypes.Values.ToList();
        }

        public CommandType GetCommandType(string id)
        {
            InitializeAsync().GetAwaiter().GetResult();
            _commandTypes.TryGetValue(id, out var result);
            return result;
        }

        public IReadOnlyList<CommandType> GetAllCommandTypes()
        {
            InitializeAsync().GetAwaiter().GetResult();
            return _commandTypes.Values.ToList();
        }

        private IReadOnlyList<CommandType> FilterCommandTypes(IEnumerable<CommandType> commandTypes, IEnumerable<string> permissionList)
        {
            return commandTypes.Where(e => HasPermission(e, permissionList)).ToList();
        }

        /// <summary>
        /// Keeps a command type when its required name is empty, when the name does not parse as a
        /// CommandPermission (this case is logged), or when it parses to None. Otherwise the exact
        /// name must appear in the permissions, compared case-sensitively. For example, a command
        /// requiring a parsable name other than None is dropped when the permission list is empty.
        /// </summary>
        internal static bool HasPermission(CommandType commandType, IEnumerable<string> permissions)
        {
            var permissionName = commandType.RequiredPermissionName;
            if (string.IsNullOrEmpty(permissionName))
            {
                return true;
            }

            if (!System.Enum.TryParse(permissionName, out Configuration.CommandPermission permission))
            {
                ACUtil.Log(false, LogLocation.ConfigurationManager, $"Failed to parse command permission: {permissionName}");
                return true;
            }

            return permission == Configuration.CommandPermission.None
                || permissions.Any(x => string.Equals(x, permissionName));
        }
    }
}
