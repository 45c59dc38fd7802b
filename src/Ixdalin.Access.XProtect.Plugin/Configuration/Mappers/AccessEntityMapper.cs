/*
 * Gathers five specialised mappers behind one object, so callers can hold a single reference for
 * turning access client models into access-control element types. Each Map overload is picked by
 * the compile-time type of its source argument. It passes the source and context unchanged to the
 * mapper for that kind of entity and returns that mapper's result as is. The only state is the
 * five injected mappers, which are fixed once the object is built.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;

using Models = Ixdalin.Platform.Access.Client.Models;

namespace Ixdalin.Access.XProtect.Plugin.Configuration.Mappers
{
    /// <summary>
    /// Besides the combined interface, the class implements each entity-specific interface itself,
    /// so the same instance can be passed wherever any one of them is expected.
    /// </summary>
    public class AccessEntityMapper : IAccessEntityMapper, IEventEntityMapper, IStateEntityMapper, ICommandEntityMapper, IDeviceEntityMapper, ICredentialHolderMapper
    {
        private readonly IEventEntityMapper _eventMapper;
        private readonly IStateEntityMapper _stateMapper;
        private readonly ICommandEntityMapper _commandMapper;
        private readonly IDeviceEntityMapper _deviceMapper;
        private readonly ICredentialHolderMapper _personMapper;
        
        /// <summary>
        /// Every dependency is checked here, so a missing mapper fails at construction with an
        /// ArgumentNullException naming the parameter instead of a NullReferenceException on the
        /// first Map call.
        /// </summary>
        public AccessEntityMapper(IEventEntityMapper eventMapper, IStateEntityMapper stateMapper, ICommandEntityMapper commandMapper, IDeviceEntityMapper deviceMapper, ICredentialHolderMapper personMapper)
        {
            _eventMapper = eventMapper ?? throw new ArgumentNullException(nameof(eventMapper));
            _stateMapper = stateMapper ?? throw new ArgumentNullException(nameof(stateMapper));
            _commandMapper = commandMapper ?? throw new ArgumentNullException(nameof(commandMapper));
            _deviceMapper = deviceMapper ?? throw new ArgumentNullException(nameof(deviceMapper));
            _personMapper = personMapper ?? throw new ArgumentNullException(nameof(personMapper));
        }
        
        public ACEventType Map(Models.EventType source, AccessApiContext context)
        {
            return _eventMapper.Map(source, context);
        }

        public ACEvent Map(Models.AcsEvent source, AccessApiContext context)
        {
            return _eventMapper.Map(source, context);
        }

        public ACStateType Map(Models.StateValueType source, AccessApiContext context)
        {
            return _stateMapper.Map(source, context);
        }

        public ACState Map(DeviceState source, AccessApiContext context)
        {
            return _stateMapper.Map(source, context);
        }

        /// <summary>
        /// Unlike the other overloads, the command context carries an int parameter; it is passed
        /// through untouched and only the command mapper gives it meaning.
        /// </summary>
        public ACCommandType Map(Models.CommandType source, AccessApiContext<int> context)
        {
            return _commandMapper.Map(source, context);
        }

        public ACOperationableType Map(Models.DeviceType source, AccessApiContext context)
        {
            return _deviceMapper.Map(source, context);
        }

        /// <summary>
        /// Devices are mapped as a whole list in one call to the device mapper rather than item by
        /// item here.
        /// </summary>
        public IReadOnlyList<ACOperationableInstance> Map(IReadOnlyList<Models.Device> source, AccessApiContext context)
        {
            return _deviceMapper.Map(source, context);
        }

        public ACCredentialHolder Map(Models.CredentialHolder source, AccessApiContext context)
        {
            return _personMapper.Map(source, context);
        }

        /// <summary>
        /// Search results come from the same credential holder mapper instance as the full Map.
        /// </summary>
        public ACCredentialHolderSearchResult MapSearchResult(Models.CredentialHolder source, AccessApiContext context)
        {
            return _personMapper.MapSearchResult(source, context);
        }
    }
}
