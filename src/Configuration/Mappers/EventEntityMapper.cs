/*
 * Converts access events and event types from the client SDK into the access-control platform's
 * ACEventType and ACEvent objects. Map(EventType) builds a type with the IconKeys.Missing icon, no
 * properties, and the categories produced by GetEventCategories. Map(AcsEvent) builds an event
 * from its text, credential holder id, source device and the properties from GetProperties. The
 * credential lookup through context.Client is the only step that reaches outside the mapper, and
 * the mapper keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Ixdalin.Access.XProtect.Plugin.Constants;
using Ixdalin.Access.XProtect.Plugin.Resources;
using Ixdalin.Platform.Access.Client;
using Ixdalin.Platform.Access.Client.Models;
using VideoOS.Platform.AccessControl;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;
using VideoOS.Platform.AccessControl.TypeCategories;

namespace Ixdalin.Access.XProtect.Plugin.Configuration.Mappers
{
    /// <summary>
    /// Maps SDK event entities to Milestone event entities.
    /// </summary>
    public class EventEntityMapper : IEventEntityMapper
    {
        /// <summary>
        /// Maps an SDK event type to a Milestone event type
        /// </summary>
        /// <param name="source">The SDK event type to be mapped</param>
        /// <param name="context">The access API context</param>
        /// <returns>A Milestone event type</returns>
        public ACEventType Map(EventType source, AccessApiContext context)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // Event types never carry properties; their categories keep every SDK category and add
            // the matching built-in categories.
            return new ACEventType(
                source.Id,
                source.Name,
                IconKeys.Missing,
                Enumerable.Empty<ACProperty>(),
                GetEventCategories(source));
        }

        /// <summary>
        /// Maps an SDK access event to a Milestone event
        /// </summary>
        /// <param name="acsEvent">The SDK access event to be mapped</param>
        /// <param name="context">The access API context</param>
        /// <returns>A Milestone event</returns>
        public ACEvent Map(AcsEvent acsEvent, AccessApiContext context)
        {
            if (acsEvent == null)
            {
                throw new ArgumentNullException(nameof(acsEvent));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // With a null DisplayText and an EventTypeId of 42, the message becomes "Event#42".
            // The same text fills both message arguments of the ACEvent.
            var message = acsEvent.DisplayText ?? $"Event#{acsEvent.EventTypeId}";

            var cardHolderIds = new List<string>();
            // A direct holder id takes priority, and the credential lookup runs only when that id
            // is empty but a credential id exists. The list therefore holds at most one id, and it
            // is empty when both ids are empty or the lookup yields no holder.
            if (!string.IsNullOrEmpty(acsEvent.CredentialHolderId))
            {
                cardHolderIds.Add(acsEvent.CredentialHolderId);
            }
            else if (!string.IsNullOrEmpty(acsEvent.CredentialId))
            {
                // This lookup goes through the client for each event mapped this way, and a null
                // result is handled below.
                var cred = context.Client.AcsCredentials.Get(acsEvent.CredentialId, null);
                if (cred != null && !string.IsNullOrEmpty(cred.CredentialHolderId))
                {
                    cardHolderIds.Add(cred.CredentialHolderId);
                }
            }

            var eventSource = new List<string>();
            // The source list stays empty for events without a device id, while DeviceId is still
            // passed on its own as the event's device argument.
            if (!string.IsNullOrEmpty(acsEvent.DeviceId))
            {
                eventSource.Add(acsEvent.DeviceId);
            }

            var milestoneProperties = GetProperties(acsEvent);

            // CreationTime is converted to a UTC DateTime for the platform event.
            return new ACEvent(
                acsEvent.Id,
                acsEvent.EventTypeId,
                acsEvent.DeviceId,
                acsEvent.CreationTime.UtcDateTime,
                message,
                message,
                cardHolderIds,
                eventSource,
                milestoneProperties);
        }

        /// <summary>
        /// Maps an SDK <see cref="EventType"/>s list of categories to a <see cref="string"/>[] of Milestone <see cref="EventCategory"/>.
        /// </summary>
        /// <param name="eventType">The SDK event type</param>
        /// <returns>A <see cref="EventCategory"/></returns>
        private static IEnumerable<string> GetEventCategories(EventType eventType)
        {
            // The set collapses duplicates, so AccessGranted and AccessGranted.DidNotEnter
            // together yield the granted built-in category only once.
            var milestoneCategories = new HashSet<string>();

            foreach (var category in eventType.Categories)
            {
                // Each SDK category is kept as is, so categories with no case below still reach
                // the platform unchanged.
                milestoneCategories.Add(category);
                switch (category)
                {
                    case "EventCategories.AccessGranted":
                    case "EventCategories.AccessGranted.DidNotEnter":
                        milestoneCategories.Add(ACBuiltInEventTypeCategories.CredentialHolderAccessGranted);
                        break;

                    case "EventCategories.AccessDenied":
                    case "EventCategories.AccessDenied.Blacklisted":
                    case "EventCategories.AccessDenied.UnknownCard":
                    case "EventCategories.AccessDenied.InvalidTimeModel":
                    case "EventCategories.AccessDenied.NotAuthorized":
                    case "EventCategories.AccessDenied.AccessRequestDenied":
                    case "EventCategories.AccessDenied.AccessRequestTimeout":
                    case "EventCategories.AccessDenied.ScreeningRequired":
                        milestoneCategories.Add(ACBuiltInEventTypeCategories.CredentialHolderAccessDenied);
                        break;

                    case "EventCategories.AccessRequest":
                        milestoneCategories.Add(ACBuiltInEventTypeCategories.AccessRequest);
                        break;

                    case "EventCategories.Warning":
                        milestoneCategories.Add(ACBuiltInEventTypeCategories.Warning);
                        break;

                    case "EventCategories.Alarm":
                    case "EventCategories.Alarm.DoorOpenUnauthorized":
                    case "EventCategories.Alarm.OpenTooLong":
                    case "EventCategories.Threat":
                        milestoneCategories.Add(ACBuiltInEventTypeCategories.Alarm);
                        break;

                    case "EventCategories.Maintenance":
                    case "EventCategories.DeviceStateChanged":
                        // Do no add, these are covered by states.
                        break;
                }
            }

            return milestoneCategories;
        }

        /// <summary>
        /// Maps an SDK access event to a collection of milestone properties
        /// </summary>
        /// <param name="acsEvent">The SDK access event</param>
        /// <returns>A <see cref="ACProperty"/></returns>
        private static IEnumerable<ACProperty> GetProperties(AcsEvent acsEvent)
        {
            // Map has already rejected null, so this guard only matters if the helper is called
            // from elsewhere.
            if (acsEvent == null)
            {
                return Enumerable.Empty<ACProperty>();
            }

            var properties = new List<ACProperty>();

            // An event created at 10:00:00 with no ExpirationTime expires at 10:00:33; an explicit
            // ExpirationTime replaces this default.
            var expirationTime = acsEvent.CreationTime.AddSeconds(33); // Magic number default from BIS
            if (acsEvent.ExpirationTime != null)
            {
                expirationTime = acsEvent.ExpirationTime.Value;
            }

            // This property is always present and is rendered in the machine's local time using
            // the culture's "G" pattern, which is the short date plus the long time.
            properties.Add(
                new ACProperty(
                    StringResources.EventMapperExpirationTimeField,
                    expirationTime.ToLocalTime().DateTime.ToString("G")));

            // The device name property is added only when the name is non-empty, so consumers
            // cannot rely on it being there.
            if (!string.IsNullOrEmpty(acsEvent.DeviceName))
            {
                properties.Add(new ACProperty(StringResources.EventMapperDeviceNameField, acsEvent.DeviceName));
            }

            return properties;
        }
    }
}
