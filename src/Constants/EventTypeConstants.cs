using System.Linq;
using Ixdalin.Access.XProtect.Plugin.Resources;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin.Constants
{
    /// <summary>
    /// Defines a set of constants related to event types
    /// </summary>
    internal static class EventTypeConstants
    {
        /// <summary>
        /// The plugin online event type id.
        /// </summary>
        public const string OnlineEventTypeId = "PLUGIN_ONLINE";

        /// <summary>
        /// The plugin offline event type id.
        /// </summary>
        public const string OfflineEventTypeId = "PLUGIN_OFFLINE";

        /// <summary>
        /// The plugin online event type.
        /// </summary>
        public static readonly ACEventType OnlineEventType = new ACEventType(
            OnlineEventTypeId,
            StringResources.EventTypePluginOnlineName,
            IconKeys.Missing,
            Enumerable.Empty<ACProperty>(),
            Enumerable.Empty<string>());

        /// <summary>
        /// The plugin offline event type.
        /// </summary>
        public static readonly ACEventType OfflineEventType = new ACEventType(
            OfflineEventTypeId,
            StringResources.EventTypePluginOfflineName,
            IconKeys.Missing,
            Enumerable.Empty<ACProperty>(),
            Enumerable.Empty<string>());
    }
}
