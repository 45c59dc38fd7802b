/*
 * Tests credential holder lookup and search on a connected host, and the size-limited cache behind
 * the manager. A lookup yields name, roles, photo and properties. Search matches both upper and
 * lower case text, and reports when its limit cut the results short. The cache test builds the
 * client provider, cache and manager by hand so the cache can be made small.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Access.XProtect.Plugin.Configuration;
using Ixdalin.Access.XProtect.Plugin.Configuration.Mappers;
using Ixdalin.Access.XProtect.Plugin.Managers;
using Ixdalin.Access.XProtect.Plugin.Services;
using Ixdalin.Platform.Access.Client;
using Xunit;

namespace Ixdalin.Access.XProtect.Plugin.Tests
{
    public class CredentialHolderTests
    {
        [Fact]
        public void CredentialHolders_AreLookedUpWithPhoto_AndSearchedByFirstAndLastName()
        {
            using (var host = PluginHost.Connected())
            {
                var holders = host.System.CredentialHolderManager;

                var anna = holders.GetCredentialHolder("P1");
                Assert.Equal("Berg, Anna", anna.Name);
                Assert.Equal(new[] { "Ixdalin" }, anna.Roles);
                Assert.Equal(4, anna.Image.Width);
                Assert.Equal(
                    new[] { "Company Name=Ixdalin", "Person Class=Employee" },
                    anna.Properties.Select(e => e.Key + "=" + e.Value));

                var found = holders.SearchCredentialHolders("BER", 10);
                // Both holders match the text, and the expected order is P3 before P1.
                Assert.Equal(new[] { "P3", "P1" }, found.Results.Select(e => e.Id));
                Assert.False(found.MoreAvailable);

                // With a limit of one, a single result comes back and MoreAvailable shows that
                // more holders matched.
                var limited = holders.SearchCredentialHolders("ber", 1);
                Assert.Single(limited.Results);
                Assert.True(limited.MoreAvailable);

                // An empty search text returns no holders rather than all of them.
                Assert.Empty(holders.SearchCredentialHolders(string.Empty, 10).Results);
            }
        }

        [Fact]
        public async Task CredentialHolderCache_DropsTheLeastUsedPastItsSize_AndTheHostIsTold()
        {
            using (var host = new PluginHost())
            {
                var store = new ConfigurationStore();
                store.SetOptions(new AccessPluginOptions { DiscoveryUri = host.Ams.DiscoveryUri, ClientId = host.Ams.ClientId, ClientSecret = host.Ams.ClientSecret });
                var clientProvider = new ClientProvider(store, new ClientFactory());
                await clientProvider.InitializeAsync();
                // The cache here holds two holders: a third evicts one and Count stays at 2.
                var cache = new CredentialHolderCache(clientProvider, 2, 1);
                var manager = new AccessCredentialHolderManager(clientProvider, cache, new CredentialHolderMapper());
                var invalidated = new List<string>();
                manager.CredentialHoldersInvalidated += (sender, ids) => invalidated.AddRange(ids);

                // P1 is read twice and P2 once, so when P3 arrives P2 is the least used entry; it
                // is dropped and reported through CredentialHoldersInvalidated.
                manager.GetCredentialHolder("P1");
                manager.GetCredentialHolder("P1");
                manager.GetCredentialHolder("P2");
                Assert.Empty(invalidated);

                manager.GetCredentialHolder("P3");
                Assert.Equal(new[] { "P2" }, invalidated);
                Assert.Equal(2, cache.Count);
            }
        }
    }
}
