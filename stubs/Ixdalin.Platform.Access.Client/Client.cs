// Stand-in for the maker's client library Ixdalin.Platform.Access.Client (not to be had here): a client that finds
// the in-memory Access Management Server by its discovery URI on every call, as HTTP would, and hands out copies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Platform.Access.Client.Models;
using Newtonsoft.Json;

namespace Ixdalin.Platform.Access.Client
{
    public interface IAmsClient : IDisposable
    {
        DeviceResource Devices { get; }
        ListResource<DeviceType> DeviceTypes { get; }
        ListResource<EventType> EventTypes { get; }
        ListResource<CommandType> CommandTypes { get; }
        ListResource<StateType> StateTypes { get; }
        ListResource<string> Permissions { get; }
        CredentialHolderResource CredentialHolders { get; }
        CredentialResource AcsCredentials { get; }
        StreamResource<AcsEvent> Events { get; }
        StateResource States { get; }
    }

    public interface IClientFactory
    {
        Task<IAmsClient> CreateAccessClientAsync(Uri discoveryUri, string clientId, string clientSecret);
    }

    /// <summary>
    /// Creates clients; the server must answer at the discovery URI and accept the client id and secret.
    /// </summary>
    public class ClientFactory : IClientFactory
    {
        public Task<IAmsClient> CreateAccessClientAsync(Uri discoveryUri, string clientId, string clientSecret)
        {
            var client = new AmsClient(discoveryUri, clientId, clientSecret);
            client.Connect();
            return Task.FromResult<IAmsClient>(client);
        }
    }

    public class CommandContext
    {
        public CommandContext(string deviceId, string commandTypeId)
        {
            DeviceId = deviceId;
            CommandTypeId = commandTypeId;
        }

        public string DeviceId { get; }
        public string CommandTypeId { get; }
    }

    public class AccessResponseCommandContext : CommandContext
    {
        public AccessResponseCommandContext(string deviceId, string commandTypeId, string credentialId)
            : base(deviceId, commandTypeId)
        {
            CredentialId = credentialId;
        }

        public string CredentialId { get; }
    }

    internal class AmsClient : IAmsClient
    {
        private readonly Uri _discoveryUri;
        private readonly string _clientId;
        private readonly string _clientSecret;

        public AmsClient(Uri discoveryUri, string clientId, string clientSecret)
        {
            _discoveryUri = discoveryUri;
            _clientId = clientId;
            _clientSecret = clientSecret;
            Devices = new DeviceResource(this);
            DeviceTypes = new ListResource<DeviceType>(this, e => e.DeviceTypes);
            EventTypes = new ListResource<EventType>(this, e => e.EventTypes);
            CommandTypes = new ListResource<CommandType>(this, e => e.CommandTypes);
            StateTypes = new ListResource<StateType>(this, e => e.StateTypes);
            Permissions = new ListResource<string>(this, e => e.Permissions);
            CredentialHolders = new CredentialHolderResource(this);
            AcsCredentials = new CredentialResource(this);
            Events = new StreamResource<AcsEvent>(this);
            States = new StateResource(this);
        }

        public DeviceResource Devices { get; }
        public ListResource<DeviceType> DeviceTypes { get; }
        public ListResource<EventType> EventTypes { get; }
        public ListResource<CommandType> CommandTypes { get; }
        public ListResource<StateType> StateTypes { get; }
        public ListResource<string> Permissions { get; }
        public CredentialHolderResource CredentialHolders { get; }
        public CredentialResource AcsCredentials { get; }
        public StreamResource<AcsEvent> Events { get; }
        public StateResource States { get; }

        /// <summary>
        /// Finds the server and has it check the client's credentials, as each HTTP request would.
        /// </summary>
        public AmsServer Connect()
        {
            var server = AmsServer.Find(_discoveryUri)
                ?? throw new HttpRequestException($"No Access Management Server answers at {_discoveryUri}");
            server.Authorize(_clientId, _clientSecret);
            return server;
        }

        /// <summary>
        /// Closes the streams that this client opened.
        /// </summary>
        public void Dispose()
        {
            AmsServer.Find(_discoveryUri)?.TakeStreams(e => e.Client == this).ForEach(e => e.OnClosed(null));
        }
    }

