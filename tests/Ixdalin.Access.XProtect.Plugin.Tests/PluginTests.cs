/*
 * Tests plug-in discovery and settings. The definition offers exactly one AccessPlugin after Init
 * and none after Close. ValidateProperties rejects a bad discovery address and an empty client id
 * with fixed texts. A system accepts all three settings but throws when one is missing.
 */
using System;
using System.Linq;
using VideoOS.Platform.AccessControl.Plugin;
using Xunit;

namespace Ixdalin.Access.XProtect.Plugin.Tests
{
    public class PluginTests
    {
        [Fact]
        public void Discovery_OffersOneAccessPlugin_AndCloseEmptiesTheList()
        {
            var definition = new AccessACPluginDefinition();

            definition.Init();
            var plugin = Assert.IsType<AccessPlugin>(Assert.Single(definition.ACPlugins));
            Assert.Equal("AMS - XProtect Plugin", plugin.Name);

            definition.Close();
            Assert.Empty(definition.ACPlugins);
        }

        [Fact]
        public void Settings_RefuseABadDiscoveryAddressAndAnEmptyClientId_AndAcceptGoodValues()
        {
            var plugin = new AccessPlugin();
            plugin.Init();

            Assert.Equal(
                new[] { "ConfigurationKeys.DiscoveryUri", "ConfigurationKeys.ClientId", "ConfigurationKeys.ClientSecret" },
                plugin.GetPropertyDefinitions().Select(e => e.Key));
            // Only the scheme differs between the refused ftp address and the accepted http and
            // https ones.
            Assert.Equal("Invalid Discovery URL",
                plugin.ValidateProperties(PluginHost.Properties("ftp://ams/.discovery", "client", "secret")).ErrorText);
            Assert.Equal("Client Id cannot be empty",
                plugin.ValidateProperties(PluginHost.Properties("http://ams/.discovery", "", "secret")).ErrorText);
            // Valid settings give a result whose ErrorText is null.
            Assert.Null(plugin.ValidateProperties(PluginHost.Properties("https://ams/.discovery", "client", "secret")).ErrorText);
        }

        [Fact]
        public void System_TakesCompleteSettings_AndThrowsOnIncompleteOnes()
        {
            var system = Assert.IsType<AccessSystem>(new AccessPlugin().GenerateAccessControlSystem());

            system.SetProperties(PluginHost.Properties("http://ams/.discovery", "client", "secret"));
            // Take(2) drops ClientSecret, the last of the three settings.
            Assert.Throws<InvalidOperationException>(() => system.SetProperties(
                PluginHost.Properties("http://ams/.discovery", "client", "secret").Take(2)));
        }
    }
}
