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
                Assert.Equal("INF:READY/COMM", host.Read());
                host.Send("ACK:READY/COMM");
                Assert.Equal("NAK:NOSUCH/P1", host.Command("MOV:NOSUCH/P1"));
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
