/*
 * Tests how fetching configuration turns the world served by the AMS into XProtect elements. It
 * covers progress reports, the order of event, state and command types, the server and units with
 * their parents, and the messages for refused credentials or an absent server. It also checks that
 * a connected host reports the online event and device states. Finally it checks that both
 * permission filters agree on which command types pass for a set of granted permissions.
 */
using System.Linq;
using Ixdalin.Access.XProtect.Plugin.Managers;
using Ixdalin.Access.XProtect.Plugin.Services;
using Ixdalin.Platform.Access.Client.Models;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.TypeCategories;
using Xunit;

namespace Ixdalin.Access.XProtect.Plugin.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void FetchConfiguration_ReportsProgress_AndTurnsTheAmsWorldIntoOneConfiguration()
        {
            using (var host = new PluginHost())
            {
                var elements = host.Fetch().Elements;

                // A progress strictly between 0 and 1 shows that a status was reported before the
                // fetch finished, not only at its start or end.
                Assert.Contains(host.Statuses, e => e.Progress > 0 && e.Progress < 1 && e.Message == "Type caches initialized");
                // The names are compared in order and by exact text, case included, so any change
                // in how event type names are produced or ordered fails here.
                Assert.Equal(
                    new[] { "Access granted", "Access request", "Door alarm", "Door alarm (1)", "door alarm (2)", "Plugin online", "Plugin offline" },
                    elements.OfType<ACEventType>().Select(e => e.Name));
                var stateTypes = elements.OfType<ACStateType>().ToList();
                Assert.Equal(
                    new[] { "CONNECTION_ONLINE", "CONNECTION_OFFLINE", "DOOR_OPEN", "DOOR_CLOSED", "LOCK_LOCKED", "LOCK_UNLOCKED" },
                    stateTypes.Select(e => e.Id));
                // Indexes 0 and 2 rely on the order asserted just above: index 0 is
                // CONNECTION_ONLINE and index 2 is DOOR_OPEN.
                Assert.Contains(ACBuiltInStateTypeCategories.ServerStatusConnectionConnected, stateTypes[0].Categories);
                Assert.Contains(ACBuiltInStateTypeCategories.DoorStateOpen, stateTypes[2].Categories);
                Assert.Equal(new[] { "UNLOCK", "GRANT", "DENY" }, elements.OfType<ACCommandType>().Select(e => e.Id));
                // Entities with these ids must not be turned into elements of any kind.
                Assert.DoesNotContain(elements, e => e.Id == "WS_NT" || e.Id == "WS1");
                Assert.DoesNotContain(elements, e => e.Id == "CAM1");

                Assert.Equal("AMS1", Assert.Single(elements.OfType<ACServer>()).Id);
                var units = elements.OfType<ACUnit>().ToDictionary(e => e.Id);
                // RDR2 sits under VIRTUALDOOR_ENT2, which sits under ENT2, while RDR1 hangs
                // directly under DOOR1; MAC1 has an empty parent id rather than null.
                Assert.Equal("ENT2", units["VIRTUALDOOR_ENT2"].ParentId);
                Assert.Equal("VIRTUALDOOR_ENT2", units["RDR2"].ParentId);
                Assert.Equal("DOOR1", units["RDR1"].ParentId);
                Assert.Equal(string.Empty, units["MAC1"].ParentId);
            }
        }

        [Fact]
        public void FetchConfiguration_ReportsTheAmsMessage_WhenCredentialsAreRefusedOrAmsIsNotThere()
        {
            using (var refused = new PluginHost(clientSecret: "wrong"))
            using (var unreachable = new PluginHost(discoveryUri: "http://localhost:62904/nothing-here/.discovery"))
            {
                // Fetch gives null when no status carries a configuration, so the last status is
                // the one that holds the error text.
                Assert.Null(refused.Fetch());
                Assert.Equal("Unauthorized: the client id or client secret is not valid", refused.Statuses.Last().ErrorMessage);

                Assert.Null(unreachable.Fetch());
                Assert.Equal("No Access Management Server answers at http://localhost:62904/nothing-here/.discovery",
                    unreachable.Statuses.Last().ErrorMessage);
            }
        }

        [Fact]
        public void ApplyConfiguration_KeepsTheServerAndUnits_ForWhatConnectReports()
        {
            using (var host = PluginHost.Connected())
            {
                // Single requires exactly one PLUGIN_ONLINE event. Connected has already applied
                // the fetched configuration and connected, so it and the door state are queued by
                // now.
                var online = host.Events.Single(e => e.EventTypeId == "PLUGIN_ONLINE");
                Assert.Equal("AMS1", online.SourceId);
                Assert.Equal("Plugin online", online.Message);
                Assert.Contains(host.States, e => e.SourceId == "DOOR1");
            }
        }

        /// <summary>
        /// Each row is a required permission and whether a command type with it passes when only
        /// Door is granted. Null and unknown names pass, a granted one passes, and a known but
        /// ungranted one is filtered out.
        /// </summary>
        [Theory]
        [InlineData(null, true)]
        [InlineData("Door", true)]
        [InlineData("NotAPermission", true)]
        [InlineData("Controller", false)]
        public void PermissionFilters_PassGrantedUnknownAndEmptyPermissions_AndFilterMissingOnes(string permission, bool passes)
        {
            var commandType = new CommandType { Id = "CMD", RequiredPermissionName = permission };
            var granted = new[] { "Door" };

            // Both filters must give the same answer for every row.
            Assert.Equal(passes, AccessConfigurationManager.FilterByPermission(commandType, granted));
            Assert.Equal(passes, AccessEntityTypeCache.HasPermission(commandType, granted));
        }

        [Fact]
        public void PermissionFilters_AlwaysPassTheirExemptPermission()
        {
            // Each filter is checked with its own exempt name and an empty grant list; the test
            // does not claim the two share exempt names.
            Assert.True(AccessConfigurationManager.FilterByPermission(new CommandType { RequiredPermissionName = "TianJingDoorCloseCsp" }, new string[0]));
            Assert.True(AccessEntityTypeCache.HasPermission(new CommandType { RequiredPermissionName = "None" }, new string[0]));
        }
    }
}
