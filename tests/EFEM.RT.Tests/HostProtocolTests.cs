/*
 * Checks the host session against the shared runtime: the READY/COMM handshake, a bare NAK for an
 * unsupported command type, and a second connection closing the first.
 */
using Xunit;

namespace EFEM.RT.Tests
{
    [Collection("Runtime")]
    public class HostProtocolTests
    {
        [Fact]
        public void HostGetsReadyAndCompletesTheHandshake()
        {
            using (var host = new HostClient())
            {
                // Read, not Handshake: the very first frame on a fresh connection must itself be
                // INF:READY/COMM.
                Assert.Equal("INF:READY/COMM", host.Read());
                host.Send("ACK:READY/COMM");
                Assert.Equal("NAK:NOSUCH/P1", host.Command("MOV:NOSUCH/P1"));

                // A second host replaces the first session.
                using (var second = new HostClient().Handshake())
                {
                    // A null with Closed set means the runtime closed the old socket, not that the
                    // read timed out.
                    Assert.Null(host.Read(2000));
                    Assert.True(host.Closed);
                    Assert.StartsWith("ACK:MODE", second.Command("GET:MODE"));
                }
            }
        }

        [Fact]
        public void UnsupportedCommandTypeIsRefusedWithNak()
        {
            using (var host = new HostClient().Handshake())
                Assert.Equal("NAK:INIT", host.Command("SET:INIT"));
        }
    }
}
