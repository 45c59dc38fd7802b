namespace Ixdalin.Access.XProtect.Plugin.Constants
{
    /// <summary>
    /// Defines a set of constants related to state types
    /// </summary>
    internal static class StateTypeConstants
    {
        /// <summary>
        /// The online state type id.
        /// </summary>
        public const string OnlineStateTypeId = "CONNECTION_ONLINE";

        /// <summary>
        /// The offline state type id.
        /// </summary>
        public const string OfflineStateTypeId = "CONNECTION_OFFLINE";
    }
}
