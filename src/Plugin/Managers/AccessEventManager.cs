/*
 * Forwards the events of Access Management Server to XProtect as ACEvents, and reports plugin
 * online and offline events for the configured server. StartAsync drops the credential holder
 * cache and opens the event stream, and StopAsync closes that stream. Each streamed event is
 * looked up in the type cache and skipped if its type is unknown. It is recorded in the access
 * request cache when its type has the access request category, and is then mapped and fired.
 * ReportServerOnlineEvent reports nothing until the configuration store holds a server.
 */
namespace Ixdalin.Access.XProtect.Plugin.Managers
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using VideoOS.Platform.AccessControl.Elements;
    using VideoOS.Platform.AccessControl.Plugin;

    using Ixdalin.Access.XProtect.Plugin.Configuration;
    using Ixdalin.Access.XProtect.Plugin.Constants;
    using Ixdalin.Access.XProtect.Plugin.Extensions;
    using Ixdalin.Access.XProtect.Plugin.Services;
    using Ixdalin.Platform.Access.Client;
    using Ixdalin.Platform.Access.Client.Models;

    /// <summary>
    /// Describes a manager that streams the events of Access Management Server to XProtect.
    /// </summary>
    public class AccessEventManager : ACEventManager, IEventManager
    {
        #region Private Fields

        private readonly IConfigurationStore _configurationStore;
        private readonly IClientProvider _clientProvider;
        private readonly IAccessEntityTypeCache _typeCache;
        private readonly IAccessRequestCache _accessRequestCache;
        private readonly ICredentialHolderCache _credentialHolderCache;
        private readonly IAccessEntityMapper _mapper;

        /// <summary>
        /// Set by StartAsync and cleared by StopAsync.
        /// </summary>
        private AmsStream<AcsEvent> _stream;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessEventManager"/> class.
        /// </summary>
        /// <param name="configurationStore">The storage of configuration</param>
        /// <param name="clientProvider">The client provider</param>
        /// <param name="typeCache">Access entity type cache</param>
        /// <param name="accessRequestCache">A cache of requests made for access at a reader</param>
        /// <param name="credentialHolderCache">A cache of credential holders</param>
        /// <param name="mapper">The access entity mapper</param>
        public AccessEventManager(
            IConfigurationStore configurationStore,
            IClientProvider clientProvider,
            IAccessEntityTypeCache typeCache,
            IAccessRequestCache accessRequestCache,
            ICredentialHolderCache credentialHolderCache,
            IAccessEntityMapper mapper)
        {
            // Every dependency is required, so a null one throws here rather than on first use.
            _configurationStore = configurationStore ?? throw new ArgumentNullException(nameof(configurationStore));
            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _typeCache = typeCache ?? throw new ArgumentNullException(nameof(typeCache));
            _accessRequestCache = accessRequestCache ?? throw new ArgumentNullException(nameof(accessRequestCache));
            _credentialHolderCache = credentialHolderCache ?? throw new ArgumentNullException(nameof(credentialHolderCache));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        #endregion

        #region IEventManager Implementation

        /// <inheritdoc />
        public ACEventManager ACEventManager => this;

        /// <inheritdoc />
        public void ReportServerOnlineEvent(bool isOnline, string reason)
        {
            // Events are attributed to the server element of the last applied configuration, and
            // GetServer gives null while no applied configuration holds one.
            var server = _configurationStore.GetServer();
            if (server == null)
            {
                ACUtil.Log(true, LogLocation.EventManager, "No server is configured, the online event is not reported");
                return;
            }

            // Any reason forces the offline type, even when isOnline is true. For example, (true,
            // null) gives the online event, while (true, "timeout") and (false, null) both give
            // the offline event.
            var eventType = isOnline && reason == null
                                ? EventTypeConstants.OnlineEventType
                                : EventTypeConstants.OfflineEventType;
            // Without a reason, the event type's name serves as the message, and the same text
            // fills both message arguments of the ACEvent.
            var message = reason ?? eventType.Name;

            // A new GUID per call makes each report a distinct event, with the server as both its
            // source and its only related element.
            FireEventsOccurred(new[]
            {
                new ACEvent(
                    Guid.NewGuid().ToString(),
                    eventType.Id,
                    server.Id,
                    DateTime.UtcNow,
                    message,
                    message,
                    Enumerable.Empty<string>(),
                    new[] { server.Id },
                    Enumerable.Empty<ACProperty>())
            });
        }

        /// <inheritdoc />
        public async Task StartAsync(Func<Exception, Task> onClosed)
        {
            // Credential holders may have changed while the events stream was closed
            _credentialHolderCache.DropCache();

            // onClosed is handed to the stream so the caller learns when it closes, and each
            // received event goes to OnEventReceived.
            _stream = await _clientProvider.Client.Events.OpenStreamAsync(OnEventReceived, onClosed).ConfigureAwait(false);

            ACUtil.Log(false, LogLocation.EventManager, "Events stream opened");
        }

        /// <inheritdoc />
        public async Task StopAsync()
        {
            // The field is cleared before the close is awaited, so a repeated StopAsync finds null
            // and does not close the same stream again.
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
        /// Handles one streamed event. Every exception is logged and swallowed, so the returned
        /// task is always an already completed one and never faults.
        /// </summary>
        private Task OnEventReceived(AcsEvent acsEvent)
        {
            try
            {
                // An event whose type is not in the cache cannot be mapped, so it is logged and
                // dropped instead of fired.
                var eventType = _typeCache.GetEventType(acsEvent.EventTypeId);
                if (eventType == null)
                {
                    ACUtil.Log(false, LogLocation.EventManager, $"Event '{acsEvent.Id}' of unknown type '{acsEvent.EventTypeId}' skipped");
                    return Task.CompletedTask;
                }

                // The request is added to the cache before the event is fired, so the cache
                // already holds it when XProtect receives the event.
                if (eventType.Categories.Contains("EventCategories.AccessRequest"))
                {
                    _accessRequestCache.AddAccessRequest(AccessRequest.FromAcsEvent(acsEvent));
                }

                // A fresh mapping context is built around the provider's current client for each
                // event.
                FireEventsOccurred(new[] { _mapper.Map(acsEvent, _clientProvider.CreateContext()) });
            }
            catch (Exception exception)
            {
                ACUtil.Log(true, LogLocation.EventManager, $"Failed to handle event '{acsEvent.Id}': {exception}");
            }

            return Task.CompletedTask;
        }

        #endregion
    }
}