    internal static class Json
    {
        public static T Copy<T>(T value)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
        }
    }

    public class ListResource<T>
    {
        private readonly Func<AmsServer, IEnumerable<T>> _select;

        internal ListResource(AmsClient client, Func<AmsServer, IEnumerable<T>> select)
        {
            Client = client;
            _select = select;
        }

        internal AmsClient Client { get; }

        public Task<IReadOnlyList<T>> GetAllAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult<IReadOnlyList<T>>(Json.Copy(_select(Client.Connect()).ToList()));
        }
    }

    public class DeviceResource : ListResource<Device>
    {
        internal DeviceResource(AmsClient client)
            : base(client, e => e.Devices)
        {
        }

        public CommandResult Execute(CommandContext context)
        {
            return Client.Connect().Execute(context.DeviceId, context.CommandTypeId);
        }

        public CommandResult ExecuteAccessResponse(AccessResponseCommandContext context)
        {
            return Client.Connect().ExecuteAccessResponse(context.DeviceId, context.CommandTypeId, context.CredentialId);
        }
    }

    public class CredentialHolderResource
    {
        private readonly AmsClient _client;

        internal CredentialHolderResource(AmsClient client)
        {
            _client = client;
        }

        public CredentialHolder Get(string id)
        {
            return Json.Copy(_client.Connect().CredentialHolders.FirstOrDefault(e => e.Id == id));
        }

        public CredentialHolderPhoto GetPhoto(string id)
        {
            return _client.Connect().Photos.TryGetValue(id, out var image) ? new CredentialHolderPhoto { Image = image } : null;
        }

        /// <summary>
        /// Finds the credential holders whose first and last names contain the given texts, ignoring case; a null text matches all.
        /// </summary>
        public CredentialHolderQueryResult Query(string firstName, string lastName = null)
        {
            return new CredentialHolderQueryResult { CredentialHolders = Json.Copy(_client.Connect().QueryCredentialHolders(firstName, lastName)) };
        }
    }

    public class CredentialResource
    {
        private readonly AmsClient _client;

        internal CredentialResource(AmsClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Returns the credential, when a credential holder id is given only if it belongs to that holder.
        /// </summary>
        public AcsCredential Get(string id, string credentialHolderId)
        {
            return Json.Copy(_client.Connect().Credentials.FirstOrDefault(e =>
                e.Id == id && (credentialHolderId == null || e.CredentialHolderId == credentialHolderId)));
        }
    }

    public class StreamResource<T>
    {
        private readonly AmsClient _client;

        internal StreamResource(AmsClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Opens a stream: each item reaches <paramref name="onReceived"/> in order; <paramref name="onClosed"/> gets
        /// the error that closed the stream, or null when it was closed by request.
        /// </summary>
        public Task<AmsStream<T>> OpenStreamAsync(Func<T, Task> onReceived, Func<Exception, Task> onClosed)
        {
            var server = _client.Connect();
            var stream = new AmsStream<T>(_client, server, onReceived, onClosed);
            server.Open(stream);
            return Task.FromResult(stream);
        }
    }

    public class StateResource : StreamResource<State>
    {
        private readonly ListResource<State> _current;

        internal StateResource(AmsClient client)
            : base(client)
        {
            _current = new ListResource<State>(client, e => e.States);
        }

        public Task<IReadOnlyList<State>> GetAllAsync(CancellationToken cancellationToken = default)
        {
            return _current.GetAllAsync(cancellationToken);
        }
    }

    internal interface IAmsStream
    {
        AmsClient Client { get; }

        void OnClosed(Exception exception);
    }

    public class AmsStream<T> : IAmsStream
    {
        private readonly AmsClient _client;
        private readonly AmsServer _server;
        private readonly Func<T, Task> _onReceived;
        private readonly Func<Exception, Task> _onClosed;

        internal AmsStream(AmsClient client, AmsServer server, Func<T, Task> onReceived, Func<Exception, Task> onClosed)
        {
            _client = client;
            _server = server;
            _onReceived = onReceived;
            _onClosed = onClosed;
        }

        AmsClient IAmsStream.Client => _client;

        /// <summary>
        /// Closes the stream by request; a stream that is closed already stays so.
        /// </summary>
        public Task CloseAsync()
        {
            _server.TakeStreams(e => e == this).ForEach(e => e.OnClosed(null));
            return Task.CompletedTask;
        }

        internal void OnReceived(T item)
        {
            _onReceived(item).GetAwaiter().GetResult();
        }

        void IAmsStream.OnClosed(Exception exception)
        {
            _onClosed(exception).GetAwaiter().GetResult();
        }
    }
}
