/*
 * Tests drive the EFEM runtime as its TCP host would, sending MOV, SET and GET frames through
 * HostClient and checking the ACK, INF, ABS and CAN answers. The runtime runs in this process, so
 * the tests can also read the WaferManager and RouteManager singletons directly. OpenP3 prepares
 * the system once for the class. Each test then opens its own handshaken connection. Run sends a
 * command, asserts its ACK and then waits for the INF or ABS; Done applies Run to a series of
 * commands, and Track turns GET:STATE/TRACK into its digit string. The tests share the same slots,
 * so each one has to put every wafer back.
 */
using System;
using System.Threading;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using EFEM.RT.Modules;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using Xunit;

namespace EFEM.RT.Tests
{
    /// <summary>
    /// The robot and transfer jobs as a host runs them. The system is initialised, P3 (the Hirata
    /// port, mapped 1..24 full, 25 empty) opened, BF1 mapped and the load lock ATM door opened once for the class; P3 is closed
    /// after it. Each test leaves the blades, the aligner, load locks, buffer and P3's slots as it
    /// found them.
    /// </summary>
    [Collection("Runtime")]
    public class RobotTests : IClassFixture<RobotTests.OpenP3>
    {
        /// <summary>
        /// xUnit builds this class fixture once, before the first test in the class, and disposes
        /// it after the last one.
        /// </summary>
        public sealed class OpenP3 : IDisposable
        {
            public OpenP3()
            {
                using (var host = new HostClient().Handshake())
                {
                    // INIT comes first and gets 60 seconds, because opening P3, mapping BF1 and
                    // moving the robot all assume a system that has been initialised.
                    Assert.Equal("INF:INIT", Run(host, "MOV:INIT", 60000));
                    Assert.Equal("INF:OPEN/P3", Run(host, "MOV:OPEN/P3"));
                    Assert.Equal("INF:WAFSH/BF1", Run(host, "MOV:WAFSH/BF1"));
                    // The LLA ATM door is opened here, so tests that reach the load lock find it
                    // open unless they close it themselves.
                    Assert.Equal("ACK:USDEFINE/LLA/AtmDoor/1", host.Command("SET:USDEFINE/LLA/AtmDoor/1"));
                }
                // A buffer mapped before answers WAFSH at once (WafshTask waits on CheckAcked(9), a
                // message no one posts), while the robot maps it again.
                Thread.Sleep(300);
                // This loop polls every 100 ms and has no upper bound, so if the route never
                // becomes idle, class setup hangs.
                while (!Singleton<RouteManager>.Instance.IsIdle)
                    Thread.Sleep(100);
            }

            /// <summary>
            /// Closing P3 needs a new handshaken connection. The result of Run is not asserted, so
            /// a failed close does not fail the class.
            /// </summary>
            public void Dispose()
            {
                using (var host = new HostClient().Handshake())
                    Run(host, "MOV:CLOSE/P3");
            }
        }

        /// <summary>Sends a command, expects its ACK and returns its INF or ABS.</summary>
        private static string Run(HostClient host, string command, int timeoutMs = 20000)
        {
            // The body is the command without its four-character prefix; for example,
            // "MOV:OPEN/P3" gives "OPEN/P3", and the ACK, INF and ABS frames are all matched
            // against it.
            string body = command.Substring(4);
            // Command returns the first ACK, NAK or CAN whose body starts with the command's first
            // path segment. A NAK or CAN therefore fails the test here, before any waiting.
            Assert.Equal("ACK:" + body, host.Command(command));
            // The loop polls in 500 ms reads until the deadline passes. Frames that match neither
            // prefix are dropped, and they are not added to Seen.
            for (var end = DateTime.Now.AddMilliseconds(timeoutMs); DateTime.Now < end;)
            {
                string frame = host.Read(500);
                // The match is on a prefix, so an ABS that carries a trailing "|ERROR/…" still
                // counts, and tests check it with StartsWith.
                if (frame != null && (frame.StartsWith("INF:" + body) || frame.StartsWith("ABS:" + body)))
                    return frame;
            }
            // A timeout gives null, and Done's equality assert then reports it as a missing INF.
            return null;
        }

