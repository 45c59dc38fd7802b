/*
 * Converts SDK state value types and device state snapshots into the platform's ACStateType and
 * ACState objects. Map(StateValueType) builds a type from its Milestone id, an icon chosen without
 * a device family, and categories from GetStateCategories. Map(DeviceState) resolves each raw
 * state through the IAccessEntityTypeCache, first the state type by TypeId and then the value type
 * by Value, and logs and skips any it cannot resolve. It then collects the resolved ids, picks one
 * icon, and adds connection messages for the access server family. GetStateIconKey and
 * GetStateCategories are pure lookups over category strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Access.XProtect.Plugin.Constants;
using Ixdalin.Access.XProtect.Plugin.Extensions;
using Ixdalin.Access.XProtect.Plugin.Resources;
using Ixdalin.Access.XProtect.Plugin.Services;
using Ixdalin.Platform.Access.Client.Models;
using VideoOS.Platform.AccessControl;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;
using VideoOS.Platform.AccessControl.TypeCategories;

namespace Ixdalin.Access.XProtect.Plugin.Configuration.Mappers
{
    /// <summary>
    /// Maps SDK state entities to Milestone state entities.
    /// </summary>
    public class StateEntityMapper : IStateEntityMapper
    {
        /// <summary>
        /// This cache is the only source of state type definitions that Map(DeviceState) uses to
        /// resolve raw states, and it is required to be non-null.
        /// </summary>
        private readonly IAccessEntityTypeCache _cache;

        /// <summary>
        /// Initializes a new instance of the <see cref="StateEntityMapper"/> class.
        /// </summary>
        /// <param name="cache">An <see cref="IAccessEntityTypeCache"/></param>
        public StateEntityMapper(IAccessEntityTypeCache cache)
        {
            this._cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        /// <summary>
        /// Maps a <see cref="StateValue"/> to a milestone state type.
        /// </summary>
        /// <param name="source">An <see cref="StateValue"/>.</param>
        /// <param name="context">An <see cref="AccessApiContext"/>.</param>
        /// <returns>An <see cref="ACStateType"/> instance.</returns>
        public ACStateType Map(StateValueType source, AccessApiContext context)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (context == null)
            {

                throw new ArgumentNullException(nameof(context));
            }

            // A null device family skips the reader and connection-family rules, so a
            // ConnectionOnline value type gets the None icon here.
            return new ACStateType(
                source.GetMilestoneStateTypeId(),
                source.Name,
                GetStateIconKey(source, null),
                Enumerable.Empty<ACProperty>(),
                GetStateCategories(source));
        }

        /// <summary>
        /// Maps a <see cref="DeviceState"/> to a Milestone state.
        /// </summary>
        /// <param name="source">An <see cref="StateValue"/>.</param>
        /// <param name="context">An <see cref="AccessApiContext"/>.</param>
        /// <returns>An <see cref="ACState"/> instance.</returns>
        public ACState Map(DeviceState source, AccessApiContext context)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var properties = new List<ACProperty>();
            string iconKey = null;
            var stateTypeIds = new List<string>();
            foreach (var state in source.States)
            {
                var stateType = _cache.GetStateType(state.TypeId);
                if (stateType == null)
                {
                    ACUtil.Log(true, LogLocation.ConfigurationManager, $"Device {state.SourceId} has an unknown state type: {state.TypeId}");
                    continue;
                }

                // The value type is matched by Id equality with the raw value, and if several
                // share an id the first one wins.
                var valueType = stateType.StateValueTypes.FirstOrDefault(e => e.Id.Equals(state.Value));
                if (valueType == null)
                {
                    ACUtil.Log(true, LogLocation.ConfigurationManager, $"Device {state.SourceId} has an unknown state value: {state.Value}");
                    continue;
                }

                // This yields the same id that Map(StateValueType) gives this value type, so the
                // state points at a registered ACStateType.
                var stateTypeId = valueType.GetMilestoneStateTypeId();
                stateTypeIds.Add(stateTypeId);

                // only set an icon if one of the states set provides one is not "None"
                if (iconKey == null || iconKey == ACBuiltInIconKeys.None)
                {
                    // Once a state yields an icon other than None, later states cannot replace it.
                    // With states yielding None, DoorOpen and then DoorClosed, the result is
                    // DoorOpen.
                    iconKey = GetStateIconKey(valueType, source.DeviceFamily);
                }

                // For the access server, each online or offline value adds its own
                // ServerStatusConnectionMessage property, one per matching state.
                if (source.DeviceFamily == "DeviceFamilies.AccessServer")
                {
                    if (valueType.IsOnlineState())
                    {
                        properties.Add(
                            new ACProperty(
                                ACBuiltInStateProperties.ServerStatusConnectionMessage,
                                StringResources.StateManagerAmsOnline));
                    }

                    if (valueType.IsOfflineState())
                    {
                        properties.Add(
                            new ACProperty(
                                ACBuiltInStateProperties.ServerStatusConnectionMessage,
                                StringResources.StateManagerAmsOffline));
                    }
                }
            }

            // The method returns null instead of an empty state when nothing resolved, which
            // includes an empty States list, so callers must handle null.
            return stateTypeIds.Count > 0
                ? new ACState(source.DeviceId, stateTypeIds, iconKey, properties)
                : null;
        }

        /// <summary>
        /// The reader family overrides every other rule. Otherwise the first category that hits a
        /// case decides the icon, categories with no case are skipped, and the result is None when
        /// Categories is null or nothing matches.
        /// </summary>
        private static string GetStateIconKey(StateValueType stateValueType, string deviceFamily)
        {
            // A reader whose value type has DoorStateOpen still gets the AccessPoint icon.
            if (deviceFamily != null && deviceFamily == "DeviceFamilies.Reader")
            {
                return ACBuiltInIconKeys.AccessPoint;
            }

            if (stateValueType.Categories == null)
            {
                return ACBuiltInIconKeys.None;
            }

            foreach (var category in stateValueType.Categories)
            {
                switch (category)
                {
                    // The connection cases return at once even for families they do not cover. For
                    // example, [ConnectionOnline, DoorStateOpen] on a door gives None, not
                    // DoorOpen, because later categories are never examined.
                    case "StateValueTypeCategories.ConnectionOnline":
                        if (deviceFamily == "DeviceFamilies.AccessServer")
                        {
                            return ACBuiltInIconKeys.ServerConnected;
                        }

                        // Controller-like families, including "LCK", share the controller
                        // connected icon.
                        if (deviceFamily == "DeviceFamilies.MainAccessController" ||
                            deviceFamily == "DeviceFamilies.AccessController" ||
                            deviceFamily == "LCK")
                        {
                            return ACBuiltInIconKeys.ControllerConnected;
                        }

                        return ACBuiltInIconKeys.None;

                    case "StateValueTypeCategories.ConnectionOffline":
                        if (deviceFamily == "DeviceFamilies.AccessServer")
                        {
                            return ACBuiltInIconKeys.ServerDisconnected;
                        }

                        if (deviceFamily == "DeviceFamilies.MainAccessController" ||
                            deviceFamily == "DeviceFamilies.AccessController" ||
                            deviceFamily == "LCK")
                        {
                            return ACBuiltInIconKeys.ControllerDisconnected;
                        }

                        return ACBuiltInIconKeys.None;

                    case "StateValueTypeCategories.DoorStateUnknown":
                        return ACBuiltInIconKeys.DoorUnknown;

                    case "StateValueTypeCategories.DoorStateOpen":
                        return ACBuiltInIconKeys.DoorOpen;

                    case "StateValueTypeCategories.DoorStateClosed":
                        return ACBuiltInIconKeys.DoorClosed;

                    case "StateValueTypeCategories.DoorStateLocked":
                        return ACBuiltInIconKeys.DoorClosedLocked;

                    case "StateValueTypeCategories.DoorStateUnlocked":
                        return ACBuiltInIconKeys.DoorOpenUnlocked;

                    case "StateValueTypeCategories.Alarm":
                        return ACBuiltInIconKeys.DoorError;

                    // Digital inputs and outputs reuse the controller icons: connected when set
                    // and disconnected when not set.
                    case "StateValueTypeCategories.DigitalInputSet":
                    case "StateValueTypeCategories.DigitalOutputSet":
                        return ACBuiltInIconKeys.ControllerConnected;

                    case "StateValueTypeCategories.DigitalInputNotSet":
                    case "StateValueTypeCategories.DigitalOutputNotSet":
                        return ACBuiltInIconKeys.ControllerDisconnected;

                    default:
                        continue;
                }
            }

            return ACBuiltInIconKeys.None;
        }

        /// <summary>
        /// Maps a <see cref="StateValueType"/>s list of state categories to a collection of <see cref="string"/> of Milestone <see cref="ACStateTypeCategory"/>.
        /// </summary>
        /// <param name="stateValueType">The SDK <see cref="StateValueType"/></param>
        /// <returns>A <see cref="ACStateTypeCategory"/></returns>
        private static IEnumerable<string> GetStateCategories(StateValueType stateValueType)
        {
            // A list keeps the order, so each SDK category is followed directly by its built-in
            // counterpart, if any. Duplicates appear only if the SDK list itself repeats a
            // category.
            var milestoneCategories = new List<string>();

            // Null categories produce an empty list, never null.
            if (stateValueType.Categories == null)
            {
                return milestoneCategories;
            }

            foreach (var category in stateValueType.Categories)
            {
                // Each SDK category passes through unchanged. DoorStateUnknown and the digital
                // input and output categories have no built-in counterpart, so they appear only in
                // this raw form.
                milestoneCategories.Add(category);


                switch (category)
                {
                    case "StateValueTypeCategories.ConnectionOnline":
                        milestoneCategories.Add(ACBuiltInStateTypeCategories.ServerStatusConnectionConnected);
                        break;

                    case "StateValueTypeCategories.ConnectionOffline":
                        milestoneCategories.Add(ACBuiltInStateTypeCategories.ServerStatusConnectionNotConnected);
                        break;

                    // An alarm value maps to the built-in Warning state category, while its icon
                    // is DoorError.
                    case "StateValueTypeCategories.Alarm":
                        milestoneCategories.Add(ACBuiltInStateTypeCategories.Warning);
                        break;

                    case "StateValueTypeCategories.DoorStateClosed":
                        milestoneCategories.Add(ACBuiltInStateTypeCategories.DoorStateClosed);
                        break;

                    case "StateValueTypeCategories.DoorStateLocked":
                        milestoneCategories.Add(ACBuiltInStateTypeCategories.DoorStateLocked);
                        break;

                    case "StateValueTypeCategories.DoorStateOpen":
                        milestoneCategories.Add(ACBuiltInStateTypeCategories.DoorStateOpen);
                        break;

                    case "StateValueTypeCategories.DoorStateUnlocked":
                        milestoneCategories.Add(ACBuiltInStateTypeCategories.DoorStateUnlocked);
                        break;
                }
            }

            return milestoneCategories;
        }
    }
}
