namespace Ixdalin.Access.XProtect.Plugin.Constants
{
    /// <summary>
    /// Defines a set of configuration key constants
    /// </summary>
    internal static class ConfigurationKeys
    {
        /// <summary>
        /// Key for the discovery uri.
        /// </summary>
        public const string DiscoveryUri = nameof(ConfigurationKeys) + "." + nameof(DiscoveryUri);

        /// <summary>
        /// Key for the client id.
        /// </summary>
        public const string ClientId = nameof(ConfigurationKeys) + "." + nameof(ClientId);

        /// <summary>
        /// Key for the client secret.
        /// </summary>
        public const string ClientSecret = nameof(ConfigurationKeys) + "." + nameof(ClientSecret);
    }
}