        /// <summary>Runs each command and expects its INF.</summary>
        private static void Done(HostClient host, params string[] commands)
        {
            // Commands run strictly one after another, and the first one that does not end in its
            // own INF stops the sequence.
            foreach (string command in commands)
                Assert.Equal("INF:" + command.Substring(4), Run(host, command));
        }

        /// <summary>
        /// Substring(16) removes "INF:STATE/TRACK/" (4 + 12 characters), which leaves digits such
        /// as "110000" when both blades hold a wafer.
        /// </summary>
        private static string Track(HostClient host) => Run(host, "GET:STATE/TRACK").Substring(16);

        private static WaferManager Wafers => Singleton<WaferManager>.Instance;

        /// <summary>
        /// Each robot initialisation, origin search or home must finish with INF when run on its
        /// own.
        /// </summary>
        [Theory]
        [InlineData("MOV:INIT/ROB")]
        [InlineData("MOV:ORGSH/ROB")]
        [InlineData("MOV:HOME/ROB")]
        public void RobotInitOriginSearchAndHomeEndWithInf(string command)
        {
            using (var host = new HostClient().Handshake())
                Done(host, command);
        }

        [Fact]
        public void WaferPickedFromSlot1AndPlacedInSlot2ShowsInTrackAndMap()
        {
            using (var host = new HostClient().Handshake())
            {
                string wafer = Wafers.GetWaferID(ModuleName.LP3, 0);
                Done(host, "MOV:LOAD/P302/ARM1", "MOV:LOAD/P301/ARM2");
                Assert.Equal("110000", Track(host)); // ARM1 (robot slot 1) first, then ARM2
                Done(host, "MOV:UNLOAD/P302/ARM2");
                Assert.Equal("100000", Track(host));
                Assert.Equal(wafer, Wafers.GetWaferID(ModuleName.LP3, 1));
                // With ARM1 still holding P302's wafer, the map reads slot 1 as 0 and the slots
                // after it as 1.
                Assert.StartsWith("INF:MAPDT/P3/01111", Run(host, "GET:MAPDT/P3"));
                Done(host, "MOV:UNLOAD/P301/ARM1");
                Assert.Equal("000000", Track(host));
            }
        }

        [Fact]
        public void BothArmsPickAndPlaceTwoSlots()
        {
            using (var host = new HostClient().Handshake())
            {
                // ARM3 picks with both blades. Afterwards both track digits are set and slot index
                // 1 is empty, so P301 and P302 were both taken.
                Done(host, "MOV:LOAD/P301/ARM3");
                Assert.Equal("110000", Track(host));
                Assert.True(Wafers.CheckNoWafer(ModuleName.LP3, 1));
                // Thickness identification is off, so an arm's differing thickness type is no bar.
                SC.SetItemValue("CarrierInfo.UpperThicknessType", "THIN");
                // The finally block restores THICK even if the unload fails, so later tests keep
                // the usual thickness setting.
                try
                {
                    Done(host, "MOV:UNLOAD/P301/ARM3");
                }
                finally
                {
                    SC.SetItemValue("CarrierInfo.UpperThicknessType", "THICK");
                }
                Assert.Equal("000000", Track(host));
            }
        }

        [Fact]
        public void AlignerTakesAWaferAndGivesItBack()
        {
            using (var host = new HostClient().Handshake())
            {
                // The wafer goes from P301 to ARM2 to the aligner, and then from the aligner back
                // to P301 on ARM1.
                Done(host, "MOV:LOAD/P301/ARM2", "MOV:UNLOAD/ALIGN/ARM2");
                Assert.True(Wafers.CheckHasWafer(ModuleName.Aligner, 0));
                Done(host, "MOV:LOAD/ALIGN/ARM1", "MOV:UNLOAD/P301/ARM1");
                Assert.True(Wafers.CheckNoWafer(ModuleName.Aligner, 0));
            }
        }

        /// <summary>Online, a load lock or buffer slot gives a processed wafer and takes one away (the process side's).</summary>
        [Theory]
        [InlineData("LLA")]
        [InlineData("BF11")]
        public void LoadLockAndBufferTradeWafersWithTheProcessSide(string station)
        {
            // The wafer that the station gives is returned to the same station, so the blades and
            // the station end as they started.
            using (var host = new HostClient().Handshake())
            {
                Done(host, $"MOV:LOAD/{station}/ARM1");
                Assert.Equal("100000", Track(host));
                Done(host, $"MOV:UNLOAD/{station}/ARM1");
                Assert.Equal("000000", Track(host));
            }
        }

