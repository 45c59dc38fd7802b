// Stand-in for the Access Management Server (AMS), which commands door controllers and is not rebuilt: a plain
// in-memory server that holds a world loaded from JSON and is reachable at its discovery URI within this process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Web;
using Ixdalin.Platform.Access.Client.Models;
using Newtonsoft.Json;

namespace Ixdalin.Platform.Access.Client
{
    /// <summary>
    /// An in-memory Access Management Server: its world, its running state and its open streams.
    /// </summary>
    public class AmsServer
    {
        private static readonly Dictionary<Uri, AmsServer> Running = new Dictionary<Uri, AmsServer>();

        private readonly object _syncObject = new object();
        private readonly List<IAmsStream> _streams = new List<IAmsStream>();

        public string DiscoveryUri { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public List<string> Permissions { get; set; } = new List<string>();
        public List<DeviceType> DeviceTypes { get; set; } = new List<DeviceType>();
        public List<Device> Devices { get; set; } = new List<Device>();
        public List<EventType> EventTypes { get; set; } = new List<EventType>();
        public List<StateType> StateTypes { get; set; } = new List<StateType>();
        public List<CommandType> CommandTypes { get; set; } = new List<CommandType>();
        public List<CredentialHolder> CredentialHolders { get; set; } = new List<CredentialHolder>();
        public Dictionary<string, byte[]> Photos { get; set; } = new Dictionary<string, byte[]>();
        public List<AcsCredential> Credentials { get; set; } = new List<AcsCredential>();
        public List<State> States { get; set; } = new List<State>();

        /// <summary>
        /// Loads a world from a JSON file; each state value type learns its state type.
        /// </summary>
        public static AmsServer Load(string path)
        {
            var server = JsonConvert.DeserializeObject<AmsServer>(File.ReadAllText(path));
            foreach (var stateType in server.StateTypes)
            {
                stateType.StateValueTypes.ForEach(e => e.StateTypeId = stateType.Id);
            }

            return server;
        }

        /// <summary>
        /// Makes the server reachable at its discovery URI.
        /// </summary>
        public void Start()
        {
            lock (Running)
            {
                Running[new Uri(DiscoveryUri)] = this;
            }
        }

        /// <summary>
        /// Makes the server unreachable; every open stream closes with a <see cref="WebSocketException"/>.
        /// </summary>
        public void Stop()
        {
            lock (Running)
            {
                Running.Remove(new Uri(DiscoveryUri));
            }

            foreach (var stream in TakeStreams(e => true))
            {
                stream.OnClosed(new WebSocketException(WebSocketError.ConnectionClosedPrematurely, "The Access Management Server closed the connection"));
            }
        }

        /// <summary>
        /// Raises an event at a device and delivers it to every open event stream.
        /// </summary>
        public AcsEvent RaiseEvent(string eventTypeId, string deviceId, string credentialId = null)
        {
            var eventType = EventTypes.FirstOrDefault(e => e.Id == eventTypeId);
            var device = Devices.FirstOrDefault(e => e.Id == deviceId);
            var acsEvent = new AcsEvent
            {
                Id = Guid.NewGuid().ToString(),
                EventTypeId = eventTypeId,
                DeviceId = deviceId,
                DeviceName = device?.Name,
                CreationTime = DateTimeOffset.UtcNow,
                DisplayText = $"{eventType?.Name ?? eventTypeId} at {device?.Name ?? deviceId}",
                CredentialId = credentialId
            };
            Deliver(acsEvent);
            return acsEvent;
        }

        /// <summary>
        /// Sets the current value of a state type of a device and delivers it to every open state stream.
        /// </summary>
        public void SetState(string deviceId, string stateTypeId, string value)
        {
            var state = new State { SourceId = deviceId, TypeId = stateTypeId, Value = value };
            lock (_syncObject)
            {
                States.RemoveAll(e => e.SourceId == deviceId && e.TypeId == stateTypeId);
                States.Add(state);
            }

            Deliver(state);
        }

        internal static AmsServer Find(Uri uri)
        {
            lock (Running)
            {
                Running.TryGetValue(uri, out var server);
                return server;
            }
        }

        internal void Authorize(string clientId, string clientSecret)
        {
            if (clientId != ClientId || clientSecret != ClientSecret)
            {
                throw new HttpException(401, "Unauthorized: the client id or client secret is not valid");
            }
        }

        internal CommandResult Execute(string deviceId, string commandTypeId)
        {
            var device = Devices.FirstOrDefault(e => e.Id == deviceId);
            if (device == null)
            {
                return Failure($"Unknown device '{deviceId}'");
            }

            var deviceType = DeviceTypes.FirstOrDefault(e => e.Id == device.DeviceTypeId);
            if (deviceType == null || !deviceType.CommandTypeIds.Contains(commandTypeId))
            {
                return Failure($"Command '{commandTypeId}' is not supported by device '{device.Name}'");
            }

            return new CommandResult { Success = true };
        }

        internal CommandResult ExecuteAccessResponse(string deviceId, string commandTypeId, string credentialId)
        {
            var device = Devices.FirstOrDefault(e => e.Id == deviceId);
            if (device == null || DeviceTypes.FirstOrDefault(e => e.Id == device.DeviceTypeId)?.DeviceFamily != "DeviceFamilies.Reader")
            {
                return Failure($"Device '{deviceId}' is not a reader");
            }

            var categories = CommandTypes.FirstOrDefault(e => e.Id == commandTypeId)?.Categories ?? new List<string>();
            if (!categories.Contains("CommandCategories.GrantAccess") && !categories.Contains("CommandCategories.DenyAccess"))
            {
                return Failure($"Command '{commandTypeId}' does not answer an access request");
            }

            if (Credentials.All(e => e.Id != credentialId))
            {
                return Failure($"Unknown credential '{credentialId}'");
            }

            return new CommandResult { Success = true };
        }

        internal List<CredentialHolder> QueryCredentialHolders(string firstName, string lastName)
        {
            return CredentialHolders
                .Where(e => Matches(e.FirstName, firstName) && Matches(e.LastName, lastName))
                .ToList();
        }

        internal void Open(IAmsStream stream)
        {
            lock (_syncObject)
            {
                _streams.Add(stream);
            }
        }

        internal List<IAmsStream> TakeStreams(Func<IAmsStream, bool> predicate)
        {
            lock (_syncObject)
            {
                var taken = _streams.Where(predicate).ToList();
                _streams.RemoveAll(e => taken.Contains(e));
                return taken;
            }
        }

        private void Deliver<T>(T item)
        {
            List<AmsStream<T>> streams;
            lock (_syncObject)
            {
                streams = _streams.OfType<AmsStream<T>>().ToList();
            }

            foreach (var stream in streams)
            {
                stream.OnReceived(Json.Copy(item));
            }
        }

        private static bool Matches(string name, string query)
        {
            return query == null || (name ?? string.Empty).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static CommandResult Failure(string message)
        {
            return new CommandResult { Success = false, Error = new CommandError { Message = message } };
        }
    }
}
