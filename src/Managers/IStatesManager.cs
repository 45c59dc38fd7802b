using System;
using System.Threading.Tasks;
using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin.Managers
{
    /// <summary>
    /// Defines an entity responsible for managing the connection to Access Management Server.
    /// </summary>
    public interface IStatesManager
    {
        /// <summary>
        /// Gets a reference to the underlying instance of <see cref="ACStateManager" />.
        /// </summary>
        ACStateManager ACStateManager { get; }

        /// <summary>
        /// Updates the online state of the plugin and pushes state changes to listeners.
        /// </summary>
        /// <param name="isOnline">The new connection state of the plugin.</param>
        void ReportServerOnlineState(bool isOnline);

        /// <summary>
        /// Starts the state manager entity, which initiates a connection to Access Management Server, and can receive
        /// state changes from it.
        /// </summary>
        /// <param name="onClosed">The callback to invoke when the connection closes.</param>
        Task StartAsync(Func<Exception, Task> onClosed);

        /// <summary>
        /// Stops the entity, which means it closes the connection it holds to Access Management Server.
        /// </summary>
        Task StopAsync();
    }
}
