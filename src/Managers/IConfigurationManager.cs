using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin.Managers
{
    /// <summary>
    /// Defines an entity responsible for managing the connection to Access Management Server.
    /// </summary>
    public interface IConfigurationManager
    {
        /// <summary>
        /// Gets a reference to the underlying instance of <see cref="ACConfigurationManager" />.
        /// </summary>
        ACConfigurationManager ACConfigurationManager { get; }

    }
}