        /// <summary>SET:USDEFINE drives the load lock doors; the robot reaches a load lock only through an open ATM door.</summary>
        [Fact]
        public void UserDefineDoorsGateTheLoadLock()
        {
            using (var host = new HostClient().Handshake())
            {
                // Once LLB's door is set to 0, the signal word reads all zeros and a LOAD from LLA
                // aborts with ERROR.
                Assert.Equal("ACK:USDEFINE/LLB/AtmDoor/0", host.Command("SET:USDEFINE/LLB/AtmDoor/0"));
                Assert.Equal("EVT:SIGSTAT/System/00000000/00000000", host.ReadUntil("EVT:SIGSTAT/System/"));
                Assert.StartsWith("ABS:LOAD/LLA/ARM1|ERROR/", Run(host, "MOV:LOAD/LLA/ARM1"));
                // The abort leaves an error that would cancel later commands, so it is cleared
                // before the door is reopened.
                Assert.Equal("ACK:ERROR/CLEAR/ALL", host.Command("SET:ERROR/CLEAR/ALL"));
                Assert.Equal("ACK:USDEFINE/LLA/AtmDoor/1", host.Command("SET:USDEFINE/LLA/AtmDoor/1"));
                // Reopening LLA's door sets one bit (00000010), and after that the same LOAD and
                // UNLOAD complete.
                Assert.Equal("EVT:SIGSTAT/System/00000010/00000000", host.ReadUntil("EVT:SIGSTAT/System/"));
                Done(host, "MOV:LOAD/LLA/ARM1", "MOV:UNLOAD/LLA/ARM1");
            }
        }

        [Fact]
        public void GotoEndsWhenTheRobotIsReady()
        {
            using (var host = new HostClient().Handshake())
                Done(host, "MOV:GOTO/P301/ARM1");
        }

        /// <summary>The pick arm takes the slot's wafer, the place arm's wafer goes in; a robot fault ends in ABS.</summary>
        [Fact]
        public void ChangeExchangesTheSlotsWaferWithThePlaceArms()
        {
            using (var host = new HostClient().Handshake())
            {
                Done(host, "MOV:LOAD/P302/ARM2");
                string inSlot = Wafers.GetWaferID(ModuleName.LP3, 0), onArm = Wafers.GetWaferID(ModuleName.Robot, 0);
                // ARM1 picks P301's wafer and ARM2 places its own wafer into P301, which leaves
                // only ARM1 loaded ("100000").
                Done(host, "MOV:CHANGE/P301/ARM1/ARM2");
                Assert.Equal("100000", Track(host));
                Assert.Equal(inSlot, Wafers.GetWaferID(ModuleName.Robot, 1));
                Assert.Equal(onArm, Wafers.GetWaferID(ModuleName.LP3, 0));
                Assert.StartsWith("ABS:CHANGE/P302/ARM2/ARM1|ERROR/", Run(host, "MOV:CHANGE/P302/ARM2/ARM1")); // slot 2 is empty
                // The robot error and the system error are both cleared before ARM1 puts its wafer
                // into P302.
                Assert.Equal("ACK:ERROR/CLEAR/ROB", host.Command("SET:ERROR/CLEAR/ROB"));
                Assert.Equal("ACK:ERROR/CLEAR/ALL", host.Command("SET:ERROR/CLEAR/ALL"));
                Done(host, "MOV:UNLOAD/P302/ARM1");
            }
        }

        [Fact]
        public void TransMovesAWaferFromSlot1ToTheAlignerAndBack()
        {
            using (var host = new HostClient().Handshake())
            {
                // The TRANS fields are taken as source, pick arm, place arm and destination, so
                // one command carries the wafer all the way.
                Done(host, "MOV:TRANS/P301/ARM2/ARM2/ALIGN");
                Assert.True(Wafers.CheckNoWafer(ModuleName.LP3, 0) && Wafers.CheckHasWafer(ModuleName.Aligner, 0));
                Done(host, "MOV:TRANS/ALIGN/ARM1/ARM1/P301");
                Assert.True(Wafers.CheckHasWafer(ModuleName.LP3, 0) && Wafers.CheckNoWafer(ModuleName.Aligner, 0));
            }
        }

