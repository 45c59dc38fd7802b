using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.AccessControl;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;
using VideoOS.Platform.AccessControl.TypeCategories;
using Ixdalin.Access.XProtect.Plugin.Constants;
using Ixdalin.Access.XProtect.Plugin.Extensions;
using Models = Ixdalin.Platform.Access.Client.Models;

namespace Ixdalin.Access.XProtect.Plugin.Configuration.Mappers
{
    /// <summary>
    /// Maps device types and device instances, resolving referenced types through the type cache.
    /// Ids the cache does not know are logged and skipped instead of failing the whole mapping.
    /// </summary>
    public class DeviceEntityMapper : IDeviceEntityMapper
    {
        private readonly Services.IAccessEntityTypeCache _cache;
        public DeviceEntityMapper(Services.IAccessEntityTypeCache cache)
        {
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        public ACOperationableType Map(Models.DeviceType source, AccessApiContext context)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (context == null) throw new ArgumentNullException(nameof(context));
            
            var supportedStates = new List<string>();

            // Each state type expands to all of its state values, converted to Milestone ids, so
            // one state type can add several supported states.
            foreach (var stateTypeId in source.StateTypeIds)
            {
                var type = _cache.GetStateType(stateTypeId);

                if (type == null)
                {
                    ACUtil.Log(false, LogLocation.ConfigurationManager, $"State type '{stateTypeId}' skipped");
                    continue;
                }

                supportedStates.AddRange(type.StateValueTypes.Select(e => e.GetMilestoneStateTypeId()));
            }

            var supportedEvents = new List<string>();
            foreach (var eventTypeId in source.EventTypeIds)
            {
                var type = _cache.GetEventType(eventTypeId);

                if (type == null)
                {
                    ACUtil.Log(false, LogLocation.ConfigurationManager, $"Event type '{eventTypeId}' skipped");
                    continue;
                }

                supportedEvents.Add(type.Id);
            }

            var supportedCommands = new List<string>();
            foreach (var commandTypeId in source.CommandTypeIds)
            {
                var type = _cache.GetCommandType(commandTypeId);

                if (type == null)
                {
                    ACUtil.Log(false, LogLocation.ConfigurationManager, $"Command type '{commandTypeId}' skipped");
                    continue;
                }

                supportedCommands.Add(type.Id);
            }

            // Only the access server family becomes a server type. Every other family, including
            // unknown ones, falls through to a unit type.
            switch (source.DeviceFamily)
            {
                case "DeviceFamilies.AccessServer":

                    // These are appended after the cache lookups, so online and offline events
                    // need no entry in the cache.
                    supportedEvents.Add(EventTypeConstants.OnlineEventTypeId);
                    supportedEvents.Add(EventTypeConstants.OfflineEventTypeId);
                    
                    return new ACServerType(source.Id,
                        source.Name,
                        GetDeviceIconKey(source),
                        Enumerable.Empty<ACProperty>(),
                        GetDeviceCategories(source),
                        supportedStates,
                        supportedCommands,
                        supportedEvents);

                case "DeviceFamilies.MainAccessController":
                case "DeviceFamilies.AccessController":
                case "DeviceFamilies.Entrance":
                case "DeviceFamilies.Reader":
                case "DeviceFamilies.Door":
                case "DeviceFamilies.DigitalInput":
                case "DeviceFamilies.DigitalOutput":
                default:
                    return new ACUnitType(source.Id,
                        source.Name,
                        GetDeviceIconKey(source),
                        Enumerable.Empty<ACProperty>(),
                        GetDeviceCategories(source),
                        supportedStates,
                        supportedCommands,
                        supportedEvents);
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when the devices do not contain exactly one access
        /// server, so callers must check for null.
        /// </summary>
        public IReadOnlyList<ACOperationableInstance> Map(IReadOnlyList<Models.Device> source, AccessApiContext context)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (context == null) throw new ArgumentNullException(nameof(context));

            // Transform devices so that all unit device have valid reference to their parent

            List<Models.Device> devices = source.ToList();
            // The list is a copy so that virtual doors can be appended, but the Device objects are
            // shared. Reparented readers therefore also change in the caller's objects.
            ProcessDevices(devices);

            var types = _cache.GetAllDeviceTypes();
            // The server instance's type id is the first access-server type in the cache, falling
            // back to "DMS" when there is none or the cache returns null.
            var serverDeviceTypeId = types?.FirstOrDefault(e => e.DeviceFamily == "DeviceFamilies.AccessServer")?.Id ?? "DMS";
            // Detection relies on the cached type family, so a device whose type is not cached is
            // never counted as the server.
            var singleServerDevices = devices
                .Where(e => _cache.GetDeviceType(e.DeviceTypeId)?.DeviceFamily == "DeviceFamilies.AccessServer").ToList();

            Models.Device singleServerDevice;
            if (singleServerDevices.Count != 1)
            {
                string errorMessage = singleServerDevices.Count == 0
                    ? "Failed to find DMS device"
                    : "More than one DMS found";

                ACUtil.Log(true, LogLocation.ConfigurationManager, errorMessage);
                return null;
            }
            else
            {
                singleServerDevice = singleServerDevices[0];
            }

            var mappedDevices = new List<ACOperationableInstance>();

            foreach (var device in devices)
            {
                // Skipping a device leaves any children still pointing at its id as their parent.
                var deviceType = _cache.GetDeviceType(device.DeviceTypeId);

                if (deviceType == null)
                {
                    ACUtil.Log(false, LogLocation.ConfigurationManager, $"Device '{device.Id}' of unknown type '{device.DeviceTypeId}' skipped");
                    continue;
                }

                // Every mapped instance carries its family under DeviceFamilyKey.
                var properties = new List<ACProperty>
                {
                    new ACProperty(DeviceConstants.DeviceFamilyKey, deviceType.DeviceFamily)
                };

                if (deviceType.DeviceFamily == "DeviceFamilies.AccessServer")
                {
                    // Turn root device to ACServer
                    mappedDevices.Add(new ACServer(device.Id,
                        device.Name,
                        GetDeviceIconKey(deviceType),
                        properties,
                        serverDeviceTypeId));
                }
                else
                {
                    string parentId = device.ParentId;

                    // Units directly under the single server get an empty parent and so sit at the
                    // top level. Any other parent id, including one not in the list, passes
                    // through unchanged.
                    if (parentId == singleServerDevice.Id)
                    {
                        // There is no alternative to having empty parent
                        parentId = string.Empty;
                    }

                    mappedDevices.Add(new ACUnit(device.Id,
                        device.Name,
                        GetDeviceIconKey(deviceType),
                        properties,
                        device.DeviceTypeId,
                        parentId));
                }
            }

            return mappedDevices;
        }

        #region Device transformation

        /// <summary>
        /// For example, entrance id "E1" gives VirtualDoorIdPrefix + "_E1".
        /// </summary>
        private static string GetVirtualDoorId(Models.Device entrance)
        {
            return DeviceConstants.VirtualDoorIdPrefix + "_" + entrance.Id;
        }

        #endregion

        #region Device info

        /// <summary>
        /// Only readers (access point) and doors (door) get a built-in category. Every other family
        /// gets none.
        /// </summary>
        private static IEnumerable<string> GetDeviceCategories(Models.DeviceType deviceType)
        {
            var categories = new List<string>();

            switch (deviceType.DeviceFamily)
            {
                case "DeviceFamilies.Reader":
                    categories.Add(ACBuiltInUnitTypeCategories.AccessPoint);
                    break;
                case "DeviceFamilies.Door":
                    categories.Add(ACBuiltInUnitTypeCategories.Door);
                    break;
            }

            return categories;
        }

        /// <summary>
        /// Unknown families get the None icon. "LCK" is matched on its own and shares the
        /// Controller icon.
        /// </summary>
        private static string GetDeviceIconKey(Models.DeviceType deviceType)
        {
            switch (deviceType.DeviceFamily)
            {
                case "DeviceFamilies.AccessServer":
                    return ACBuiltInIconKeys.Server;
                case "DeviceFamilies.MainAccessController":
                case "DeviceFamilies.AccessController":
                case "DeviceFamilies.Entrance":
                case "DeviceFamilies.DigitalInput":
                case "DeviceFamilies.DigitalOutput":
                    return ACBuiltInIconKeys.Controller;
                case "DeviceFamilies.Reader":
                    return ACBuiltInIconKeys.AccessPoint;
                case "DeviceFamilies.Door":
                    return ACBuiltInIconKeys.Door;
                case "LCK":
                    return ACBuiltInIconKeys.Controller;
            }

            return ACBuiltInIconKeys.None;
        }

        #endregion

        #region Building hierarchy

        private class Node
        {
            public Node(Models.Device device)
            {
                Device = device;
                Children = new List<Node>();
            }

            public Models.Device Device { get; }

            public List<Node> Children { get; }
        }

        /// <summary>
        /// Returns every node, not only roots. A child is linked only when its ParentId is
        /// non-empty and present in the list. Duplicate or null device ids make ToDictionary throw.
        /// </summary>
        private static IEnumerable<Node> BuildHierarchy(IList<Models.Device> devices)
        {
            // Build hierarchy that is easy to work with
            Dictionary<string, Node> nodeHierarchyLookup = devices.ToDictionary(device => device.Id, device => new Node(device));

            foreach (Models.Device device in devices)
            {
                if (!string.IsNullOrEmpty(device.ParentId) && nodeHierarchyLookup.ContainsKey(device.ParentId))
                {
                    nodeHierarchyLookup[device.ParentId].Children.Add(nodeHierarchyLookup[device.Id]);
                }
            }

            return nodeHierarchyLookup.Values.ToList();
        }
        #endregion

        #region Entrance specific device transformation

        /// <summary>
        /// Each entrance ends up with a door child, and all of the entrance's reader children are
        /// reparented to it. Only the first door child is used when several exist.
        /// </summary>
        private void ProcessDevices(IList<Models.Device> devices)
        {
            IEnumerable<Node> nodes = BuildHierarchy(devices);
            IEnumerable<Node> entrances = nodes.Where(e => _cache.GetDeviceType(e.Device.DeviceTypeId)?.DeviceFamily == "DeviceFamilies.Entrance");

            foreach (var entrance in entrances)
            {
                Node door = entrance.Children.FirstOrDefault(e => _cache.GetDeviceType(e.Device.DeviceTypeId)?.DeviceFamily == "DeviceFamilies.Door");

                if (door == null)
                {
                    // HW is not configured for virtual door
                    // create one and move readers to this virtual door

                    Models.Device virtualDoor = new Models.Device(entrance.Device.Id,
                        "NORMDOOR",
                        new List<string>(),
                        GetVirtualDoorId(entrance.Device),
                        "Virtual Door for entrance " + entrance.Device.Name,
                        null);

                    // Create virtual door
                    door = new Node(virtualDoor);
                    // The virtual door is added to the device list so it is mapped with the real
                    // devices. Its "NORMDOOR" type must be in the cache, or the mapping loop skips
                    // it and the readers point at a parent that was never mapped.
                    entrance.Children.Add(door);
                    devices.Add(virtualDoor);
                }

                // Always move all readers to the door
                foreach (Node reader in entrance.Children.Where(e => _cache.GetDeviceType(e.Device.DeviceTypeId)?.DeviceFamily == "DeviceFamilies.Reader"))
                {
                    // Readers are moved even when a real door already exists.
                    reader.Device.ParentId = door.Device.Id;
                }
            }
        }
        #endregion
    }
}
