// Stand-in for XProtect's access-control plug-in API (the host program, XProtect's Event Server, is not rebuilt):
// the configuration elements, events and states.
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.AccessControl.Plugin;

namespace VideoOS.Platform.AccessControl.Elements
{
    /// <summary>
    /// An element of a configuration.
    /// </summary>
    public abstract class ACElement
    {
        protected ACElement(string id, string name, string iconKey, IEnumerable<ACProperty> properties)
        {
            Id = id;
            Name = name;
            IconKey = iconKey;
            Properties = properties.ToList();
        }

        public string Id { get; }
        public string Name { get; }
        public string IconKey { get; }
        public IReadOnlyList<ACProperty> Properties { get; }
    }

    /// <summary>
    /// A type of element, event, state or command, with its categories.
    /// </summary>
    public abstract class ACTypeElement : ACElement
    {
        protected ACTypeElement(string id, string name, string iconKey, IEnumerable<ACProperty> properties, IEnumerable<string> categories)
            : base(id, name, iconKey, properties)
        {
            Categories = categories.ToList();
        }

        public IReadOnlyList<string> Categories { get; }
    }

    public class ACEventType : ACTypeElement
    {
        public ACEventType(string id, string name, string iconKey, IEnumerable<ACProperty> properties, IEnumerable<string> categories)
            : base(id, name, iconKey, properties, categories)
        {
        }
    }

    public class ACStateType : ACTypeElement
    {
        public ACStateType(string id, string name, string iconKey, IEnumerable<ACProperty> properties, IEnumerable<string> categories)
            : base(id, name, iconKey, properties, categories)
        {
        }
    }

    public class ACCommandType : ACTypeElement
    {
        public ACCommandType(string id, string name, string iconKey, IEnumerable<ACProperty> properties, IEnumerable<string> categories, int order)
            : base(id, name, iconKey, properties, categories)
        {
            Order = order;
        }

        public int Order { get; }
    }

    /// <summary>
    /// A type of server or unit, with the states, commands and events it supports.
    /// </summary>
    public abstract class ACOperationableType : ACTypeElement
    {
        protected ACOperationableType(string id, string name, string iconKey, IEnumerable<ACProperty> properties, IEnumerable<string> categories,
            IEnumerable<string> stateTypeIds, IEnumerable<string> commandTypeIds, IEnumerable<string> eventTypeIds)
            : base(id, name, iconKey, properties, categories)
        {
            StateTypeIds = stateTypeIds.ToList();
            CommandTypeIds = commandTypeIds.ToList();
            EventTypeIds = eventTypeIds.ToList();
        }

        public IReadOnlyList<string> StateTypeIds { get; }
        public IReadOnlyList<string> CommandTypeIds { get; }
        public IReadOnlyList<string> EventTypeIds { get; }
    }

    public class ACServerType : ACOperationableType
    {
        public ACServerType(string id, string name, string iconKey, IEnumerable<ACProperty> properties, IEnumerable<string> categories,
            IEnumerable<string> stateTypeIds, IEnumerable<string> commandTypeIds, IEnumerable<string> eventTypeIds)
            : base(id, name, iconKey, properties, categories, stateTypeIds, commandTypeIds, eventTypeIds)
        {
        }
    }

    public class ACUnitType : ACOperationableType
    {
        public ACUnitType(string id, string name, string iconKey, IEnumerable<ACProperty> properties, IEnumerable<string> categories,
            IEnumerable<string> stateTypeIds, IEnumerable<string> commandTypeIds, IEnumerable<string> eventTypeIds)
            : base(id, name, iconKey, properties, categories, stateTypeIds, commandTypeIds, eventTypeIds)
        {
        }
    }

    /// <summary>
    /// A server or unit of the configuration.
    /// </summary>
    public abstract class ACOperationableInstance : ACElement
    {
        protected ACOperationableInstance(string id, string name, string iconKey, IEnumerable<ACProperty> properties, string typeId)
            : base(id, name, iconKey, properties)
        {
            TypeId = typeId;
        }

        public string TypeId { get; }
    }

    public class ACServer : ACOperationableInstance
    {
        public ACServer(string id, string name, string iconKey, IEnumerable<ACProperty> properties, string typeId)
            : base(id, name, iconKey, properties, typeId)
        {
        }
    }

    public class ACUnit : ACOperationableInstance
    {
        public ACUnit(string id, string name, string iconKey, IEnumerable<ACProperty> properties, string typeId, string parentId)
            : base(id, name, iconKey, properties, typeId)
        {
            ParentId = parentId;
        }

        public string ParentId { get; }
    }

    public class ACEvent
    {
        public ACEvent(string id, string eventTypeId, string sourceId, DateTime timestamp, string message, string details,
            IEnumerable<string> credentialHolderIds, IEnumerable<string> relatedSourceIds, IEnumerable<ACProperty> properties)
        {
            Id = id;
            EventTypeId = eventTypeId;
            SourceId = sourceId;
            Timestamp = timestamp;
            Message = message;
            Details = details;
            CredentialHolderIds = credentialHolderIds.ToList();
            RelatedSourceIds = relatedSourceIds.ToList();
            Properties = properties.ToList();
        }

        public string Id { get; }
        public string EventTypeId { get; }
        public string SourceId { get; }
        public DateTime Timestamp { get; }
        public string Message { get; }
        public string Details { get; }
        public IReadOnlyList<string> CredentialHolderIds { get; }
        public IReadOnlyList<string> RelatedSourceIds { get; }
        public IReadOnlyList<ACProperty> Properties { get; }
    }

    public class ACState
    {
        public ACState(string sourceId, IEnumerable<string> stateTypeIds, string iconKey, IEnumerable<ACProperty> properties)
        {
            SourceId = sourceId;
            StateTypeIds = stateTypeIds.ToList();
            IconKey = iconKey;
            Properties = properties.ToList();
        }

        public string SourceId { get; }
        public IReadOnlyList<string> StateTypeIds { get; }
        public string IconKey { get; }
        public IReadOnlyList<ACProperty> Properties { get; }
    }
}
