/*
 * Holds the three connection settings taken from plugin properties; IsComplete is true only when
 * none of them is null or empty.
 */
namespace Ixdalin.Access.XProtect.Plugin
{
    public class AccessPluginOptions
    {
        public string DiscoveryUri { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        public bool IsComplete()
        {
            return !string.IsNullOrEmpty(DiscoveryUri) &&
                !string.IsNullOrEmpty(ClientId) &&
                !string.IsNullOrEmpty(ClientSecret);
        }
    }
}