        [Fact]
        public void MpntPlacesIntoALoadLockAndPicksBackInSteps()
        {
            using (var host = new HostClient().Handshake())
            {
                Done(host, "MOV:LOAD/P301/ARM1", "MOV:MPNT/LLA/P1/ARM1", "MOV:MPNT/LLA/P4/ARM1");
                Assert.Equal("000010", Track(host));
                Done(host, "MOV:MPNT/LLA/G1/ARM1", "MOV:MPNT/LLA/G4/ARM1");
                Assert.Equal("100000", Track(host));
                Done(host, "MOV:UNLOAD/P301/ARM1");
            }
        }

        /// <summary>ALIGN2 drives CoolingBuffer2; ALIGN and LIFT need a buffer module, and ALIGN… names the aligner here.</summary>
        [Fact]
        public void Align2RunsAndAlignAndLiftFindNoBuffer()
        {
            using (var host = new HostClient().Handshake())
            {
                // ALIGN2 on WS8 must finish, while ALIGN and LIFT aimed at ALIGN are cancelled
                // with PARAM_NG before any motion starts.
                Done(host, "MOV:ALIGN2/WS8");
                Assert.Equal("CAN:ALIGN/ALIGN|PARAM_NG", host.Command("MOV:ALIGN/ALIGN"));
                Assert.Equal("CAN:LIFT/ALIGN/UP|PARAM_NG", host.Command("MOV:LIFT/ALIGN/UP"));
            }
        }

        [Fact]
        public void HoldStopsAMotionAndRestartLiftsTheHold()
        {
            using (var host = new HostClient().Handshake())
            {
                // GOTO is sent without waiting for its answer, so HOLD arrives while the robot is
                // moving. Command skips GOTO's ACK because it matches on "HOLD".
                host.Send("MOV:GOTO/P301/ARM1");
                Assert.Equal("ACK:HOLD", host.Command("MOV:HOLD"));
                Assert.Equal("INF:HOLD", host.ReadUntil("INF:HOLD"));
                // While the hold is in place, new motions are cancelled with HOLD until RESTR
                // lifts it.
                Assert.Equal("CAN:GOTO/P301/ARM1|HOLD", host.Command("MOV:GOTO/P301/ARM1"));
                Assert.Equal("ACK:RESTR", host.Command("MOV:RESTR"));
                Done(host, "MOV:GOTO/P301/ARM1");
            }
        }

        [Fact]
        public void AbortHomesAHeldRobot()
        {
            using (var host = new HostClient().Handshake())
            {
                // GOTO and HOLD are both sent without waiting, so ABORT reaches a robot that is
                // moving or held.
                host.Send("MOV:GOTO/P301/ARM1");
                host.Send("MOV:HOLD");
                Assert.Equal("ACK:ABORT", host.Command("MOV:ABORT"));
                Assert.Equal("INF:HOLD", host.ReadUntil("INF:HOLD")); // homed
                Assert.Equal("INF:ABORT", host.ReadUntil("INF:ABORT"));
                Done(host, "MOV:GOTO/P301/ARM1"); // the hold is lifted
            }
        }

        [Fact]
        public void EmsStopsTheRobotAndLatches()
        {
            using (var host = new HostClient().Handshake())
            {
                try
                {
                    // After EMS, every motion command is cancelled with EMS.
                    Done(host, "MOV:EMS");
                    Assert.Equal("CAN:GOTO/P301/ARM1|EMS", host.Command("MOV:GOTO/P301/ARM1"));
                }
                finally
                {
                    // The flag is reset directly on the singleton because no host command in these
                    // tests lifts it.
                    Singleton<RouteManager>.Instance.IsEMSStop = false; // it holds until a restart
                }
            }
        }

        [Fact]
        public void ErrorClearOfRobotAndSystemLetsCommandsRunAgain()
        {
            using (var host = new HostClient().Handshake())
            {
                Assert.StartsWith("ABS:MPNT/LLA/G4/ARM1|ERROR/", Run(host, "MOV:MPNT/LLA/G4/ARM1")); // no wafer to take
                // While an error is pending, motions are cancelled with ERROR until both the robot
                // and the system are cleared.
                Assert.Equal("CAN:GOTO/P301/ARM1|ERROR", host.Command("MOV:GOTO/P301/ARM1"));
                Assert.Equal("ACK:ERROR/CLEAR/ROB", host.Command("SET:ERROR/CLEAR/ROB"));
                Assert.Equal("ACK:ERROR/CLEAR/ALL", host.Command("SET:ERROR/CLEAR/ALL"));
                Done(host, "MOV:GOTO/P301/ARM1");
            }
        }

