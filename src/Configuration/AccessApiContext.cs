using Ixdalin.Access.XProtect.Plugin.Common;
using Ixdalin.Platform.Access.Client;

namespace Ixdalin.Access.XProtect.Plugin.Configuration
{
    /// <summary>
    /// Provides the context in which access entities are mapped.
    /// </summary>
    public class AccessApiContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccessApiContext"/> class.
        /// </summary>
        /// <param name="client">The client of Access Management Server</param>
        public AccessApiContext(IAmsClient client)
        {
            Guard.NotNull(client, nameof(client));

            Client = client;
        }

        /// <summary>
        /// Gets the client of Access Management Server.
        /// </summary>
        public IAmsClient Client { get; }
    }

    /// <summary>
    /// Provides the context in which access entities are mapped, with a parameter of type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The type of the parameter</typeparam>
    public class AccessApiContext<T> : AccessApiContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccessApiContext{T}"/> class.
        /// </summary>
        /// <param name="client">The client of Access Management Server</param>
        /// <param name="parameter">The parameter</param>
        public AccessApiContext(IAmsClient client, T parameter)
            : base(client)
        {
            Parameter = parameter;
        }

        /// <summary>
        /// Gets the parameter.
        /// </summary>
        public T Parameter { get; }
    }
}
