/*
 * Builds an access control configuration by fetching event, state, command and device types and
 * the device list from an access client, then hands the result to the base class as a status
 * event. StartFetchConfiguration runs DoFetchConfigurationAsync and keeps its task in Completion,
 * and _cts marks a fetch in progress until that task ends or CancelFetchConfiguration cancels it
 * and waits for it. FetchConfigurationAsync runs its stages in a fixed order, adds their elements
 * to one list, reports progress around each stage and checks for cancellation between stages. A
 * failing stage reports one error and ends the fetch with no configuration. Configuration received
 * from the host is passed on to the configuration store.
 */
using Ixdalin.Access.XProtect.Plugin.Common;
using Ixdalin.Access.XProtect.Plugin.Configuration;
using Ixdalin.Access.XProtect.Plugin.Constants;
using Ixdalin.Access.XProtect.Plugin.Resources;
using Ixdalin.Access.XProtect.Plugin.Services;
using Ixdalin.Platform.Access.Client;
using Ixdalin.Platform.Access.Client.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin.Managers
{
    /// <inheritdoc />
    public class AccessConfigurationManager : ACConfigurationManager, IConfigurationManager
    {
        /// <summary>
        /// Device type ids left out of both the device type stage and the device stage; ids are
        /// upper-cased before lookup, so entries must stay upper case to match.
        /// </summary>
        private static readonly HashSet<string> IgnoredDeviceTypes = new HashSet<string>
        {
            "WS_NT",
            "GUARDTOUR",
            "BSGUARDTOUR",
            "AMC_IO084W",
            "AMC_IO08",
            "AMC_IO16"
        };
        private readonly IExceptionPolicy _exceptionPolicy;
        private readonly IConfigurationStore _configurationStore;
        private readonly IClientProvider _clientProvider;
        private readonly IAccessEntityTypeCache _typeCache;
        private readonly IAccessEntityMapper _mapper;
        /// <summary>
        /// Non-null while a fetch runs; StartFetchConfiguration uses it to refuse a second fetch,
        /// and CancelFetchConfiguration uses it to signal cancellation.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Construct an instance of AccessConfigurationManager
        /// </summary>
        /// <param name="configuration">The configuration of the Ixdalin Access Management driver</param>
        /// <param name="exceptionPolicy">Exception policy</param>
        /// <param name="configurationStore">The storage of configuration</param>
        /// <param name="clientProvider">The client provider</param>
        /// <param name="typeCache">Access entity type cache</param>
        /// <param name="mapper">The access entity mapper</param>
        public AccessConfigurationManager(ACConfiguration configuration,
            IExceptionPolicy exceptionPolicy,
            IConfigurationStore configurationStore,
            IClientProvider clientProvider,
            IAccessEntityTypeCache typeCache,
            IAccessEntityMapper mapper)
        {
            _exceptionPolicy = exceptionPolicy ?? throw new ArgumentNullException(nameof(exceptionPolicy));
            _configurationStore = configurationStore ?? throw new ArgumentNullException(nameof(configurationStore));

            // A null configuration is not passed to the store, so the store keeps whatever it
            // already holds.
            if (configuration != null)
            {
                _configurationStore.Apply(configuration);
            }

            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _typeCache = typeCache ?? throw new ArgumentNullException(nameof(typeCache));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        /// <inheritdoc />
        public Task Completion { get; private set; }

        /// <inheritdoc />
        public ACConfigurationManager ACConfigurationManager => this;

        /// <inheritdoc />
        public override void ApplyConfiguration(ACConfiguration configuration)
        {
            _configurationStore.Apply(configuration);
        }

        /// <inheritdoc />
        public override void StartFetchConfiguration()
        {
            // Only one fetch runs at a time; a second call while _cts is set is logged and
            // ignored.
            if (_cts != null)
            {
                ACUtil.Log(true, LogLocation.ConfigurationManager, "Fetch already in progress");
                return;
            }

            ACUtil.Log(false, LogLocation.ConfigurationManager, "StartFetchConfiguration enter");

            // The async method runs on this thread until its first incomplete await, so _cts is
            // already set when this call returns.
            Completion = DoFetchConfigurationAsync();

            ACUtil.Log(false, LogLocation.ConfigurationManager, "StartFetchConfiguration exit");
        }

        /// <inheritdoc />
        public override void CancelFetchConfiguration()
        {
            try
            {
                // With no fetch running _cts is null and nothing is cancelled; a source already
                // disposed by DoFetchConfigurationAsync throws ObjectDisposedException, caught
                // below.
                _cts?.Cancel();
            }
            catch (Exception ex) when (ex is OperationCanceledException || ex is ObjectDisposedException)
            {
                ACUtil.Log(false, LogLocation.ConfigurationManager, $"Fetch configuration canceled: {ex.Message}");
            }

            try
            {
                // Blocks until the fetch task finishes; when Completion is null because no fetch
                // was started, the resulting exception is caught and only logged.
                Completion.ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                ACUtil.Log(false, LogLocation.ConfigurationManager, $"Fetch configuration threw: {ex.Message}");
            }
            finally
            {
                // Clearing both lets the next StartFetchConfiguration begin a new fetch.
                _cts = null;
                Completion = null;
            }
        }

        /// <summary>
        /// A device is kept unless its upper-cased device type id is in IgnoredDeviceTypes.
        /// </summary>
        private static bool IsDeviceRelevant(Device device)
        {
            if (IgnoredDeviceTypes.Contains(device.DeviceTypeId.ToUpper()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Renames duplicate names in place, comparing without regard to case; the first holder
        /// keeps its name. Example: "Door Open", "door open", "Door Open" become "Door Open", "door
        /// open (1)", "Door Open (2)", because "Door Open (1)" matches the earlier "door open (1)"
        /// and the loop goes on to 2.
        /// </summary>
        private static void EnsureUniqueEventNames(IReadOnlyList<EventType> eventTypes)
        {
            var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var eventType in eventTypes)
            {
                var originalName = eventType.Name;
                var suffix = 0;
                var uniqueName = eventType.Name;
                while (usedNames.Contains(uniqueName))
                {
                    // Built from the original name each time, so suffixes replace each other
                    // instead of piling up as "A (1) (2)".
                    uniqueName = $"{originalName} ({++suffix})";
                    ACUtil.Log(false, LogLocation.ConfigurationManager,
                        $"Event type '{eventType.Id}' name is not unique, changing it from '{eventType.Name}' to '{uniqueName}'");
                    eventType.Name = uniqueName;
                }

                usedNames.Add(eventType.Name);
            }
        }

        private async Task DoFetchConfigurationAsync()
        {
            // Created before the first await so StartFetchConfiguration sees it at once.
            _cts = new CancellationTokenSource();

            try
            {
                ACUtil.Log(false, LogLocation.ConfigurationManager, "Start fetching configuration...");
                // Cancellation from the checks between stages ends here and is only logged, so no
                // error status is sent for it.
                await FetchConfigurationAsync(_cts.Token);
            }
            catch (OperationCanceledException ex)
            {
                ACUtil.Log(false, LogLocation.ConfigurationManager, $"Fetch configuration canceled: {ex.Message}");
            }
            catch (Exception ex)
            {
                ACUtil.Log(true, LogLocation.ConfigurationManager, $"Fetch configuration failed: {ex}");
                // Any other escaping exception is turned into a user-facing message and reported
                // as the fetch error.
                ReportError(_exceptionPolicy.GetUserFriendlyMessage(ex));
            }
            finally
            {
                // Runs for every outcome, so a finished fetch always frees the way for the next
                // StartFetchConfiguration.
                _cts.Dispose();
                _cts = null;
            }
        }

        /// <summary>
        /// Each stage reports a start value of n/9 and a completion value of n/9 + 0.1 for stages 1
        /// to 8; for example the device type stage goes from 0.6667 to 0.7667, and the final step
        /// reports 1.0. A stage failure reports its own message and returns normally, so
        /// DoFetchConfigurationAsync does not report a second error.
        /// </summary>
        private async Task FetchConfigurationAsync(CancellationToken cancellationToken)
        {
            // Collects, in order, event types, the online and offline event types, state values,
            // commands, device types and the device hierarchy.
            var configElements = new List<ACElement>();

            try
            {
                ReportProgress(0.1111111111111111, StringResources.ConfigManagerInitializeClientProvider);
                ACUtil.Log(false, LogLocation.ConfigurationManager, "Connecting to AMS and checking credential...");
                // An already initialized provider from an earlier fetch is reused without
                // connecting again.
                if (!_clientProvider.IsInitialized)
                {
                    await _clientProvider.InitializeAsync();
                }
                ReportProgress(0.2111111111111111, StringResources.ConfigManagerInitializeClientProviderCompleted);
                ACUtil.Log(false, LogLocation.ConfigurationManager, "Connected to AMS");
            }
            catch (Exception ex)
            {
                ACUtil.Log(true, LogLocation.ConfigurationManager, ex.ToString());
                ReportError(_exceptionPolicy.GetUserFriendlyMessage(ex));
                return;
            }

            var client = _clientProvider.Client;
            var context = new AccessApiContext(client);
            // Throws OperationCanceledException to DoFetchConfigurationAsync when cancel was
            // requested during the previous stage.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                ReportProgress(0.2222222222222222, StringResources.ConfigManagerInitializeTypeCaches);
                ACUtil.Log(false, LogLocation.ConfigurationManager, "Initializing type caches...");
                await _typeCache.InitializeAsync(cancellationToken);
                ReportProgress(0.3222222222222222, StringResources.ConfigManagerInitializeTypeCachesCompleted);
                ACUtil.Log(false, LogLocation.ConfigurationManager, "Type caches initialized");
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                ACUtil.Log(true, LogLocation.ConfigurationManager, ex.ToString());
                ReportError(StringResources.ConfigManagerInitializeTypeCachesFailed);
                return;
            }

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                ReportProgress(0.3333333333333333, StringResources.ConfigManagerFetchEventTypes);
                ACUtil.Log(false, LogLocation.ConfigurationManager, "Fetching event types...");
                var eventTypeCollection = _typeCache.GetAllEventTypes();
                // Must run before mapping so the mapped elements carry the deduplicated names.
                EnsureUniqueEventNames(eventTypeCollection);
                // The query is lazy and runs inside AddRange, so mapping exceptions are caught by
                // this stage; mapper results that are null are dropped.
                var eventTypes
                    = eventTypeCollection
                        .Select(e => _mapper.Map(e, context))
                        .Where(e => e != null);
                configElements.AddRange(eventTypes);
                // The two fixed event types are added after the mapped ones, whatever the cache
                // returned.
                configElements.Add(EventTypeConstants.OnlineEventType);
                configElements.Add(EventTypeConstants.OfflineEventType);
                ReportProgress(0.43333333333333335, StringResources.ConfigManagerFetchEventTypesCompleted);
                ACUtil.Log(false, LogLocation.ConfigurationManager, "Event types fetched");
            }
            catch (Exception ex)
            {
                ACUtil.Log(true, LogLocation.ConfigurationManager, ex.ToString());
                ReportError(StringResources.ConfigManagerFetchEventTypesFailed);
                return;
            }

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                ReportProgress(0.4444444444444444, StringResources.ConfigManagerFetchStateTypes);
                ACUtil.Log(false, LogLocation.ConfigurationManager, "Fetching state types...");
                // Produces one element per state value type, flattened across all state types.
                var stateTypes = _typeCache.GetAllStateTypes()
                    .SelectMany(e => e.StateValueTypes)
                    .Select(e => _mapper.Map(e, context))
                    .Where(e => e != null);
                configElements.AddRange(stateTypes);
                ReportProgress(0.5444444444444445, StringResources.ConfigManagerFetchStateTypesCompleted);
                ACUtil.Log(false, LogLocation.ConfigurationManager, "State types fetched");
            }
            catch (Exception ex)
            {
                ACUtil.Log(true, LogLocation.ConfigurationManager, ex.ToString());
                ReportError(StringResources.ConfigManagerFetchStateTypesFailed);
                return;
            }

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                ReportProgress(0.5555555555555556, StringResources.ConfigManagerFetchCommandTypes);
                ACUtil.Log(false, LogLocation.ConfigurationManager, "Fetching command types...");
                var commandTypes = _typeCache.GetAllCommandTypes();
                // Commands the client lacks permission for are removed first; the index i passed
                // in the context is the position in that filtered list, counted before null
                // mapping results are dropped.
                var commands = (await FilterAsync(commandTypes))
                    .Select((e, i)
                        => _mapper.Map(e, new AccessApiContext<int>(client, i)))
                    .Where(e => e != null);
                configElements.AddRange(commands);
                ReportProgress(0.6555555555555556, StringResources.ConfigManagerFetchCommandTypesCompleted);
                ACUtil.Log(false, LogLocation.ConfigurationManager, "Command types fetched");
            }
            catch (Exception ex)
            {
                ACUtil.Log(true, LogLocation.ConfigurationManager, ex.ToString());
                ReportError(StringResources.ConfigManagerFetchCommandTypesFailed);
                return;
            }

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                ReportProgress(0.6666666666666666, StringResources.ConfigManagerFetchDeviceTypes);
                ACUtil.Log(false, LogLocation.ConfigurationManager, "Fetching device types...");
                var deviceTypes = _typeCache.GetAllDeviceTypes()
                    .Where(e => !IgnoredDeviceTypes.Contains(e.Id.ToUpper()))
                    .Select(e => _mapper.Map(e, context))
                    .Where(e => e != null);
                configElements.AddRange(deviceTypes);
                ReportProgress(0.7666666666666667, StringResources.ConfigManagerFetchDeviceTypesCompleted);
                ACUtil.Log(false, LogLocation.ConfigurationManager, "Device types fetched");
            }
            catch (Exception ex)
            {
                ACUtil.Log(true, LogLocation.ConfigurationManager, ex.ToString());
                ReportError(StringResources.ConfigManagerFetchDeviceTypesFailed);
                return;
            }

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                ReportProgress(0.7777777777777778, StringResources.ConfigManagerFetchDevices);
                var beforeCount = configElements.Count;

                // NOTE: We get a flat list of devices and construct the hierarchy
                // with devices using its DeviceIdentity.ParentDeviceId.
                // API supports to get the hierarchy, but we can't use that
                // because of below reasons.
                // 1. No pagination support
                // 2. No filter support
                // 3. Only include enabled entities
                // 4. Include area devices only
                // 5. We need whole hierarchy of all areas
                ACUtil.Log(false, LogLocation.ConfigurationManager, "Fetching device hierarchy...");
                // Fetches the flat list of all devices; the mapper builds the hierarchy from the
                // kept devices.
                var allDevices = await client.Devices.GetAllAsync(cancellationToken: cancellationToken);
                var relevantDevices
                    = allDevices.Where(IsDeviceRelevant).ToList();
                var deviceHierarchy
                    = _mapper.Map(relevantDevices, context);
                configElements.AddRange(deviceHierarchy);
                ReportProgress(0.8777777777777778, StringResources.ConfigManagerFetchDevicesCompleted);
                var afterCount = configElements.Count;
                // The fetched count includes ignored devices, and the created count is whatever
                // the mapper produced, so the two need not match.
                var log = $"Device hierarchy fetched, {allDevices.Count} fetched, " +
                    $"{(afterCount - beforeCount)} AC elements created";
                ACUtil.Log(false, LogLocation.ConfigurationManager, log);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                ACUtil.Log(true, LogLocation.ConfigurationManager, ex.ToString());
                ReportError(StringResources.ConfigManagerFetchDevicesFailed);
                return;
            }

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Logs one "Id: Name" line per collected element before the configuration is
                // built.
                var summary = new System.Text.StringBuilder("AC elements summary:");
                summary.AppendLine();
                foreach (var e in configElements)
                {
                    summary.AppendFormat("{0}: {1}", e.Id, e.Name);
                    summary.AppendLine();
                }

                ReportProgress(0.8888888888888888, StringResources.ConfigManagerCreateAccessControlConfig);
                ACUtil.Log(false, LogLocation.ConfigurationManager, summary.ToString());

                // Stamps the configuration with the current UTC time.
                var configuration = ACConfiguration.CreateACConfiguration(DateTime.UtcNow, configElements);
                ReportProgress(1.0, StringResources.ConfigManagerCreateAccessControlConfigCompleted);

                // Reached only after every stage succeeded; this event carries the finished
                // configuration instead of progress or an error.
                FireFetchConfigurationStatusChanged(
                    new ACFetchConfigurationStatusChangedEventArgs(configuration));
            }
            catch (Exception ex)
            {
                ACUtil.Log(true, LogLocation.ConfigurationManager, ex.ToString());
                ReportError(StringResources.ConfigManagerCreateAccessControlConfigFailed);
            }
        }

        /// <summary>
        /// Progress events carry a fraction from 0 to 1 with a message; ReportError and the final
        /// result use other constructors of the same event args.
        /// </summary>
        private void ReportProgress(double progress, string message)
        {
            FireFetchConfigurationStatusChanged(
                new ACFetchConfigurationStatusChangedEventArgs(progress, message));
        }

        private void ReportError(string message)
        {
            FireFetchConfigurationStatusChanged(
                new ACFetchConfigurationStatusChangedEventArgs(message));
        }

        /// <summary>
        /// Permissions are fetched again on every call and without the cancellation token; they are
        /// materialized once so they are not enumerated again for each command.
        /// </summary>
        private async Task<IReadOnlyList<CommandType>> FilterAsync(IEnumerable<CommandType> commandTypes)
        {
            var permissions = await _clientProvider.Client.Permissions.GetAllAsync();
            var permissionList = permissions as IList<string> ?? permissions.ToList();
            return commandTypes.Where((e) => FilterByPermission(e, permissionList)).ToList();
        }

        /// <summary>
        /// A command is kept when it names no permission, when the name does not parse as
        /// CommandPermission, when it parses to TianJingDoorCloseCsp, or when the name appears in
        /// permissions by exact, case-sensitive comparison. For example, a required name "X" that
        /// parses is dropped when permissions hold only "x".
        /// </summary>
        internal static bool FilterByPermission(CommandType commandType, IEnumerable<string> permissions)
        {
            string permissionName = commandType.RequiredPermissionName;
            if (string.IsNullOrEmpty(permissionName))
            {
                return true;
            }

            if (!Enum.TryParse(permissionName, out CommandPermission commandPermission))
            {
                ACUtil.Log(false, LogLocation.ConfigurationManager, "Failed to parse command permission: " + permissionName);
                return true;
            }

            return commandPermission == CommandPermission.TianJingDoorCloseCsp
                || permissions.Any((x) => string.Equals(x, permissionName));
        }
    }
}