        [Fact]
        public void ClampGripsAndReleasesOneArmOrBoth()
        {
            // ARM3 acts on both blades; every clamp command must end in INF.
            using (var host = new HostClient().Handshake())
                Done(host, "SET:CLAMP/ARM1/ON", "SET:CLAMP/ARM2/OFF", "SET:CLAMP/ARM3/ON");
        }

        /// <summary>
        /// Each of these is cancelled with PARAM_NG because its target or arm does not parse.
        /// </summary>
        [Theory]
        [InlineData("MOV:LOAD/P1.01/ARM2")]
        [InlineData("MOV:LOAD/P1/ARM2")]
        [InlineData("MOV:LOAD/P501/ARM2")]
        [InlineData("MOV:LOAD/P301/ARM4")]
        [InlineData("MOV:GOTO/XYZ/ARM2")]
        public void TargetOrArmThatDoesNotParseIsRefused(string command)
        {
            using (var host = new HostClient().Handshake())
                Assert.Equal($"CAN:{command.Substring(4)}|PARAM_NG", host.Command(command));
        }

        /// <summary>A pick needs a wafer in the slot and a free blade, a place the reverse; MPNT checks ARM1 at robot slot 1.</summary>
        [Fact]
        public void SlotsAndBladesAreCheckedBeforeAMove()
        {
            using (var host = new HostClient().Handshake())
            {
                // Slot 25 is empty and both blades are free, so the pick and the place are each
                // cancelled with NONWAF.
                Assert.Equal("CAN:LOAD/P325/ARM2|NONWAF", host.Command("MOV:LOAD/P325/ARM2"));
                Assert.Equal("CAN:UNLOAD/P325/ARM2|NONWAF", host.Command("MOV:UNLOAD/P325/ARM2"));
                Done(host, "MOV:LOAD/P301/ARM2");
                // With ARM2 loaded and P302 full, both moves are cancelled with WAFER: the blade
                // cannot take another wafer and the slot cannot receive one.
                Assert.Equal("CAN:LOAD/P302/ARM2|WAFER", host.Command("MOV:LOAD/P302/ARM2"));
                Assert.Equal("CAN:UNLOAD/P302/ARM2|WAFER", host.Command("MOV:UNLOAD/P302/ARM2"));
                // GB with a loaded ARM2 is refused with WAFER, and PB with an empty ARM1 is
                // refused with NONWAF.
                Assert.Equal("CAN:MPNT/LLA/GB/ARM2|WAFER", host.Command("MOV:MPNT/LLA/GB/ARM2"));
                Assert.Equal("CAN:MPNT/LLA/PB/ARM1|NONWAF", host.Command("MOV:MPNT/LLA/PB/ARM1"));
                Done(host, "MOV:UNLOAD/P301/ARM2");
            }
        }

        [Fact]
        public void RobotCommandsWaitForInitAndHoldCommandsForTheirState()
        {
            using (var host = new HostClient().Handshake())
            {
                // INIT/ROB is sent without waiting, so the LOAD arrives while initialisation is
                // still running and is cancelled with NOINITCMPL.
                host.Send("MOV:INIT/ROB");
                Assert.Equal("CAN:LOAD/P301/ARM2|NOINITCMPL", host.Command("MOV:LOAD/P301/ARM2"));
                Assert.Equal("INF:INIT/ROB", host.ReadUntil("INF:INIT/ROB"));
                // On an idle robot that is not held, HOLD, ABORT and RESTR are each cancelled with
                // their own reason.
                Assert.Equal("CAN:HOLD|NOTINMOTION", host.Command("MOV:HOLD"));
                Assert.Equal("CAN:ABORT|CMPL", host.Command("MOV:ABORT"));
                Assert.Equal("CAN:RESTR|NOHOLD", host.Command("MOV:RESTR"));
            }
        }
    }
}
