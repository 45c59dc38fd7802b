using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin.Configuration
{
    /// <summary>
    /// Defines an access entity store
    /// </summary>
    public interface IConfigurationStore
    {
        /// <summary>
        /// Gets the access plugin options.
        /// </summary>
        AccessPluginOptions Options { get; }

        /// <summary>
        /// Sets the plugin options
        /// </summary>
        /// <param name="options">An instance of <see cref="AccessPluginOptions"/></param>
        void SetOptions(AccessPluginOptions options);

        /// <summary>
        /// Updates the configuration tree nodes.
        /// </summary>
        /// <param name="configuration">An instance of <see cref="ACConfiguration"/></param>
        void Apply(ACConfiguration configuration);

        /// <summary>
        /// Returns the access server instance.
        /// </summary>
        /// <returns>The access server</returns>
        ACServer GetServer();

        /// <summary>
        /// Tries to return the unit with the given <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The entity id</param>
        /// <param name="unit">The operationble instance, if any</param>
        /// <returns><see langword="true"/>if the <paramref name="unit"/> is found; otherwise <see langword="false"/></returns>
        bool TryGetUnit(string id, out ACOperationableInstance unit);
    }
}
