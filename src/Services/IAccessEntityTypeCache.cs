using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Platform.Access.Client.Models;

namespace Ixdalin.Access.XProtect.Plugin.Services
{
    /// <summary>
    /// Defines an entity type cache
    /// </summary>
    public interface IAccessEntityTypeCache
    {
        /// <summary>
        /// Initializes the cache.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token used to cancel the operation.</param>
        Task InitializeAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Tries to obtain the state type for the given <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The id of the state type</param>
        /// <returns>An instance of <see cref="StateType"/>, if found; otherwise <see langword="null"/>.</returns>
        StateType GetStateType(string id);

        /// <summary>
        /// Gets all state types.
        /// </summary>
        /// <returns>A list of <see cref="StateType"/> instances</returns>
        IReadOnlyList<StateType> GetAllStateTypes();

        /// <summary>
        /// Tries to obtain the <see cref="DeviceType"/> with the given <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The id of the device type</param>
        /// <returns>An instance of <see cref="DeviceType"/>, if found; otherwise <see langword="null"/>.</returns>
        DeviceType GetDeviceType(string id);

        /// <summary>
        /// Gets all device types.
        /// </summary>
        /// <returns>A list of <see cref="DeviceType"/> instances</returns>
        IReadOnlyList<DeviceType> GetAllDeviceTypes();

        /// <summary>
        /// Tries to obtain the <see cref="EventType"/> with the given <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The id of the event type</param>
        /// <returns>An instance of <see cref="EventType"/>, if found; otherwise <see langword="null"/>.</returns>
        EventType GetEventType(string id);

        /// <summary>
        /// Gets all event types.
        /// </summary>
        /// <returns>A list of <see cref="EventType"/> instances</returns>
        IReadOnlyList<EventType> GetAllEventTypes();

        /// <summary>
        /// Tries to obtain the <see cref="CommandType"/> with the given <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The id of the command type</param>
        /// <returns>An instance of <see cref="CommandType"/>, if found; otherwise <see langword="null"/>.</returns>
        CommandType GetCommandType(string id);

        /// <summary>
        /// Gets all command types.
        /// </summary>
        /// <returns>A list of <see cref="CommandType"/> instances</returns>
        IReadOnlyList<CommandType> GetAllCommandTypes();
    }
}
