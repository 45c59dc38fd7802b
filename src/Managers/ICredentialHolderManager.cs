using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin.Managers
{
    /// <summary>
    /// Defines an entity responsible for managing connection to Access Management Server.
    /// </summary>
    public interface ICredentialHolderManager
    {
        /// <summary>
        /// Gets a reference to the underlying instance of <see cref="ACCredentialHolderManager" />.
        /// </summary>
        ACCredentialHolderManager ACCredentialHolderManager { get; }

    }
}
