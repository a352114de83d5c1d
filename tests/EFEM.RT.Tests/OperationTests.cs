/*
 * Exercises the operations the UI invokes through OP.DoOperation and checks the RouteManager
 * state, WaferManager records, port devices, DATA values and configuration they leave. Most tests
 * call Ready first to make the route manager online, idle and in manual mode with empty robot
 * arms; StageLP1 and Undock prepare the ports. Inputs rewrites the device-state file to act as
 * machine inputs and writes the saved copy back on dispose, while Until polls every 50 ms for what
 * the runtime does in the background.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Aitex.Core.Common;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Aitex.Sorter.Common;
using EFEM.RT.Devices;
using EFEM.RT.Modules;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using Xunit;

namespace EFEM.RT.Tests
{
    /// <summary>The operations the UI program invokes (OP.DoOperation) and the periodic jobs behind them.</summary>
    [Collection("Runtime")]
    public class OperationTests
    {
        private static RouteManager RM => Singleton<RouteManager>.Instance;
        private static WaferManager WM => Singleton<WaferManager>.Instance;
        private static LoadPortBaseDevice Port(string name) => DEVICE.GetDevice<LoadPortBaseDevice>(name);
        private static bool Op(string name, params object[] args) => OP.DoOperation(name, args);
        /// <summary>
        /// One digit per slot, in the order GetWafers returns them, '0' for empty and '1'
        /// otherwise: LP1 with wafers in slots 0 and 24 gives "1", 23 zeros, "1".
        /// </summary>
        private static string Map(ModuleName module) => string.Concat(WM.GetWafers(module).Select(w => w.IsEmpty ? '0' : '1'));

        /// <summary>
        /// The condition is tried before the deadline, so one already true returns true at once.
        /// </summary>
        private static bool Until(Func<bool> condition, int ms = 20000)
        {
            for (var end = DateTime.Now.AddMilliseconds(ms); !condition(); Thread.Sleep(50))
                if (DateTime.Now > end)
                    return false;
            return true;
        }

        /// <summary>Online, in manual mode, Idle (homed) and with empty arms before a test starts.</summary>
        private static void Ready()
        {
            // DeleteWafer clears robot slots 0 and 1; its result is ignored, so an already empty
            // arm is fine.
            Op("Online");
            Op("DeleteWafer", ModuleName.Robot, 0);
            Op("DeleteWafer", ModuleName.Robot, 1);
            // System.Reset only when in error; HomeAll only when the manager isn't idle within 500
            // ms.
            if (RM.IsError)
                Op("System.Reset");
            if (!Until(() => RM.IsIdle, 500))
                Op("HomeAll");
            // The robot must be ready too, not only the route manager idle.
            Assert.True(Until(() => RM.IsIdle && DEVICE.GetDevice<RobotBaseDevice>("Robot").IsReady(), 30000));
            Op("SetManualMode");
        }

        /// <summary>LP1 (the open stage, mapped by the robot) mapped, its wafer records set to the map.</summary>
        private static void StageLP1(string map)
        {
            // MapWafer runs only when LP1 isn't mapped yet, then waits for idle and mapped.
            if (!Port("LP1").IsMapped)
                Assert.True(Op("MapWafer", "LP1") && Until(() => RM.IsIdle && Port("LP1").IsMapped));
            // All 25 slots are rewritten: each is deleted, and refilled where the map has '1', so
            // "1100…" leaves wafers in slots 0 and 1; the map needs at least 25 characters.
            for (int i = 0; i < 25; i++)
            {
                Op("DeleteWafer", ModuleName.LP1, i);
                if (map[i] == '1')
                    Op("CreatWafer", ModuleName.LP1, i, WaferStatus.Normal);
            }
        }

        /// <summary>The self-mapping ports (LP2, LP3) undocked, so that a cycle docks and maps them afresh.</summary>
        private static void Undock()
        {
            // Unload is sent only to ports not already UnDock.
            foreach (string port in new[] { "LP2", "LP3" })
                if (Port(port).DockState != FoupDockState.UnDock)
                    Op("DeviceOperation", port, "Unload");
            Assert.True(Until(() => Port("LP2").DockState == FoupDockState.UnDock && Port("LP3").DockState == FoupDockState.UnDock));
        }

        /// <summary>Machine inputs (device-state file: DI points, carrier maps), restored on dispose.</summary>
        private sealed class Inputs : IDisposable
        {
            /// <summary>
            /// A field initialiser runs before the constructor body, so the file is saved before
            /// Set changes it.
            /// </summary>
            private readonly string _saved = File.ReadAllText(DeviceStateFile.FileName);

            public Inputs(params string[] values) { Set(values); }

            public void Set(params string[] values)
            {
                // Lines whose key matches any value are dropped, then the values are appended, so
                // Set("DI_X=0") on a file holding DI_X=1 leaves a single DI_X=0. No pause follows,
                // so callers wait with Until.
                var keep = File.ReadAllLines(DeviceStateFile.FileName).Where(l => !values.Any(v => l.StartsWith(v.Split('=')[0] + "=")));
                File.WriteAllLines(DeviceStateFile.FileName, keep.Concat(values));
            }

            /// <summary>
            /// The whole file goes back, which also removes keys that Set appended.
            /// </summary>
            public void Dispose() { File.WriteAllText(DeviceStateFile.FileName, _saved); }
        }

        [Fact]
        public void OfflineHostSeesMaintenanceAndOnlineLetsCommandsThrough()
        {
            Ready();
            using (var host = new HostClient().Handshake())
            {
                // Offline makes the host's SIGSTAT answer CAN with MAINTENANCE; Online restores
                // the ACK.
                Assert.True(Op("Offline"));
                Assert.StartsWith("CAN:SIGSTAT/SYSTEM|MAINTENANCE", host.Command("GET:SIGSTAT/SYSTEM"));
                Assert.True(Op("Online"));
                Assert.StartsWith("ACK:SIGSTAT/SYSTEM", host.Command("GET:SIGSTAT/SYSTEM"));
            }
        }

        [Fact]
        public void CreatWaferPutsAWaferOfThePortSizeInAnEmptySlot()
        {
            Ready();
            Op("DeleteWafer", ModuleName.LP1, 20);
            // Slot 20 is emptied first so CreatWafer can fill it; the wafer takes the port's
            // current size.
            Assert.True(Op("CreatWafer", ModuleName.LP1, 20, WaferStatus.Normal));
            Assert.True(WM.CheckWafer(ModuleName.LP1, 20, WaferStatus.Normal));
            Assert.Equal(Port("LP1").GetCurrentWaferSize(), WM.GetWaferSize(ModuleName.LP1, 20));
            // Slot 25 lies past slots 0 to 24 and is refused.
            Assert.False(Op("CreatWafer", ModuleName.LP1, 25, WaferStatus.Normal));
        }

        [Fact]
        public void DeleteWaferEmptiesTheSlot()
        {
            Ready();
            // The result is ignored: the slot may already hold a wafer.
            Op("CreatWafer", ModuleName.LP1, 21, WaferStatus.Normal);
            Assert.True(Op("DeleteWafer", ModuleName.LP1, 21));
            Assert.True(WM.CheckNoWafer(ModuleName.LP1, 21));
        }

        [Fact]
        public void AlarmPutsRouteManagerInErrorAndResetRouteManagerClearsIt()
        {
            Ready();
            // An alarm with System as its source puts the route manager in error.
            EV.PostAlarmLog("System", "operation test alarm");
            Assert.True(Until(() => RM.IsError));
            Assert.True(Op(OperationName.ResetRouteManager));
            Assert.True(Until(() => RM.IsIdle));
        }

        [Fact]
        public void SystemResetClearsAlarmsRouteErrorAndDeviceErrors()
        {
            Ready();
            // The door input is back to closed as soon as the error shows; the port error stays
            // until the reset.
            using (new Inputs("DI_CstDoorClosed=0"))
                Assert.True(Until(() => Port("LP1").IsError));
            // A load-port alarm leaves the route manager running; any other alarm stops it.
            EV.PostAlarmLog("LP1", "operation test port alarm");
            // Waits a fixed time, since the check is that the LP1 alarm does not change the state.
            Thread.Sleep(300);
            Assert.True(RM.IsIdle);
            EV.PostAlarmLog("System", "operation test alarm");
            Assert.True(Until(() => RM.IsError));
            // The buzzer is set on so that the reset's turning it off can be seen.
            DeviceModel.SignalTower.Buzzer1.StateSetPoint = TowerLightStatus.On;
            Assert.True(Op("System.Reset"));
            Assert.True(Until(() => RM.IsIdle && !Port("LP1").IsError));
            Assert.True(Until(() => DeviceModel.SignalTower.Buzzer1.StateSetPoint == TowerLightStatus.Off));
            // After the reset no alarm event is left.
            Assert.Empty(EV.GetAlarmEvent());
        }

        [Fact]
        public void HomeAllInitializesToIdleAndAbortHomeAllStopsIt()
        {
            Ready();
            Assert.True(Op("HomeAll"));
            // The manager reports Initializing while homing and Idle once done.
            Assert.True(Until(() => RM.Initializing));
            Assert.True(Until(() => RM.IsIdle, 30000));
            Assert.True(Op("HomeAll"));
            Assert.True(Until(() => RM.Initializing));
            Assert.True(Op("AbortHomeAll"));
            // Abort leaves the manager in Init, not Idle.
            Assert.True(Until(() => RM.IsInit));
        }

        [Fact]
        public void MoveWaferCarriesAWaferToTheTargetSlot()
        {
            Ready();
            StageLP1("1000000000000000000000000");
            // Arguments: move type, option, hand, then source module and slot, then target module
            // and slot: LP1 slot 0 to LP1 slot 24.
            Assert.True(Op("MoveWafer", MoveType.SingleMove, MoveOption.None, Hand.Blade1, ModuleName.LP1, 0, ModuleName.LP1, 24));
            // Right after it is accepted the task reports RUN.
            Assert.Equal(Result.RUN, RM.GetTaskState("MoveWafer"));
            Assert.True(Until(() => RM.IsIdle && Map(ModuleName.LP1) == "0000000000000000000000001"));
            // A move to an occupied slot is refused and leaves the route manager idle.
            Assert.True(Op("MoveWafer", MoveType.SingleMove, MoveOption.None, Hand.Blade1, ModuleName.LP1, 24, ModuleName.LP1, 24));
            // The operation call returns true, yet the task reports FAIL for the occupied target.
            Assert.Equal(Result.FAIL, RM.GetTaskState("MoveWafer"));
        }

        [Fact]
        public void MultiMoveWaferCarriesTwoNeighbouringWafersAtOnce()
        {
            Ready();
            StageLP1("1100000000000000000000000");
            // From slot 1 the neighbour, slot 2, is empty in the staged map, so it is refused;
            // from slot 0 both slots hold wafers.
            Assert.False(Op("MultiMoveWafer", MoveType.SingleMove, MoveOption.None, Hand.Both, ModuleName.LP1, 1, ModuleName.LP1, 10));
            Assert.True(Op("MultiMoveWafer", MoveType.SingleMove, MoveOption.None, Hand.Both, ModuleName.LP1, 0, ModuleName.LP1, 10));
            // The pair lands in slots 10 and 11.
            Assert.True(Until(() => RM.IsIdle && Map(ModuleName.LP1) == "0000000000110000000000000"));
        }

        [Fact]
        public void ReturnWaferPutsTheRobotWaferInTheFirstEmptyPortSlot()
        {
            Ready();
            StageLP1("1100000000000000000000000");
            Assert.True(Op("CreatWafer", ModuleName.Robot, 0, WaferStatus.Normal));
            Assert.True(Op("ReturnWafer"));
            // Slots 0 and 1 are full, so the robot's wafer goes to slot 2.
            Assert.True(Until(() => RM.IsIdle && Map(ModuleName.Robot) == "00" && Map(ModuleName.LP1) == "1110000000000000000000000"));
        }

        [Fact]
        public void CycleMovesTheWafersToTheOtherPortAndPublishesItsCounts()
        {
            Ready();
            Undock();
            // LP2's carrier gets one wafer, in slot 0, through its slot-map input.
            using (new Inputs("LP2.SlotMap=1000000000000000000000000"))
            {
                // Arguments: source port, target port and an empty string array.
                Assert.True(Op("System.StartCycle", "LP2", "LP3", new string[0]));
                Assert.True(Until(() => RM.IsCycle));
                // LP3's carrier has its last slot free: the LP2 wafer goes there (CyclePlaceMode 1, reverse).
                Assert.True(Until(() => WM.CheckHasWafer(ModuleName.LP3, 24), 30000));
                Assert.True(Until(() => RM.IsIdle, 30000));
            }
            // One wafer moved in one cycle: both counts read 1.
            Assert.Equal(1, DATA.Poll("System.TransferCount"));
            Assert.Equal(1, DATA.Poll("System.CycleCount"));
        }

        [Fact]
        public void StopEndsABenchmarkCycleAtItsNextQuietPoint()
        {
            Ready();
            Undock();
            using (new Inputs("LP2.SlotMap=1000000000000000000000000"))
            {
                Assert.True(Op("Benchmark", "LP2", "LP3", new string[0]));
                Assert.True(Until(() => RM.IsCycle));
                Assert.True(Op("Stop"));
                Assert.True(Until(() => RM.IsIdle, 30000));
            }
            // TransferCount reads 0 after this stopped cycle.
            Assert.Equal(0, DATA.Poll("System.TransferCount"));
            // Undocks again, since the cycle may have left the ports docked.
            Undock();
        }

        [Fact]
        public void AutoAndManualModeFollowTheOperations()
        {
            Ready();
            Assert.True(Op("SetAutoMode"));
            Assert.True(Until(() => RM.IsAutoMode));
            Assert.True(Op("SetManualMode"));
            Assert.True(Until(() => !RM.IsAutoMode));
            // Auto mode needs empty arms.
            Op("CreatWafer", ModuleName.Robot, 1, WaferStatus.Normal);
            // With a wafer on arm 1, auto mode is refused.
            Assert.False(Op("SetAutoMode"));
        }

        [Fact]
        public void RecipeAndFoupIdOperationsAnswerAsTheirCodeDoes()
        {
            Ready();
            Assert.True(Op("SelectRecipe", "recipe"));
            Assert.True(Op("PauseRecipe"));
            Assert.True(Op("ResumeRecipe"));
            Assert.True(Op("WriteFoupID"));
            // StartRecipe and StopRecipe return false while the other recipe and ID operations
            // return true; the route manager stays idle.
            Assert.False(Op("StartRecipe", "recipe"));
            Assert.False(Op("StopRecipe"));
            Assert.True(RM.IsIdle);
        }

        [Fact]
        public void MapWaferRecordsTheWafersTheRobotFindsInANewCarrier()
        {
            Ready();
            // Presence input 1 removes LP1's carrier, so its placement and map clear; the wafer
            // records are then emptied by hand.
            using (var inputs = new Inputs("DI_4InchCstPresence=1"))
            {
                Assert.True(Until(() => !Port("LP1").IsPlacement && !Port("LP1").IsMapped));
                for (int i = 0; i < 25; i++)
                    Op("DeleteWafer", ModuleName.LP1, i);
                // Set keeps the other inputs and places the carrier with a new map for the robot
                // to find.
                inputs.Set("DI_4InchCstPresence=0", "LP1.SlotMap=1010000000000000000000011");
                Assert.True(Until(() => Port("LP1").IsPlacement));
                Assert.True(Op("MapWafer", "LP1"));
                Assert.True(Until(() => RM.IsIdle && Port("LP1").IsMapped));
            }
            // The wafer records keep the map after the inputs are restored.
            Assert.Equal("1010000000000000000000011", Map(ModuleName.LP1));
        }

        [Fact]
        public void SetWaferSizeUpdatesTheWaferRecordsAndTheBufferSetting()
        {
            Ready();
            Op("DeleteWafer", ModuleName.LP1, 0);
            Op("CreatWafer", ModuleName.LP1, 0, WaferStatus.Normal);
            Op("CreatWafer", ModuleName.Robot, 1, WaferStatus.Normal);
            // Size operations change the records of wafers already present: LP1 slot 0 and,
            // through "Upper", robot slot 1.
            Assert.True(Op("System.SetWaferSize6", "LP1"));
            Assert.True(Op("System.SetWaferSize3", "Upper"));
            Assert.Equal(WaferSize.Wafer6Inch, WM.GetWaferSize(ModuleName.LP1, 0));
            Assert.Equal(WaferSize.Wafer3Inch, WM.GetWaferSize(ModuleName.Robot, 1));
            Assert.True(Op("System.SetWaferSize4", "Buffer1"));
            // For Buffer1 the size lands in configuration as the number 4.
            Assert.Equal(4, SC.GetValue<int>("System.Buffer1WaferSize"));
            Assert.True(Op("System.SetWaferSize8", "LP1"));
            Assert.Equal(WaferSize.Wafer8Inch, WM.GetWaferSize(ModuleName.LP1, 0));
        }

        [Fact]
        public void WaferThicknessAndSlotCountOperationsSetTheConfiguration()
        {
            // No Ready: these operations only set configuration and published values.
            Assert.True(Op("System.SetWaferThin", "LP1"));
            Assert.Equal("THIN", DATA.Poll("LP1.WaferThickness"));
            Assert.True(Op("System.SetWaferThick", "LP1"));
            Assert.Equal("THICK", DATA.Poll("LP1.WaferThickness"));
            Assert.True(Op("System.SetSlot13", "LP3"));
            // ValidSlotsNumber follows SetSlot13, then goes back to 25.
            Assert.Equal(13, Port("LP3").ValidSlotsNumber);
            Assert.True(Op("System.SetSlot25", "LP3"));
            Assert.Equal(25, Port("LP3").ValidSlotsNumber);
        }

        [Fact]
        public void ClearEventLogEnableAcknowledgesTheHostsErrorClear()
        {
            Ready();
            // A SET:ERROR/CLEAR with no unit sets System.ClearEventLogEnable, which the operation
            // below clears.
            using (var host = new HostClient().Handshake())
                Assert.StartsWith("ACK:ERROR/CLEAR", host.Command("SET:ERROR/CLEAR"));
            Assert.True(Until(() => (bool)DATA.Poll("System.ClearEventLogEnable")));
            Assert.True(Op("System.ClearEventLogEnable"));
            // The operation clears the flag at once, with no polling.
            Assert.False((bool)DATA.Poll("System.ClearEventLogEnable"));
        }

        [Fact]
        public void ResetDeviceClearsADeviceError()
        {
            Ready();
            using (new Inputs("DI_CstDoorClosed=0"))
                Assert.True(Until(() => Port("LP1").IsError));
            // ResetDevice alone clears the port error, once the door input is closed again.
            Assert.True(Op(OperationName.ResetDevice));
            Assert.True(Until(() => !Port("LP1").IsError));
        }

        [Fact]
        public void DeviceOperationDrivesTheSignalTowerAndThePorts()
        {
            Ready();
            // The buzzer is set on so that the SignalTower Reset turning it off can be seen.
            DeviceModel.SignalTower.Buzzer1.StateSetPoint = TowerLightStatus.On;
            Assert.True(Op("DeviceOperation", "SignalTower", "Reset"));
            Assert.Equal(TowerLightStatus.Off, DeviceModel.SignalTower.Buzzer1.StateSetPoint);
            Assert.True(Op("DeviceOperation", "LP2", "Load"));
            Assert.True(Until(() => Port("LP2").DockState == FoupDockState.Dock));
            Assert.True(Op("DeviceOperation", "LP2", "Unload"));
            Assert.True(Until(() => Port("LP2").DockState == FoupDockState.UnDock));
            // DeviceOperation with no action is refused.
            Assert.False(Op("DeviceOperation", "LP2"));
        }

        [Fact]
        public void MaintenanceSwitchPutsTheRouteInMaintenanceUntilReleased()
        {
            Ready();
            using (var host = new HostClient().Handshake())
            {
                using (new Inputs("DI_MaintenanceMode=1"))
                {
                    // DI_MaintenanceMode=1 puts the route manager in maintenance; the host sees
                    // MAINTENANCE and the UI load is refused.
                    Assert.True(Until(() => RM.IsMaintenanceMode));
                    Assert.StartsWith("CAN:SIGSTAT/SYSTEM|MAINTENANCE", host.Command("GET:SIGSTAT/SYSTEM"));
                    Assert.False(Op("DeviceOperation", "LP2", "Load"));
                }
                // The manager returns to idle once Inputs puts the switch back.
                Assert.True(Until(() => RM.IsIdle));
                // An open side door counts as maintenance too.
                using (new Inputs("DI_EFEMSideDoorClosed=0"))
                    Assert.True(Until(() => RM.IsMaintenanceMode));
                Assert.True(Until(() => RM.IsIdle));
            }
        }

        [Fact]
        public void InterlockInputsAreMirroredOntoTheirOutputs()
        {
            using (var inputs = new Inputs("DI_PMASystemInterlock=0", "DI_RBNotExtendSIMF1=0"))
            {
                // With DI_RBNotExtendSIMF1 at 0 the TrigRBbusytoSIMF1 output turns on; both inputs
                // at 1 turn TrigSafetytoPMA on and TrigRBbusytoSIMF1 off.
                Assert.True(Until(() => DeviceModel.TrigRBbusytoSIMF1.Value));
                inputs.Set("DI_PMASystemInterlock=1", "DI_RBNotExtendSIMF1=1");
                Assert.True(Until(() => DeviceModel.TrigSafetytoPMA.Value && !DeviceModel.TrigRBbusytoSIMF1.Value));
                // Only the PMA input is changed here, so only TrigSafetytoPMA is checked.
                inputs.Set("DI_PMASystemInterlock=0");
                Assert.True(Until(() => !DeviceModel.TrigSafetytoPMA.Value));
            }
        }
    }
}
