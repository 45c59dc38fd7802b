namespace Ixdalin.Access.XProtect.Plugin.Constants
{
    /// <summary>
    /// Defines a set of constants related to log locations.
    /// </summary>
    internal static class LogLocation
    {
        /// <summary>
        /// The command manager log location.
        /// </summary>
        public const string CommandManager = nameof(CommandManager);

        /// <summary>
        /// The configuration manager log location.
        /// </summary>
        public const string ConfigurationManager = nameof(ConfigurationManager);

        /// <summary>
        /// The connection manager log location.
        /// </summary>
        public const string ConnectionManager = nameof(ConnectionManager);

        /// <summary>
        /// The event manager log location.
        /// </summary>
        public const string EventManager = nameof(EventManager);

        /// <summary>
        /// The state manager log location.
        /// </summary>
        public const string StateManager = nameof(StateManager);

        /// <summary>
        /// The credential holder manager log location.
        /// </summary>
        public const string CredentialHolderManager = nameof(CredentialHolderManager);
    }
}
