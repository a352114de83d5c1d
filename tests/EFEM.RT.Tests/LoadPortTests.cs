/*
 * Drives each load-port job over the host protocol against the one runtime of the run, then checks
 * the answer frames, the SIGSTAT words and the port devices read straight from DEVICE. Host opens
 * a handshaken connection and runs the system MOV:INIT on its first call; Run sends a command and
 * waits for its INF or ABS; Input edits the device-state file to act as sensors. RouteIdle and
 * Operation drive the UI operations through OP and the event manager. Tests put back any input
 * they change in finally blocks, so a failed assert doesn't leave a port empty or in error for the
 * next test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.Util;
using Aitex.Sorter.Common;
using EFEM.RT.Modules;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using Xunit;

namespace EFEM.RT.Tests
{
    /// <summary>
    /// The port jobs on the three port types that ship: P1 OpenStageJet with a barcode reader, P2 the
    /// SMIF port with its smart-tag reader, P3 the Hirata port on its serial line. Each test leaves
    /// the ports as it found them: homed, undocked, unclamped, carrier on.
    /// </summary>
    [Collection("Runtime")]
    public class LoadPortTests
    {
        /// <summary>
        /// Static, so shared by every test of the class in the process; it is set after the first
        /// MOV:INIT so later hosts skip the 60-second initialisation.
        /// </summary>
        private static bool _initialized;

        /// <summary>A host; the first one of the run initialises the system (MOV:INIT).</summary>
        private static HostClient Host()
        {
            // Each call opens a new connection, and a new host replaces the previous session, so a
            // test works through one host at a time.
            var host = new HostClient().Handshake();
            if (!_initialized)
                Assert.Equal("INF:INIT", Run(host, "MOV:INIT", 60000));
            _initialized = true;
            return host;
        }

        /// <summary>Sends a command, expects its ACK and returns its INF or ABS.</summary>
        private static string Run(HostClient host, string command, int timeoutMs = 20000)
        {
            // The command minus its four-character type prefix: "MOV:HOME/P1" gives "HOME/P1",
            // which the ACK, INF and ABS frames are matched on.
            string body = command.Substring(4);
            Assert.Equal("ACK:" + body, host.Command(command));
            // Reads in 500 ms slices until the deadline; an empty slice gives null and the loop
            // keeps polling instead of giving up at the first quiet moment.
            for (var end = DateTime.Now.AddMilliseconds(timeoutMs); DateTime.Now < end;)
            {
                string frame = host.Read(500);
                // StartsWith, not Equals: answers may carry more after the body, as
                // ABS:UNLOCK/P3|ERROR/UNDEFINITION/ or INF:CSTID/P1/CST-LP1 for GET:CSTID/P1.
                if (frame != null && (frame.StartsWith("INF:" + body) || frame.StartsWith("ABS:" + body)))
                    return frame;
                // Other frames, such as EVT pushes, are kept in Seen; that is why tests read
                // host.Seen.Last() after Run to get the push sent just before the answer.
                if (frame != null)
                    host.Seen.Add(frame);
            }
            // Null on timeout, so the caller's Assert.Equal fails and shows the frame it expected.
            return null;
        }

        /// <summary>Reads pushes until an EVT:SIGSTAT of the unit whose first word, masked, has the value.</summary>
        private static bool Pushed(HostClient host, string unit, uint mask, uint value)
        {
            // ReadUntil files each frame in Seen and returns null once 20 s pass with no SIGSTAT
            // push for the unit, which ends the loop with false; pushes whose masked word differs
            // are skipped.
            for (string f; (f = host.ReadUntil("EVT:SIGSTAT/" + unit + "/")) != null;)
                if ((Word(f, 0) & mask) == value)
                    return true;
            return false;
        }

        /// <summary>
        /// Fields split on '/': for "INF:SIGSTAT/P2/000002C1/80000013", index 0 picks field 2,
        /// "000002C1", parsed as hex to 0x2C1; index 1 picks the last field.
        /// </summary>
        private static uint Word(string sigstat, int index) => Convert.ToUInt32(sigstat.Split('/')[index + 2], 16);

        /// <summary>
        /// Goes through Run, so it also asserts ACK:SIGSTAT/&lt;unit&gt;, and returns the INF frame
        /// or null after 20 s.
        /// </summary>
        private static string SigStat(HostClient host, string unit) => Run(host, "GET:SIGSTAT/" + unit);

        /// <summary>
        /// Device names are L plus the host unit: host P1 is device LP1, as Port("L" + p) relies
        /// on.
        /// </summary>
        private static LoadPortBaseDevice Port(string name) => DEVICE.GetDevice<LoadPortBaseDevice>(name);

        /// <summary>Sets inputs in the device-state file (a carrier placed, a sensor), as a user does.</summary>
        private static void Input(params string[] pairs)
        {
            // Each pair replaces any line with the same key, so setting LP2.Placed=0 leaves one
            // LP2.Placed line; a key not yet in the file is appended.
            var lines = File.ReadAllLines(DeviceStateFile.FileName).ToList();
            foreach (string pair in pairs)
            {
                string key = pair.Split('=')[0];
                // Matching on the key plus '=' keeps a longer key that begins with the same text
                // from being removed.
                lines.RemoveAll(l => l.StartsWith(key + "="));
                lines.Add(pair);
            }
            File.WriteAllLines(DeviceStateFile.FileName, lines);
            // Waits 400 ms after writing, so the steps that follow run after the runtime has had
            // time to pick up the new inputs.
            Thread.Sleep(400);
        }

        /// <summary>
        /// Polls every 50 ms; the condition is tried before the deadline, so one that is already
        /// true returns true at once.
        /// </summary>
        private static bool Until(Func<bool> condition, int timeoutMs = 20000)
        {
            for (var end = DateTime.Now.AddMilliseconds(timeoutMs); !condition(); Thread.Sleep(50))
                if (DateTime.Now > end)
                    return false;
            return true;
        }

        // --- one job each ---

        [Fact]
        public void InitHomesEachPort()
        {
            // A MOV:INIT per unit answers INF:INIT/<unit>, unlike the system-wide MOV:INIT in
            // Host.
            using (var host = Host())
                foreach (string p in new[] { "P1", "P2", "P3" })
                    Assert.Equal("INF:INIT/" + p, Run(host, "MOV:INIT/" + p));
        }

        [Fact]
        public void OriginSearchOnEachPort()
        {
            using (var host = Host())
                foreach (string p in new[] { "P1", "P2", "P3" })
                    Assert.Equal("INF:ORGSH/" + p, Run(host, "MOV:ORGSH/" + p));
        }

        [Fact]
        public void HomePushesSigstatThenAnswers()
        {
            using (var host = Host())
                foreach (string p in new[] { "P1", "P2", "P3" })
                {
                    Assert.Equal("INF:HOME/" + p, Run(host, "MOV:HOME/" + p));
                    // Run files every non-answer frame in Seen, so the last one is the SIGSTAT
                    // push sent just before INF:HOME: the unit and two 8-digit hex words.
                    Assert.Matches("^EVT:SIGSTAT/" + p + "/[0-9A-F]{8}/[0-9A-F]{8}$", host.Seen.Last());
                    // The device itself is read, so the test checks the port's state and not only
                    // the answer.
                    Assert.True(Port("L" + p).IsHomed);
                }
        }

        [Fact]
        public void LockAndUnlockClampTheCarrier()
        {
            using (var host = Host())
            {
                foreach (string p in new[] { "P2", "P3" })
                {
                    Assert.Equal("INF:LOCK/" + p, Run(host, "MOV:LOCK/" + p));
                    // The test takes bit 3 (value 8) of word 0 as the clamp: set after LOCK, clear
                    // after UNLOCK.
                    Assert.Equal(8u, Word(SigStat(host, p), 0) & 8);
                    Assert.Equal("INF:UNLOCK/" + p, Run(host, "MOV:UNLOCK/" + p));
                    Assert.Equal(0u, Word(SigStat(host, p), 0) & 8);
                }
                // The open stage has no clamp: the port refuses.
                Assert.StartsWith("CAN:LOCK/P1|", host.Command("MOV:LOCK/P1"));
            }
        }

        [Fact]
        public void DockAndUndock()
        {
            using (var host = Host())
            {
                Assert.Equal("INF:DOCK/P2", Run(host, "MOV:DOCK/P2"));
                // Bit 7 (0x80) of word 1 is expected set while P2 is docked.
                Assert.Equal(0x80u, Word(SigStat(host, "P2"), 1) & 0x80);
                Assert.Equal("INF:UNDOCK/P2", Run(host, "MOV:UNDOCK/P2"));
                // UNDOCK alone leaves P2 clamped; UNLOCK brings it back to the unclamped state
                // each test leaves.
                Assert.Equal("INF:UNLOCK/P2", Run(host, "MOV:UNLOCK/P2"));
                // The Hirata driver sends nothing for a dock: done at once, still undocked.
                Assert.Equal("INF:DOCK/P3", Run(host, "MOV:DOCK/P3"));
                // The device still reports Undocked after the INF, since no dock was done on the
                // port.
                Assert.Equal(FoupDockState.Undocked, Port("LP3").DockState);
                Assert.StartsWith("CAN:DOCK/P1|", host.Command("MOV:DOCK/P1"));
            }
        }

        [Fact]
        public void OpenMapsThenCloseUndocks()
        {
            using (var host = Host())
                foreach (var (p, map) in new[] { ("P2", new string('1', 25)), ("P3", new string('1', 24) + "0") })
                {
                    // The port maps while it opens and pushes EVT:MAPDT just before INF:OPEN;
                    // GET:MAPDT then returns the same map. P3's carrier has its last slot empty,
                    // hence the trailing 0.
                    Assert.Equal("INF:OPEN/" + p, Run(host, "MOV:OPEN/" + p));
                    Assert.Equal($"EVT:MAPDT/{p}/{map}", host.Seen.Last());
                    Assert.Equal($"INF:MAPDT/{p}/{map}", Run(host, "GET:MAPDT/" + p));
                    Assert.Equal("INF:CLOSE/" + p, Run(host, "MOV:CLOSE/" + p));
                    // HOME after CLOSE, so the port ends homed and undocked for the next test.
                    Assert.Equal("INF:HOME/" + p, Run(host, "MOV:HOME/" + p));
                    Assert.Equal(FoupDockState.Undocked, Port("L" + p).DockState);
                }
        }

        [Fact]
        public void WaferSearchOnEachPortType()
        {
            using (var host = Host())
            {
                // P1: the robot maps the open stage.
                Assert.Equal("INF:WAFSH/P1", Run(host, "MOV:WAFSH/P1", 30000));
                // Only the form is checked for P1: 25 digits from the robot's mapping.
                Assert.Matches("^EVT:MAPDT/P1/[0-9]{25}$", host.Seen.Last());
                // P2 docked: the port maps itself; P3 undocked: the port loads and maps.
                Assert.Equal("INF:DOCK/P2", Run(host, "MOV:DOCK/P2"));
                // P2 has to be docked for the wafer search to map it.
                Assert.Equal("INF:WAFSH/P2", Run(host, "MOV:WAFSH/P2"));
                Assert.Equal("EVT:MAPDT/P2/" + new string('1', 25), host.Seen.Last());
                Assert.Equal("INF:WAFSH/P3", Run(host, "MOV:WAFSH/P3"));
                Assert.Equal("EVT:MAPDT/P3/" + new string('1', 24) + "0", host.Seen.Last());
                // UNDOCK, UNLOCK, CLOSE and HOME undo the dock and the P3 load, in that order.
                Assert.Equal("INF:UNDOCK/P2", Run(host, "MOV:UNDOCK/P2"));
                Assert.Equal("INF:UNLOCK/P2", Run(host, "MOV:UNLOCK/P2"));
                Assert.Equal("INF:CLOSE/P3", Run(host, "MOV:CLOSE/P3"));
                Assert.Equal("INF:HOME/P3", Run(host, "MOV:HOME/P3"));
            }
        }

        [Fact]
        public void CarrierIdIsReadByEachPortsReader()
        {
            using (var host = Host())
            {
                // The P1 ID is the CarrierIDReader.BarcodeReaderA input, as the NOREAD case below
                // shows by blanking it.
                Assert.Equal("INF:CSTID/P1/CST-LP1", Run(host, "GET:CSTID/P1"));
                Assert.Equal("INF:CSTID/P2/CST-LP2", Run(host, "GET:CSTID/P2"));
                // The Hirata port loads the carrier for a read (MOV:FPML) and its reader reads.
                Assert.Equal("INF:CSTID/P3/CST-LP3", Run(host, "GET:CSTID/P3"));
                // The read loaded the carrier, so LP3's slot map fills; CLOSE and HOME then undo
                // that load.
                Assert.True(Until(() => Port("LP3").SlotMap.StartsWith("1")));
                Assert.Equal("INF:CLOSE/P3", Run(host, "MOV:CLOSE/P3"));
                Assert.Equal("INF:HOME/P3", Run(host, "MOV:HOME/P3"));
                // A single space as the label makes the P1 reader answer NOREAD; finally writes
                // the label back even when the assert fails.
                Input("CarrierIDReader.BarcodeReaderA= ");
                try { Assert.Equal("INF:CSTID/P1/NOREAD", Run(host, "GET:CSTID/P1")); }
                finally { Input("CarrierIDReader.BarcodeReaderA=CST-LP1"); }
            }
        }

        [Fact]
        public void CarrierIdIsWrittenWhereTheReaderWrites()
        {
            using (var host = Host())
            {
                // SET:CSTID answers INF with the ID written, and GET then reads it back from the
                // smart tag.
                Assert.Equal("INF:CSTID/P2/NEW-LP2", Run(host, "SET:CSTID/P2/NEW-LP2"));
                Assert.Equal("INF:CSTID/P2/NEW-LP2", Run(host, "GET:CSTID/P2"));
                // Writes the first ID back, so later tests still read CST-LP2.
                Assert.Equal("INF:CSTID/P2/CST-LP2", Run(host, "SET:CSTID/P2/CST-LP2"));
                // A barcode label can not be written: the read still gives the label.
                Assert.Equal("INF:CSTID/P1/NEW-LP1", Run(host, "SET:CSTID/P1/NEW-LP1"));
                // The SET answered INF, yet the read gives the printed label.
                Assert.Equal("INF:CSTID/P1/CST-LP1", Run(host, "GET:CSTID/P1"));
            }
        }

        [Fact]
        public void SetModeAnswersOnceClamped()
        {
            using (var host = Host())
            {
                Assert.Equal("INF:LOCK/P2", Run(host, "MOV:LOCK/P2"));
                // P2 is clamped first; the mode answer only comes once it is.
                Assert.Equal("INF:MODE/P2", Run(host, "SET:MODE/P2"));
                Assert.Equal("INF:UNLOCK/P2", Run(host, "MOV:UNLOCK/P2"));
            }
        }

        [Fact]
        public void TransferRequestSwitchesTheE84HandOff()
        {
            using (var host = Host())
            {
                Assert.Equal("INF:LOCK/P2", Run(host, "MOV:LOCK/P2"));
                Assert.Equal("INF:TRANSREQ/P2/True", Run(host, "SET:TRANSREQ/P2/True"));
                // Bit 30 (0x40000000) of word 1 follows TRANSREQ: set by True, clear after False.
                Assert.Equal(0x40000000u, Word(SigStat(host, "P2"), 1) & 0x40000000); // HO_AVBL
                Assert.Equal("INF:TRANSREQ/P2/False", Run(host, "SET:TRANSREQ/P2/False"));
                Assert.Equal(0u, Word(SigStat(host, "P2"), 1) & 0x40000000);
                // Undoes the LOCK at the start of the test.
                Assert.Equal("INF:UNLOCK/P2", Run(host, "MOV:UNLOCK/P2"));
            }
        }

        [Fact]
        public void SigoutSetsThePortLamp()
        {
            using (var host = Host())
            {
                Assert.Equal("INF:SIGOUT/P2/LOAD/ON", Run(host, "SET:SIGOUT/P2/LOAD/ON"));
                // Bit 2 (value 4) of word 1 follows the P2 LOAD lamp.
                Assert.Equal(4u, Word(SigStat(host, "P2"), 1) & 4);
                Assert.Equal("INF:SIGOUT/P2/LOAD/OFF", Run(host, "SET:SIGOUT/P2/LOAD/OFF"));
                Assert.Equal(0u, Word(SigStat(host, "P2"), 1) & 4);
                // OpenStageJet takes no port function but mapping: its lamp stays off.
                Assert.Equal("INF:SIGOUT/P1/LOAD/ON", Run(host, "SET:SIGOUT/P1/LOAD/ON"));
                // P1 answers INF for the lamp, but the bit stays clear.
                Assert.Equal(0u, Word(SigStat(host, "P1"), 1) & 4);
                // An unknown lamp name or lamp state is refused with CAN and PARAM_NG; Command is
                // used because no INF follows a CAN.
                Assert.Equal("CAN:SIGOUT/P2/LAMP/ON|PARAM_NG", host.Command("SET:SIGOUT/P2/LAMP/ON"));
                Assert.Equal("CAN:SIGOUT/P2/LOAD/DIM|PARAM_NG", host.Command("SET:SIGOUT/P2/LOAD/DIM"));
            }
        }

        [Fact]
        public void SigstatWordsOfPortsAndSystem()
        {
            using (var host = Host())
            {
                foreach (string p in new[] { "P1", "P2", "P3" })
                {
                    string sigstat = SigStat(host, p);
                    Assert.Matches($"^INF:SIGSTAT/{p}/[0-9A-F]{{8}}/[0-9A-F]{{8}}$", sigstat);
                    // carrier placed, size WS6 (multi-size off), no protrusion; lamps: presence,
                    // placement, manual mode; E84 ES.
                    Assert.Equal(0x2C1u, Word(sigstat, 0) & 0x7CB);
                    // Same for word 1: only the bits under 0x800001FF are pinned.
                    Assert.Equal(0x80000013u, Word(sigstat, 1) & 0x800001FF);
                }
                // SMIF pod open and ready: P1 reads SMIF1 (off), every other port SMIF2 (on).
                Assert.Equal(0u, Word(SigStat(host, "P1"), 0) & 0x1800);
                // Bits 11 and 12 (0x1800) of word 0 are both clear for P1 and both set for P3.
                Assert.Equal(0x1800u, Word(SigStat(host, "P3"), 0) & 0x1800);
                // Setting DI_LP3E84Valid to 1 shows as 1 in the top byte of P3's word 0, 1 << 24
                // under the mask 0xFF000000; finally sets it back to 0.
                Input("DI_LP3E84Valid=1");
                try { Assert.Equal(1u << 24, Word(SigStat(host, "P3"), 0) & 0xFF000000); }
                finally { Input("DI_LP3E84Valid=0"); }
                // SYSTEM is a valid SIGSTAT unit, with the same two-word form as the ports.
                Assert.Matches("^INF:SIGSTAT/SYSTEM/[0-9A-F]{8}/[0-9A-F]{8}$", SigStat(host, "SYSTEM"));
            }
        }

        [Fact]
        public void PlacementChangePushesSigstat()
        {
            using (var host = Host())
            {
                // bit 0 carrier placed, bit 1 carrier not present
                Input("LP2.Placed=0", "LP2.Present=0");
                // Mask 3, value 2: bit 1 set, bit 0 clear; after the inputs are put back, value 1
                // gives bit 0 set, bit 1 clear.
                try { Assert.True(Pushed(host, "P2", 3, 2)); }
                finally { Input("LP2.Placed=1", "LP2.Present=1"); }
                Assert.True(Pushed(host, "P2", 3, 1));
                // On P1 the single input DI_4InchCstPresence=1 gives the same empty pattern, and 0
                // brings back the placed one.
                Input("DI_4InchCstPresence=1");
                try { Assert.True(Pushed(host, "P1", 3, 2)); }
                finally { Input("DI_4InchCstPresence=0"); }
                Assert.True(Pushed(host, "P1", 3, 1));
            }
        }

        // --- operations as the UI calls them ---

        private static RouteManager Route => Singleton<RouteManager>.Instance;

        /// <summary>
        /// Host().Dispose() makes sure the one-time MOV:INIT has run before the UI operations, then
        /// drops the connection; HomeAll runs only when the route manager is not idle.
        /// </summary>
        private static void RouteIdle()
        {
            Host().Dispose();
            if (!Route.IsIdle)
                OP.DoOperation("HomeAll");
            // Up to 30 s, as homing can take longer than the 20 s default.
            Assert.True(Until(() => Route.IsIdle, 30000));
        }

        /// <summary>Runs a port operation and waits for the event the program posts at its end.</summary>
        private static bool Operation(string op, ModuleName port, string end)
        {
            // The handler is added before DoOperation, so an end event posted at once is not
            // missed; it matches both the event name and the source, as LoadFoupEnd from LP2.
            using (var ended = new ManualResetEventSlim())
            {
                Action<EventItem> seen = e => { if (e.EventEnum == end && e.Source == port.ToString()) ended.Set(); };
                Singleton<EventManager>.Instance.OnEvent += seen;
                // The && returns false for a refused operation without waiting; otherwise the
                // event is awaited up to 20 s. finally removes the handler, so handlers don't pile
                // up from test to test.
                try { return OP.DoOperation(op, port) && ended.Wait(20000); }
                finally { Singleton<EventManager>.Instance.OnEvent -= seen; }
            }
        }

        [Fact]
        public void LoadAndUnloadFoup()
        {
            RouteIdle();
            var lp2 = Port("LP2");
            Assert.True(Operation("LoadFoup", ModuleName.LP2, "LoadFoupEnd"));
            // This path reports Dock and then UnDock, while the host jobs above leave Undocked.
            Assert.Equal(FoupDockState.Dock, lp2.DockState);
            // A load gives LP2's map all ones; the unload clears it to all zeros.
            Assert.Equal(new string('1', 25), lp2.SlotMap);
            Assert.True(Operation("UnloadFoup", ModuleName.LP2, "UnloadFoupEnd"));
            Assert.Equal(FoupDockState.UnDock, lp2.DockState);
            Assert.Equal(new string('0', 25), lp2.SlotMap);
            // The open stage loads by itself: it neither docks nor clamps.
            var lp1 = Port("LP1");
            Assert.True(Operation("LoadFoup", ModuleName.LP1, "LoadFoupEnd"));
            // After its load LP1 reports Undocked and Unlocked.
            Assert.Equal(FoupDockState.Undocked, lp1.DockState);
            Assert.Equal(FoupClampState.Unlocked, lp1.ClampState);
        }

        [Fact]
        public void HomeUnitHomesThePort()
        {
            RouteIdle();
            // HomeStart is posted as homing begins, so the port is still busy when the host
            // connects.
            Assert.True(Operation("HomeUnit", ModuleName.LP3, "HomeStart"));
            using (var host = Host())
            {
                // Each retry sends a fresh MOV:HOME; the first one ACKed is the host's own home,
                // and its INF is read next.
                Assert.True(Until(() => host.Command("MOV:HOME/P3") == "ACK:HOME/P3")); // BUSY while the port homes
                Assert.Equal("INF:HOME/P3", host.ReadUntil("INF:HOME/P3"));
            }
        }

        [Fact]
        public void FailedLoadPutsThePortEntityInErrorUntilLpReset()
        {
            RouteIdle();
            // With the carrier gone, the load that follows fails.
            Input("LP2.Placed=0", "LP2.Present=0");
            try
            {
                // DoOperation accepts the load; the failure only shows later as the route manager
                // in error.
                Assert.True(OP.DoOperation("LoadFoup", ModuleName.LP2));
                Assert.True(Until(() => Route.IsError));
                // While the port entity is in error, a second load is refused.
                Assert.False(OP.DoOperation("LoadFoup", ModuleName.LP2));
                Assert.True(OP.DoOperation("LP2.LPReset"));
            }
            finally { Input("LP2.Placed=1", "LP2.Present=1"); }
            // The route manager is reset after the inputs are back, then the load and unload pass
            // again.
            OP.DoOperation(OperationName.ResetRouteManager);
            Assert.True(Until(() => Route.IsIdle));
            // The port entity takes a load again.
            Assert.True(Operation("LoadFoup", ModuleName.LP2, "LoadFoupEnd"));
            Assert.True(Operation("UnloadFoup", ModuleName.LP2, "UnloadFoupEnd"));
        }

        [Fact]
        public void CarrierIdOperations()
        {
            RouteIdle();
            var lp1 = Port("LP1");
            // SetManualScanCode writes the ID directly; each read below must replace it.
            Assert.True(OP.DoOperation("SetManualScanCode", "LP1", "BY-HAND"));
            Assert.Equal("BY-HAND", lp1.CarrierId);
            // through the port's reader by index (LP1), through the SMIF port's smart-tag reader (LP2)
            Assert.True(OP.DoOperation("ReadCarrierId", "LP1"));
            // ReadCarrierId takes the port's reader, and the ID becomes the reader's CST-LP1.
            Assert.True(Until(() => lp1.CarrierId == "CST-LP1"));
            Assert.True(OP.DoOperation("Scan", "LP2"));
            Assert.True(Until(() => Port("LP2").CarrierId == "CST-LP2"));
            // ReadFoupRFID on LP3 gives RFID-LP3 from its tag.
            Assert.True(OP.DoOperation("ReadFoupRFID", "LP3"));
            Assert.True(Until(() => Port("LP3").CarrierId == "RFID-LP3"));
            // Each write is checked by reading back through ReadFoupRFID; the 500 ms pause comes
            // before the read.
            foreach (string op in new[] { "Write", "WriteFoupRFID" })
            {
                Assert.True(OP.DoOperation(op, "LP3", op + "-LP3"));
                Thread.Sleep(500);
                Assert.True(OP.DoOperation("ReadFoupRFID", "LP3"));
                Assert.True(Until(() => Port("LP3").CarrierId == op + "-LP3"));
            }
            // Puts RFID-LP3 back for later tests.
            Assert.True(OP.DoOperation("Write", "LP3", "RFID-LP3"));
        }

        [Fact]
        public void ReadFoupIdReadsThroughThePortEntity()
        {
            RouteIdle();
            // The manual code comes first, so the change to CST-LP1 shows that ReadFoupID read.
            Assert.True(OP.DoOperation("SetManualScanCode", "LP1", "BY-HAND"));
            Assert.True(OP.DoOperation("ReadFoupID", ModuleName.LP1));
            Assert.True(Until(() => Port("LP1").CarrierId == "CST-LP1"));
        }

        // --- rules the port jobs rest on ---

        [Fact]
        public void CommandsOnAnEmptyPortAnswerNonpod()
        {
            using (var host = Host())
            {
                // Empties all three ports: P1 by DI_4InchCstPresence=1, LP2 and LP3 by their
                // Placed and Present inputs.
                Input("DI_4InchCstPresence=1", "LP2.Placed=0", "LP2.Present=0", "LP3.Placed=0", "LP3.Present=0");
                try
                {
                    // Each command's first answer ends with |NONPOD, covering lock, dock, open,
                    // close, search, map, ID, mode and unlock.
                    foreach (string command in new[] { "MOV:LOCK/P1", "MOV:DOCK/P2", "MOV:OPEN/P3", "MOV:CLOSE/P2", "MOV:WAFSH/P1",
                        "GET:MAPDT/P3", "GET:CSTID/P2", "SET:CSTID/P3/X", "SET:MODE/P2", "MOV:UNLOCK/P3" })
                        Assert.EndsWith("|NONPOD", host.Command(command));
                }
                finally { Input("DI_4InchCstPresence=0", "LP2.Placed=1", "LP2.Present=1", "LP3.Placed=1", "LP3.Present=1"); }
            }
        }

        [Fact]
        public void PortCommandsOnAnotherUnitAnswerParamNg()
        {
            // ROB, P4 and X are not port units, so each command is refused with PARAM_NG.
            using (var host = Host())
                foreach (string command in new[] { "MOV:LOCK/ROB", "MOV:UNLOCK/ROB", "GET:CSTID/ROB", "SET:CSTID/ROB/X",
                    "SET:MODE/ROB", "SET:SIGOUT/ROB/LOAD/ON", "SET:TRANSREQ/ROB/True", "GET:SIGSTAT/P4", "MOV:HOME/X" })
                    Assert.EndsWith("|PARAM_NG", host.Command(command));
        }

        [Fact]
        public void PortStatePolicies()
        {
            using (var host = Host())
            {
                // the open stage never docks (H07): its map is refused as closed
                Assert.Equal("CAN:MAPDT/P1|CLOSE", host.Command("GET:MAPDT/P1"));
                // busy while docking; docked but not mapped; OPEN starts only from an undocked carrier
                Assert.Equal("ACK:DOCK/P2", host.Command("MOV:DOCK/P2"));
                // Command returns at the DOCK ACK, before the dock ends, so the LOCK meets a busy
                // port.
                Assert.Equal("CAN:LOCK/P2|BUSY", host.Command("MOV:LOCK/P2"));
                // The UI Scan on LP2 is refused while the dock runs.
                Assert.False(OP.DoOperation("Scan", "LP2")); // the port itself takes one command at a time
                // Waits for the dock to finish before the docked-state checks.
                Assert.NotNull(host.ReadUntil("INF:DOCK/P2"));
                // Docked but not yet mapped: the map is refused with NOMAPCMPL.
                Assert.Equal("CAN:MAPDT/P2|NOMAPCMPL", host.Command("GET:MAPDT/P2"));
                // OPEN on a docked carrier is refused with an empty reason after the bar.
                Assert.Equal("CAN:OPEN/P2|", host.Command("MOV:OPEN/P2"));
                Assert.Equal("INF:UNDOCK/P2", Run(host, "MOV:UNDOCK/P2"));
                Assert.Equal("INF:UNLOCK/P2", Run(host, "MOV:UNLOCK/P2"));
            }
        }

        [Fact]
        public void HirataInterlockErrorAbortsAndIsCleared()
        {
            using (var host = Host())
            {
                // OPEN docks P3's carrier, so the UNLOCK that follows is refused by the port.
                Assert.Equal("INF:OPEN/P3", Run(host, "MOV:OPEN/P3"));
                // the port refuses to unclamp a docked carrier: MOV:FCOP/DOCKED
                Assert.Equal("ABS:UNLOCK/P3|ERROR/UNDEFINITION/", Run(host, "MOV:UNLOCK/P3"));
                // Bit 10 of word 0 is set after the ABS; the door test below waits on the same bit
                // for P1.
                Assert.Equal(1u << 10, Word(SigStat(host, "P3"), 0) & (1u << 10));
                // Every further job is refused with ERROR until the error is cleared.
                Assert.Equal("CAN:HOME/P3|ERROR", host.Command("MOV:HOME/P3"));
                // SET:ERROR/CLEAR answers only ACK; Until then waits for the device to leave
                // error.
                Assert.Equal("ACK:ERROR/CLEAR/P3", host.Command("SET:ERROR/CLEAR/P3"));
                Assert.True(Until(() => !Port("LP3").IsError));
                // CLOSE and HOME bring P3 back to undocked and homed.
                Assert.Equal("INF:CLOSE/P3", Run(host, "MOV:CLOSE/P3"));
                Assert.Equal("INF:HOME/P3", Run(host, "MOV:HOME/P3"));
            }
        }

        [Fact]
        public void OpenStageDoorOpenIsAPortError()
        {
            using (var host = Host())
            {
                // An open door puts P1 in error, and a SIGSTAT push with bit 10 set follows.
                Input("DI_CstDoorClosed=0");
                try
                {
                    Assert.True(Pushed(host, "P1", 1u << 10, 1u << 10));
                    Assert.Equal("CAN:LOCK/P1|ERROR", host.Command("MOV:LOCK/P1"));
                }
                finally { Input("DI_CstDoorClosed=1"); }
                // The clear comes after the door input is back to 1, once the input no longer
                // reports the door open.
                Assert.Equal("ACK:ERROR/CLEAR/P1", host.Command("SET:ERROR/CLEAR/P1"));
                Assert.True(Until(() => !Port("LP1").IsError));
                Assert.Equal("INF:HOME/P1", Run(host, "MOV:HOME/P1"));
            }
        }
    }
}
