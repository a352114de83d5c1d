/*
 * Exercises the EFEM runtime's host protocol end to end. Most tests open a HostClient session,
 * send a command string, check its immediate ACK, CAN or NAK reply, then read ahead to the INF or
 * EVT frame that carries the answer. Some tests first change runtime state directly (entity
 * initialization flags, system config items, device calls) to provoke or suppress a push. Quiet
 * proves a frame was not sent, Output waits for a digital output to settle, and Poll refreshes a
 * view model on demand.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.IOCore;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using EFEM.RT.Backends;
using EFEM.RT.Devices.Flipper;
using EFEM.RT.Tasks;
using EfemRT.Backends;
using MECF.Framework.Common.Equipment;
using Xunit;

namespace EFEM.RT.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, which these need because they share IO
    /// points, config items and the host link.
    /// </summary>
    [Collection("Runtime")]
    public class StatusTests
    {
        /// <summary>The frames of the next half second, closed by a query's answer (a read timeout can't be relied on here).</summary>
        private static string[] Quiet(HostClient host)
        {
            Thread.Sleep(500);
            // Only entries appended to Seen after this count are returned, so earlier traffic
            // cannot make a later absence check fail.
            int seen = host.Seen.Count;
            // The GET:MODE query is always answered, so reading up to its INF:MODE reply bounds
            // the window with a frame that is sure to come.
            host.Send("GET:MODE");
            host.ReadUntil("INF:MODE");
            return host.Seen.Skip(seen).ToArray();
        }

        private static bool Output(string name, bool value)
        {
            // Up to 20 checks 50 ms apart, about one second in all, because the output may change
            // after the command is acknowledged.
            for (int i = 0; i < 20 && IO.DO[name].Value != value; i++)
                Thread.Sleep(50);
            // Returns the last reading instead of throwing, so a timeout shows up as a failed
            // Assert.True in the caller.
            return IO.DO[name].Value == value;
        }

        private static void Poll(object viewModel)
        {
            // Poll is a non-public instance method taking no arguments; calling it directly fills
            // the view's properties before the assertions read them.
            viewModel.GetType().GetMethod("Poll", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(viewModel, null);
        }

        [Fact]
        public void AlarmIsReportedQueriedAndCleared()
        {
            using (var host = new HostClient().Handshake())
            {
                Assert.Equal("ACK:INIT", host.Command("MOV:INIT"));
                // Initialization is reported by a separate INF:INIT frame, so the test waits
                // longer for it than for ordinary replies.
                Assert.Equal("INF:INIT", host.ReadUntil("INF:INIT", 60000));
                // A transfer to the buffer before it is mapped: the buffer posts an alarm.
                DEVICE.GetDevice<EFEM.RT.Devices.Buffer>("Buffer1").IsEnableTransferWafer(out _);
                // The unsolicited alarm frame carries the message text, then System as its source.
                Assert.Equal("INF:ERROR/Buffer1 not mapped/System", host.ReadUntil("INF:ERROR/Buffer1"));
                Assert.Equal("ACK:ERROR", host.Command("GET:ERROR"));
                // A GET:ERROR query answers with the fixed INTERNAL/UNDEFINITION fields rather
                // than repeating the posted alarm.
                Assert.Equal("INF:ERROR/INTERNAL/UNDEFINITION", host.ReadUntil("INF:ERROR"));
                Assert.Equal("ACK:ERROR/CLEAR/SYSTEM", host.Command("SET:ERROR/CLEAR/SYSTEM"));
                Assert.Equal("ACK:ERROR", host.Command("GET:ERROR"));
                // After SET:ERROR/CLEAR/SYSTEM the query's answer has no fields after ERROR.
                Assert.Equal("INF:ERROR", host.ReadUntil("INF:ERROR"));
            }
        }

        [Fact]
        public void FixedQueriesAnswer()
        {
            using (var host = new HostClient().Handshake())
            {
                // An unsupported query is refused with CAN and the NOFUNC reason, whereas the slot
                // count and wafer size commands get NAK.
                Assert.Equal("CAN:CLAMP|NOFUNC", host.Command("GET:CLAMP"));
                Assert.Equal("ACK:MODE", host.Command("GET:MODE"));
                Assert.Equal("INF:MODE/AUTO", host.ReadUntil("INF:MODE"));
                Assert.Equal("ACK:TRANSREQ", host.Command("GET:TRANSREQ"));
                Assert.Equal("INF:TRANSREQ/LOAD", host.ReadUntil("INF:TRANSREQ"));
                Assert.Equal("NAK:SLOTSNUM/P1", host.Command("GET:SLOTSNUM/P1"));
                Assert.Equal("NAK:WAFERSIZE/P1/WS8", host.Command("SET:WAFERSIZE/P1/WS8"));
            }
        }

        [Fact]
        public void VersionIsTheAssemblyVersionWithTodaysDate()
        {
            using (var host = new HostClient().Handshake())
            {
                Assert.Equal("ACK:STATE/VER", host.Command("GET:STATE/VER"));
                var now = DateTime.Now;
                // Month and day are not zero-padded, so a single-digit month appears as one digit
                // inside the parentheses.
                Assert.Equal($"INF:STATE/VER/{typeof(EfemEntity).Assembly.GetName().Version}({now.Year}-{now.Month}-{now.Day})", host.ReadUntil("INF:STATE"));
            }
        }

        [Fact]
        public void ThicknessIsSetAndReadPerPort()
        {
            var lp2 = Singleton<EntityFactory>.Instance.GetEntity("LP2");
            // The flag is saved here and restored after the session, so other tests see LP2 as
            // they found it.
            bool initialized = lp2.Initialized;
            lp2.Initialized = true; // as after MOV:INIT
            using (var host = new HostClient().Handshake())
            {
                Assert.Equal("ACK:THICKNESS/P2/THIN", host.Command("SET:THICKNESS/P2/THIN"));
                Assert.Equal("ACK:THICKNESS/P2", host.Command("GET:THICKNESS/P2"));
                Assert.Equal("INF:THICKNESS/P2/THIN", host.ReadUntil("INF:THICKNESS"));
                Assert.Equal("ACK:THICKNESS/P2/THICK", host.Command("SET:THICKNESS/P2/THICK"));
                // STOWER names the signal tower, not a port, so the thickness query is refused
                // with PARAM_NG.
                Assert.Equal("CAN:THICKNESS/STOWER|PARAM_NG", host.Command("GET:THICKNESS/STOWER"));
            }
            lp2.Initialized = initialized;
        }

        [Fact]
        public void SignalTowerLampDrivesItsOutput()
        {
            using (var host = new HostClient().Handshake())
            {
                Assert.Equal("ACK:SIGOUT/STOWER/RED/ON", host.Command("SET:SIGOUT/STOWER/RED/ON"));
                Assert.Equal("INF:SIGOUT/STOWER/RED/ON", host.ReadUntil("INF:SIGOUT"));
                Assert.True(Output("DO_SignalTowerRed", true));
                Assert.Equal("ACK:SIGOUT/STOWER/RED/OFF", host.Command("SET:SIGOUT/STOWER/RED/OFF"));
                Assert.True(Output("DO_SignalTowerRed", false));
                // BLINK is not an accepted state for BUZZER1, so the command is refused with
                // PARAM_NG.
                Assert.Equal("CAN:SIGOUT/STOWER/BUZZER1/BLINK|PARAM_NG", host.Command("SET:SIGOUT/STOWER/BUZZER1/BLINK"));
            }
        }

        [Fact]
        public void EventSwitchGatesThePortStatusPush()
        {
            var efem = Singleton<EfemEntity>.Instance;
            efem.SetInitialize(ModuleName.LP2, false);
            // Setting the flag false and then true gives LP2 a fresh initialization, after which
            // its status is pushed.
            efem.SetInitialize(ModuleName.LP2, true); // as after MOV:INIT
            using (var host = new HostClient().Handshake())
            {
                Assert.NotNull(host.ReadUntil("EVT:SIGSTAT/P2/", 3000));
                Assert.Equal("ACK:EVENT/PORT/OFF", host.Command("SET:EVENT/PORT/OFF"));
                // The GET answer appends the switch's current state, here OFF, after the name
                // given in the query.
                Assert.Equal("ACK:EVENT/PORT/ON", host.Command("GET:EVENT/PORT/ON"));
                Assert.Equal("INF:EVENT/PORT/ON/OFF", host.ReadUntil("INF:EVENT"));
                Assert.Equal("ACK:SIGOUT/P2/LOAD/ON", host.Command("SET:SIGOUT/P2/LOAD/ON"));
                // With the PORT event switched off, turning on the load lamp must produce no
                // EVT:SIGSTAT frame for P2.
                Assert.False(Quiet(host).Any(x => x.StartsWith("EVT:SIGSTAT/P2/")));
                Assert.Equal("ACK:EVENT/PORT/ON", host.Command("SET:EVENT/PORT/ON"));
                string push = host.ReadUntil("EVT:SIGSTAT/P2/", 3000);
                // The fourth slash-separated field is parsed as hex and bit 2 is tested; for
                // example 0C gives 0x0C & 4 = 4, so the check passes.
                Assert.Equal(1u << 2, Convert.ToUInt32(push.Split('/')[3], 16) & (1u << 2)); // load lamp
                Assert.Equal("ACK:SIGOUT/P2/LOAD/OFF", host.Command("SET:SIGOUT/P2/LOAD/OFF"));
            }
        }

        [Fact]
        public void EventQueryNeedsKnownNames()
        {
            using (var host = new HostClient().Handshake())
            {
                Assert.Equal("CAN:EVENT/DOOR/ON|PARAM_NG", host.Command("GET:EVENT/DOOR/ON"));
                // Both an unknown event name (DOOR) and an unknown switch value (MAYBE) are
                // refused with PARAM_NG.
                Assert.Equal("CAN:EVENT/PORT/MAYBE|PARAM_NG", host.Command("SET:EVENT/PORT/MAYBE"));
            }
        }

        [Fact]
        public void AlarmReportFollowsTheSettingAndNamesThePort()
        {
            using (var host = new HostClient().Handshake())
            {
                SC.SetItemValue("System.IsErrorReportEnable", false);
                EV.PostAlarmLog("LP2", "held");
                Assert.False(Quiet(host).Any(x => x.StartsWith("INF:ERROR/held")));
                SC.SetItemValue("System.IsErrorReportEnable", true);
                // Once reporting is enabled the alarm frame arrives, and the source LP2 is written
                // as port P2.
                Assert.Equal("INF:ERROR/held/P2", host.ReadUntil("INF:ERROR/held"));
            }
        }

        [Fact]
        public void FlipperMonitorDrivesTheClamp()
        {
            var flipper = DEVICE.GetDevice<JetFlipper>("Flipper");
            Assert.True(flipper.Clamp(true));
            // The output is checked while it is still on, since the clamp has not reached its
            // closed state.
            Assert.True(Output("DO_FlipperClampStartStop", true)); // clamp not closed yet
            flipper.Reset();
            // Reset drives the clamp output back off.
            Assert.True(Output("DO_FlipperClampStartStop", false));
        }

        [Fact]
        public void ConnectionViewShowsTheHostSession()
        {
            using (var host = new HostClient().Handshake())
            {
                var view = new ConnectionViewModel();
                Poll(view);
                // An open host session makes the view report communication ready, connected,
                // online and not on hold.
                Assert.True(view.IsCommunicationReady);
                Assert.Equal("Connected", view.ServerStatus);
                Assert.True(view.IsOnlineMode);
                Assert.False(view.IsHold);
            }
        }

        [Fact]
        public void IoViewShowsEveryPointOfBothCards()
        {
            var view = new IOMonitorViewModel();
            Poll(view);
            // The lists must have exactly one entry per DI and DO point.
            Assert.Equal(IO.DI.Count, view.DiItemList.Count);
            Assert.Equal(IO.DO.Count, view.DoItemList.Count);
            // These two inputs are expected to read true and false in the test IO state.
            Assert.True(view.DiItemList.Single(x => x.Name == "DI_EFEMPowerON").BoolValue);
            Assert.False(view.DiItemList.Single(x => x.Name == "DI_IONAlarmSIGNAL").BoolValue);
        }
    }
}
