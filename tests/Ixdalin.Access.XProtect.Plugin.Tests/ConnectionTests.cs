/*
 * Tests the connection life cycle against the AMS the host runs. Under a short retry-forever
 * policy, the plug-in goes offline and online as the server stops and starts, and it stays down
 * after an explicit disconnect. A client provider must not keep its old client after a failed
 * re-initialization. Events reach the host with their credential holder, and an access request can
 * be granted only once. Device states arrive on connect, and a change to one state type keeps the
 * others. Waits poll the host's queues with WaitFor.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Access.XProtect.Plugin.Common;
using Ixdalin.Access.XProtect.Plugin.Configuration;
using Ixdalin.Access.XProtect.Plugin.Services;
using Ixdalin.Platform.Access.Client;
using VideoOS.Platform.AccessControl;
using Xunit;

namespace Ixdalin.Access.XProtect.Plugin.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void Connection_GoesOnlineAndOffline_AndReconnectsByItselfWhenAmsComesBack()
        {
            // A 50 ms retry delay lets reconnection happen well inside the ten seconds WaitFor
            // allows.
            var retryPolicy = Policy.UseExceptionPolicy(new ExceptionPolicy()).RetryForeverPolicy(TimeSpan.FromMilliseconds(50));
            using (var host = PluginHost.Connected(retryPolicy))
            {
                Assert.Equal("PLUGIN_ONLINE", host.Events.Last().EventTypeId);
                Assert.Equal(new[] { "CONNECTION_ONLINE" }, host.States.Last().StateTypeIds);
                // P1 is looked up before the outage; after reconnecting, exactly P1 is expected in
                // the invalidated holders.
                host.System.CredentialHolderManager.GetCredentialHolder("P1");

                host.Ams.Stop();
                host.WaitFor(() => !host.ConnectionStates.Last());
                Assert.Equal("PLUGIN_OFFLINE", host.Events.Last().EventTypeId);
                Assert.Equal(new[] { "CONNECTION_OFFLINE" }, host.States.Last().StateTypeIds);
                // The sleep spans several 50 ms retries while the AMS is down, so a failed retry
                // that reported online would show up here.
                Thread.Sleep(200);
                Assert.False(host.ConnectionStates.Last());

                host.Ams.Start();
                host.WaitFor(() => host.ConnectionStates.Last());
                Assert.Equal("PLUGIN_ONLINE", host.Events.Last().EventTypeId);
                Assert.Equal(new[] { "P1" }, host.InvalidatedHolders);

                // Nothing is awaited after Disconnect, so the offline state and its message must
                // already be reported when it returns. The later sleep checks that retries do not
                // bring the connection back.
                host.System.ConnectionManager.Disconnect();
                Assert.False(host.ConnectionStates.Last());
                Assert.Equal("Plugin disconnect requested", host.Events.Last().Message);
                Thread.Sleep(200);
                Assert.False(host.ConnectionStates.Last());
            }
        }

        [Fact]
        public void Connection_ReportsOfflineAndRetries_WhenAmsIsNotThereAtTheFirstConnect()
        {
            var retryPolicy = Policy.UseExceptionPolicy(new ExceptionPolicy()).RetryForeverPolicy(TimeSpan.FromMilliseconds(50));
            using (var host = new PluginHost(retryPolicy))
            {
                // The configuration is fetched and applied while the AMS is up; only then is it
                // stopped, so Connect is the first call that fails.
                host.System.Init(host.Fetch());
                host.Ams.Stop();
                host.System.ConnectionManager.Connect();
                host.WaitFor(() => host.ConnectionStates.Any());

                // The first failed connect yields exactly one event, PLUGIN_OFFLINE, whose message
                // names the discovery URI that did not answer.
                var offline = Assert.Single(host.Events);
                Assert.Equal("PLUGIN_OFFLINE", offline.EventTypeId);
                Assert.Equal($"No Access Management Server answers at {host.Ams.DiscoveryUri}", offline.Message);

                host.Ams.Start();
                host.WaitFor(() => host.ConnectionStates.Last());
                Assert.Equal("PLUGIN_ONLINE", host.Events.Last().EventTypeId);
            }
        }

        [Fact]
        public async Task ClientProvider_IsNotInitialized_WhenCreatingANewClientFails()
        {
            using (var host = new PluginHost())
            {
                var store = new ConfigurationStore();
                store.SetOptions(new AccessPluginOptions { DiscoveryUri = host.Ams.DiscoveryUri, ClientId = host.Ams.ClientId, ClientSecret = host.Ams.ClientSecret });
                var provider = new ClientProvider(store, new ClientFactory());
                // The first initialization succeeds, so a client exists before the AMS stops.
                await provider.InitializeAsync();

                host.Ams.Stop();
                // The failed re-initialization must leave the provider uninitialized and without a
                // client, not holding on to the earlier one.
                await Assert.ThrowsAsync<HttpRequestException>(() => provider.InitializeAsync());

                Assert.False(provider.IsInitialized);
                Assert.Null(provider.Client);
            }
        }

        [Fact]
        public void Events_ReachTheHostWithTheirHolder_AndAnAccessRequestIsAnsweredOnce()
        {
            using (var host = PluginHost.Connected())
            {
                // An event of an unknown type is raised first and must produce nothing, since
                // exactly one non-plugin event is expected.
                host.Ams.RaiseEvent("NOT_A_TYPE", "RDR1");
                host.Ams.RaiseEvent("ACCESS_REQUEST", "RDR1", "C1");

                var request = Assert.Single(host.Events, e => !e.EventTypeId.StartsWith("PLUGIN_"));
                Assert.Equal("ACCESS_REQUEST", request.EventTypeId);
                Assert.Equal("Access request at Main door reader", request.Message);
                // The credential C1 given with the event is resolved to its holder P1.
                Assert.Equal(new[] { "P1" }, request.CredentialHolderIds);
                Assert.Contains(request.Properties, e => e.Key == "Device Name" && e.Value == "Main door reader");

                // The first GRANT answers the pending request at RDR1, so the second finds none
                // and reports it expired.
                Assert.True(host.System.CommandManager.ExecuteCommand("RDR1", "GRANT", "operator").Success);
                var second = host.System.CommandManager.ExecuteCommand("RDR1", "GRANT", "operator");
                Assert.False(second.Success);
                Assert.Equal("Request expired", second.Message);
            }
        }

        [Fact]
        public void States_OfEachDeviceReachTheHostOnConnect_AndAChangeKeepsTheOtherStateTypes()
        {
            using (var host = PluginHost.Connected())
            {
                var server = host.States.First(e => e.SourceId == "AMS1");
                Assert.Equal(ACBuiltInIconKeys.ServerConnected, server.IconKey);
                Assert.Equal("connection to AMS is established", Assert.Single(server.Properties).Value);
                Assert.Equal(ACBuiltInIconKeys.AccessPoint, host.States.Single(e => e.SourceId == "RDR1").IconKey);
                Assert.Equal(ACBuiltInIconKeys.ControllerConnected, host.States.Single(e => e.SourceId == "MAC1").IconKey);
                var door = host.States.Single(e => e.SourceId == "DOOR1");
                Assert.Equal(new[] { "DOOR_CLOSED", "LOCK_LOCKED" }, door.StateTypeIds);
                Assert.Equal(ACBuiltInIconKeys.DoorClosed, door.IconKey);

                // Only the DOOR state changes, so LOCK_LOCKED from the earlier state must stay,
                // and the icon follows the new door state.
                host.Ams.SetState("DOOR1", "DOOR", "OPEN");

                var changed = host.States.Last();
                Assert.Equal("DOOR1", changed.SourceId);
                Assert.Equal(new[] { "DOOR_OPEN", "LOCK_LOCKED" }, changed.StateTypeIds);
                Assert.Equal(ACBuiltInIconKeys.DoorOpen, changed.IconKey);
            }
        }
    }
}
