using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin.Configuration
{
    /// <summary>
    /// Provides a default implementation of <see cref="IConfigurationStore" />.
    /// </summary>
    public class ConfigurationStore : IConfigurationStore
    {
        private readonly object _syncObject = new object();
        private ACServer _server;
        private Dictionary<string, ACOperationableInstance> _units = new Dictionary<string, ACOperationableInstance>();

        /// <summary>
        /// Gets the access plugin options.
        /// </summary>
        public AccessPluginOptions Options { get; private set; }

        /// <summary>
        /// Sets the plugin options
        /// </summary>
        /// <param name="options">An instance of <see cref="AccessPluginOptions"/></param>
        public void SetOptions(AccessPluginOptions options)
        {
            Options = options;
        }

        /// <summary>
        /// Keeps the server and every operationable instance of the given <paramref name="configuration"/>.
        /// </summary>
        /// <param name="configuration">An instance of <see cref="ACConfiguration"/>, or <see langword="null"/> for a new configuration</param>
        public void Apply(ACConfiguration configuration)
        {
            var units = configuration?.Elements
                .OfType<ACOperationableInstance>()
                .ToDictionary(e => e.Id) ?? new Dictionary<string, ACOperationableInstance>();

            lock (_syncObject)
            {
                _server = configuration?.ACServer;
                _units = units;
            }
        }

        /// <summary>
        /// Returns the access server instance.
        /// </summary>
        /// <returns>The access server, or <see langword="null"/> if no configuration holds one</returns>
        public ACServer GetServer()
        {
            lock (_syncObject)
            {
                return _server;
            }
        }

        /// <summary>
        /// Tries to return the unit with the given <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The entity id</param>
        /// <param name="unit">The operationble instance, if any</param>
        /// <returns><see langword="true"/>if the <paramref name="unit"/> is found; otherwise <see langword="false"/></returns>
        public bool TryGetUnit(string id, out ACOperationableInstance unit)
        {
            lock (_syncObject)
            {
                return _units.TryGetValue(id, out unit);
            }
        }
    }
}
