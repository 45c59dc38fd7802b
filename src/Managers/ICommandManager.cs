using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin.Managers
{
    /// <summary>
    /// Defines an entity responsible for managing the connection to Access Management Server.
    /// </summary>
    public interface ICommandManager
    {
        /// <summary>
        /// Gets a reference to the underlying instance of <see cref="ACCommandManager" />.
        /// </summary>
        ACCommandManager ACCommandManager { get; }

    }
}
