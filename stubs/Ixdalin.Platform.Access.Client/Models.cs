// Stand-in for the maker's client library Ixdalin.Platform.Access.Client (not to be had here):
// the models that the Access Management Server (AMS) answers with.
using System;
using System.Collections.Generic;

namespace Ixdalin.Platform.Access.Client.Models
{
    public class Device
    {
        public Device(string parentId, string deviceTypeId, IReadOnlyList<string> labels, string id, string name, string description)
        {
            ParentId = parentId;
            DeviceTypeId = deviceTypeId;
            Labels = labels;
            Id = id;
            Name = name;
            Description = description;
        }

        public string ParentId { get; set; }
        public string DeviceTypeId { get; }
        public IReadOnlyList<string> Labels { get; }
        public string Id { get; }
        public string Name { get; }
        public string Description { get; }
    }

    public class DeviceType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DeviceFamily { get; set; }
        public List<string> StateTypeIds { get; set; } = new List<string>();
        public List<string> EventTypeIds { get; set; } = new List<string>();
        public List<string> CommandTypeIds { get; set; } = new List<string>();
    }

    public class EventType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<string> Categories { get; set; } = new List<string>();
    }

    public class AcsEvent
    {
        public string Id { get; set; }
        public string EventTypeId { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public DateTimeOffset CreationTime { get; set; }
        public DateTimeOffset? ExpirationTime { get; set; }
        public string DisplayText { get; set; }
        public string CredentialHolderId { get; set; }
        public string CredentialId { get; set; }
    }

    public class StateType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<StateValueType> StateValueTypes { get; set; } = new List<StateValueType>();
    }

    public class StateValueType
    {
        public string StateTypeId { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public List<string> Categories { get; set; } = new List<string>();
    }

    /// <summary>
    /// The current value of one state type of one device.
    /// </summary>
    public class State
    {
        public string SourceId { get; set; }
        public string TypeId { get; set; }
        public string Value { get; set; }
    }

    public class CommandType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<string> Categories { get; set; } = new List<string>();
        public string RequiredPermissionName { get; set; }
    }

    public class CommandResult
    {
        public bool Success { get; set; }
        public CommandError Error { get; set; }
    }

    public class CommandError
    {
        public string Message { get; set; }
    }

    public class CredentialHolder
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string PersonType { get; set; }
    }

    public class CredentialHolderPhoto
    {
        public byte[] Image { get; set; }
    }

    public class CredentialHolderQueryResult
    {
        public List<CredentialHolder> CredentialHolders { get; set; } = new List<CredentialHolder>();
    }

    public class AcsCredential
    {
        public string Id { get; set; }
        public string CredentialHolderId { get; set; }
    }
}
