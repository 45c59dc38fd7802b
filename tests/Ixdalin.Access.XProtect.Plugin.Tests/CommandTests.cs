/*
 * Checks command execution on a connected host. A command runs when the target device's type
 * offers it, and is refused with a message naming the device otherwise. A GRANT at a reader with
 * no pending access request fails as expired.
 */
using Xunit;

namespace Ixdalin.Access.XProtect.Plugin.Tests
{
    public class CommandTests
    {
        [Fact]
        public void Commands_RunWhenTheDeviceTypeListsThem_AndAGrantWithoutRequestHasExpired()
        {
            using (var host = PluginHost.Connected())
            {
                var commands = host.System.CommandManager;

                Assert.True(commands.ExecuteCommand("DOOR1", "UNLOCK", "operator").Success);

                var unsupported = commands.ExecuteCommand("RDR1", "UNLOCK", "operator");
                Assert.False(unsupported.Success);
                Assert.Equal("Command 'UNLOCK' is not supported by device 'Main door reader'", unsupported.Message);

                // No access request was raised at RDR2 in this test, so GRANT has nothing to
                // answer.
                var expired = commands.ExecuteCommand("RDR2", "GRANT", "operator");
                Assert.False(expired.Success);
                Assert.Equal("Request expired", expired.Message);
            }
        }
    }
}
