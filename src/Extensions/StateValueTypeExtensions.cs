using Ixdalin.Access.XProtect.Plugin.Constants;
using Ixdalin.Platform.Access.Client.Models;

namespace Ixdalin.Access.XProtect.Plugin.Extensions
{
    /// <summary>
    /// Provides extension methods for <see cref="StateValueType"/>.
    /// </summary>
    public static class StateValueTypeExtensions
    {
        /// <summary>
        /// Returns the Milestone state type id of the given <paramref name="stateValueType"/>.
        /// </summary>
        /// <param name="stateValueType">The state value type</param>
        /// <returns>The id of its state type and its own id, joined by an underscore</returns>
        public static string GetMilestoneStateTypeId(this StateValueType stateValueType)
        {
            return stateValueType.StateTypeId + "_" + stateValueType.Id;
        }

        /// <summary>
        /// Returns a value indicating whether the given <paramref name="stateValueType"/> is the online connection state.
        /// </summary>
        /// <param name="stateValueType">The state value type</param>
        /// <returns><see langword="true"/>, if it is the online state; otherwise, <see langword="false"/>.</returns>
        public static bool IsOnlineState(this StateValueType stateValueType)
        {
            return stateValueType.GetMilestoneStateTypeId() == StateTypeConstants.OnlineStateTypeId;
        }

        /// <summary>
        /// Returns a value indicating whether the given <paramref name="stateValueType"/> is the offline connection state.
        /// </summary>
        /// <param name="stateValueType">The state value type</param>
        /// <returns><see langword="true"/>, if it is the offline state; otherwise, <see langword="false"/>.</returns>
        public static bool IsOfflineState(this StateValueType stateValueType)
        {
            return stateValueType.GetMilestoneStateTypeId() == StateTypeConstants.OfflineStateTypeId;
        }
    }
}
