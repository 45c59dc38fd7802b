using System;
using System.Threading.Tasks;
using VideoOS.Platform.AccessControl.Plugin;

namespace Ixdalin.Access.XProtect.Plugin.Managers
{
    /// <summary>
    /// Defines an entity responsible for starting and stopping the underlying event manager.
    /// </summary>
    public interface IEventManager
    {
        /// <summary>
        /// Gets a reference to the underlying instance of <see cref="ACEventManager" />.
        /// </summary>
        ACEventManager ACEventManager { get; }

        /// <summary>
        /// Reports an event to Milestone with the updated server online state
        /// </summary>
        /// <param name="isOnline">The server online state, where <see langword="true"/> means online</param>
        /// <param name="reason">The reason for the server being not online. If this parameter is not <see langword="null"/>,
        /// then the <paramref name="isOnline"/> will be ignored.</param>
        void ReportServerOnlineEvent(bool isOnline, string reason);

        /// <summary>
        /// Starts the event manager entity, which initiates a connection to Access Management Server, and can receive
        /// events from it.
        /// </summary>
        /// <param name="onClosed">The callback to invoke when the connection closes.</param>
        Task StartAsync(Func<Exception, Task> onClosed);

        /// <summary>
        /// Stops the entity, which means it closes the connection it holds to Access Management Server.
        /// </summary>
        Task StopAsync();
    }
}
