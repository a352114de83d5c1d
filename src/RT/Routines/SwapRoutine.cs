/*
 * Drives a wafer swap at one module slot as a step sequence. Start picks the blade opposite
 * PlaceBlade as the pick hand and sets the timeout and settle delay, then Monitor is called again
 * and again, walking every step on each call. A cooling buffer or aligner gets its buffer raised,
 * one swap command, a delay and a lowering. Other modules, except load locks, get a pick followed
 * by a place. Blade presence is checked by record and by sensor before the motion, and by sensor
 * after it. Source, Slot and PlaceBlade must be set before Start, since Start and every step read
 * them.
 */
using System;

using Aitex.Core.Util;
using Aitex.Core.Common;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.IOCore;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.SCCore;

using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.IOCore;
using MECF.Framework.Common.Utilities;
using MECF.Framework.Common.DBCore;
using MECF.Framework.Common.Routine;
using MECF.Framework.Common.Schedulers;
using MECF.Framework.Common.CommonData;
using MECF.Framework.Common.JobDatas;
using MECF.Framework.Common.Recipe;
using MECF.Framework.Common.Communication;
using MECF.Framework.Common.DataCore;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.Core.Recipes;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.TMs;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Aligners;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Chambers;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.ControlModule;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.Core.Recovery;
using Aitex.Sorter.Common;


namespace EFEM.RT.Routines
{
    /// <summary>
    /// Step ids passed to the helpers in Monitor are numeric literals and do not follow run order.
    /// For example, the swap wait has id 3 but runs after ids 4 to 7.
    /// </summary>
    public class SwapRoutine : CommonRoutine, IRoutine
    {
        /// <summary>
        /// Swap wafer with the other hand, and place back to module.
        /// PickHand, PlaceHand
        /// </summary>
        private SCConfigItem _scSwapTimeout = null; 

        /// <summary>
        /// Robot command timeout, copied from the robot at each Start and passed to every wait,
        /// check and buffer step.
        /// </summary>
        private int _timeout = 0;

        /// <summary>
        /// Settle delay in seconds for any source that is not a cooling buffer. Start multiplies it
        /// by 1000, so 2 becomes 2000.
        /// </summary>
        private int _alignerdelay = 0;

        /// <summary>
        /// Settle delay in seconds for a cooling buffer source, scaled by 1000 in Start the same
        /// way.
        /// </summary>
        private int _coolingdelay = 0;

        /// <summary>
        /// Delay chosen in Start from the two settings above. Monitor waits it in step 21 before
        /// lowering the buffer.
        /// </summary>
        private int delaytime = 0;

        public LoadPort _lpDevice;

        private enum Swap
        {
            QueryState,
            CheckBeforeSwap,
            SwapWafer,
            WaitSwap,
            PickWafer,
            WaitPick,
            PlaceWafer,
            WaitPlace,
            CheckAfterSwap,
            CoolBufferMoveUP,
            WaitCoolBufferMoveUP,
            CoolBufferMoveDown,
            PostMessage,
            RobotBusytoSimifOn,
            RobotBusytoSimifOff,
            CheckBlade1WaferPrecense,
            CheckBlade2WaferPrecense,
            CheckBlade1WaferPrecenseAfterSwap,
            CheckBlade2WaferPrecenseAfterSwap,
            QuerySignalStatus,
            WaitCoolBufferMoveDown,
            PinDown
        }

        /// <summary>
        /// Offsets for the two-step pick-then-place path. The pick offsets go with the pick hand
        /// and the place offsets with PlaceBlade, while SwapWafer uses the base OffsetX/Y/Z
        /// instead.
        /// </summary>
        private int _offsetXPick;

        private int _offsetYPick;

        private int _offsetZPick;

        private int _offsetXPlace;

        private int _offsetYPlace;

        private int _offsetZPLace;

        /// <summary>
        /// Module is the tag Notify posts progress under.
        /// </summary>
        public SwapRoutine(string module, string name)
        {
            Module = module;
            Name = name;
            _scSwapTimeout = SC.GetConfigItem("Robot.TimeLimitForPlaceWafer");
        }

        /// <summary>
        /// Leaves the routine stopped, so a Monitor call before Start returns DONE at once.
        /// </summary>
        public bool Initalize()
        {
            IsStopped = true;
            return true;
        }

        /// <summary>
        /// Module holding the target slot. Its kind (cooling buffer, aligner, load lock or other)
        /// picks the motion path in Monitor.
        /// </summary>
        public ModuleName Source { get; set; }

        /// <summary>
        /// Zero-based slot. The start, end and failure messages show it plus one in two digits, so
        /// slot 0 prints as 01.
        /// </summary>
        public int Slot { get; set; }

        /// <summary>
        /// Blade carrying the wafer to place; the other blade becomes the pick hand.
        /// </summary>
        public Hand PlaceBlade { get; set; }

        /// <summary>
        /// Set in Start to Blade2 when PlaceBlade is Blade1, and to Blade1 otherwise.
        /// </summary>
        private Hand _pickHand;

        /// <summary>
        /// Clears the stopped flag so Monitor walks the sequence. objs is not read, and the result
        /// is RUN in every case.
        /// </summary>
        public Result Start(params object[] objs)
        {
            IsStopped = false;
            Reset();
            _timeout = robot.RobotCommandTimeout;
            Reset();
            EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultInformation, string.Format("swap wafer {0}{1:D2} place blade {2} start", Source.ToString(), Slot + 1, PlaceBlade.ToString()));

            // Only a cooling buffer uses _coolingdelay; aligners and every other source use
            // _alignerdelay.
            if (ModuleHelper.IsCoolingBuffer(Source))
                delaytime = _coolingdelay * 1000;
            else
                delaytime = _alignerdelay * 1000;

            _pickHand = Hand.Blade1;
            if (PlaceBlade == Hand.Blade1)
                _pickHand = Hand.Blade2;
            return Result.RUN;
        }

        public Result Monitor()
        {
            try
            {
                if (IsStopped)
                    return Result.DONE;

                // The buffer is raised (steps 9 and 10) before any blade check or motion, and only
                // when the source has an IoCoolingBuffer. The wafer size of the target slot is
                // passed along.
                if (ModuleHelper.IsCoolingBuffer(Source) || ModuleHelper.IsAligner(Source))
                {
                    IoCoolingBuffer coolingBuffer = GetCoolBuffer(Source);
                    if (coolingBuffer != null)
                    {
                        CoolBufferMoveUP(9, GetCoolBuffer(Source), Singleton<WaferManager>.Instance.GetWaferSize(Source, Slot), _timeout, Notify, (o) => Stop(o));
                        WaitCoolBufferMoveUp(10, GetCoolBuffer(Source), "Wait CoolingBuffer Move Up...", _timeout, Notify, (o) => Stop(o));
                    }
                }

                // Sensor checks on both blades (steps 15 and 16) run before the record-based
                // interlock check in step 1.
                CheckBladeWaferIsExist(15, robot, Hand.Blade1, _timeout);

                CheckBladeWaferIsExist(16, robot, Hand.Blade2, _timeout);

                CheckBeforeSwap(1, "Check wafer information", Source, Slot, _pickHand, Notify, (o) => Stop(o));

                // A load lock gets no motion command here; only the wait in step 3 and the checks
                // run for it.
                if (!ModuleHelper.IsLoadLock(Source))
                {

                    if (ModuleHelper.IsCoolingBuffer(Source) || ModuleHelper.IsAligner(Source))
                    {
                        // Cooling buffers and aligners take a single robot swap command issued
                        // with the pick hand.
                        SwapWafer(2, "Swap wafer", Source, Slot, _pickHand, OffsetX, OffsetY, OffsetZ, Notify, (o) => Stop(o));
                    }
                    else
                    {
                        // Other modules get a pick with the pick hand, a wait, a place with
                        // PlaceBlade into the same slot, and a second wait.
                        PickWafer(4, "Pick wafer", Source, Slot, _pickHand, _offsetXPick, _offsetYPick, _offsetZPick, Notify, (o) => Stop(o));
                        WaitRobotMotion(5, robot, "Wait picked", _timeout, Notify, (o) => Stop(o));
                        PlaceWafer(6, "Place wafer", Source, Slot, PlaceBlade, _offsetXPlace, _offsetYPlace, _offsetZPLace, Notify, (o) => Stop(o));
                        WaitRobotMotion(7, robot, "Wait Placed", _timeout, Notify, (o) => Stop(o));
                    }
                }

                // Runs on every path, so on the two-step path it follows the place wait.
                WaitRobotMotion(3, robot, "Wait swap finish", _timeout, Notify, (o) => Stop(o));

                if (ModuleHelper.IsCoolingBuffer(Source) || ModuleHelper.IsAligner(Source))
                {
                    IoCoolingBuffer coolingBuffer = GetCoolBuffer(Source);
                    if (coolingBuffer != null)
                    {
                        // Wait the settle delay (step 21) before lowering the buffer with the
                        // wafer size of the slot.
                        TimeDelay(21, delaytime);

                        CoolBufferMoveDown(11, GetCoolBuffer(Source), Singleton<WaferManager>.Instance.GetWaferSize(Source, Slot), _timeout, Notify, (o) => Stop(o));
                        WaitCoolBufferMoveDown(20, GetCoolBuffer(Source), "Wait CoolingBuffer Move Down...", _timeout, Notify, (o) => Stop(o));
                    }
                }

                // The completion text is posted before the after-swap blade checks, so it appears
                // even when those checks then fail.
                PostMessage(12, string.Format("Swap wafer {0}{1:D2} place blade {2}", Source.ToString(), Slot + 1, PlaceBlade.ToString()));

                CheckBladeWaferIsExist(17, robot, Hand.Blade1, _timeout);

                CheckBladeWaferIsExist(18, robot, Hand.Blade2, _timeout);

                CheckAfterSwap(8, "Check wafer information after swap", Source, Slot, PlaceBlade, Notify, (o) => Stop(o));
            }
            catch (RoutineBreakException ex)
            {
                return Result.RUN;
            }
            catch (RoutineFaildException ex)
            {
                IsStopped = true;
                return Result.FAIL;
            }

            IsStopped = true;
            return Result.DONE;
        }

        /// <summary>
        /// Progress text is posted under Module with a swap prefix.
        /// </summary>
        protected override void Notify(string message)
        {
            EV.PostMessage(Module, EventEnum.DefaultInformation, string.Format("Swap wafer:{0}", message));
        }

        /// <summary>
        /// Posts the failure under System with the source, the one-based slot and the place blade.
        /// IsStopped is left untouched here, since Monitor sets it when the failure exception
        /// arrives.
        /// </summary>
        protected override void Stop(string failReason)
        {
            string extraInfo = string.Empty;
            EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultInformation, string.Format("Swap wafer {0}{1:D2} with arm {2} failed, {3}", Source.ToString(), Slot + 1, PlaceBlade.ToString(), failReason));
        }

        /// <summary>
        /// When all three offsets are zero the plain Swap is sent; otherwise SwapEx gets x, y, z
        /// and a trailing 0. For example, offsets 0, 0, 5 take SwapEx. A FAIL result throws
        /// RoutineFaildException without calling error.
        /// </summary>
        private void SwapWafer(int id, string name, MECF.Framework.Common.Equipment.ModuleName chamber, int slot, Aitex.Sorter.Common.Hand blade, int x, int y, int z, Action<string> notify, Action<string> error)
        {
            var ret = Execute(id, () =>
            {
                notify(string.Format("Swap wafer {0}{1:D2}", chamber.ToString(), slot));
                string failReason = string.Empty;

                if (x == 0 && y == 0 && z == 0)
                    return robot.Swap(blade, chamber.ToString(), slot);
                else
                    return robot.SwapEx(blade, chamber.ToString(), slot,  x, y, z,0);
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// blade is the pick hand, and robot slot 0 stands for Blade1 and slot 1 for Blade2. The
        /// target slot must hold a wafer by record. The pick blade must be empty and the other
        /// blade loaded, both in WaferManager's record and by sensor. The first failing test posts
        /// its own event and returns false.
        /// </summary>
        public void CheckBeforeSwap(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            var ret = Execute(id, () =>
            {
                notify(string.Format("Check target {0}{1:D2} wafer information", chamber.ToString(), slot));

                string failReason = string.Empty;

                // The motion interlock is tested first, so a blocked move is reported before any
                // wafer presence test.
                if (!CheckRobotMotionInterlock(chamber, slot, out failReason))
                {
                    EV.PostMessage(ModuleName.System.ToString(), EventEnum.SwapInterlockFailed, string.Format("target {0}{1:D2},{2}", chamber.ToString(), slot + 1, failReason));
                    return false;
                }

                // Pick with Blade1, so Blade2 must hold the wafer to place. For example,
                // PlaceBlade Blade2 leads to this branch.
                if (blade == Hand.Blade1)
                {
                    var chmWhDo = Singleton<WaferManager>.Instance.CheckWafer(chamber, slot, WaferStatus.HasWafer);
                    if (!chmWhDo)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.SwapTargetNoWafer, string.Format("target {0}{1:D2}", chamber.ToString(), slot + 1));
                        return false;
                    }

                    var bladeoneWhdo = Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, 0, WaferStatus.HasWafer);
                    if (bladeoneWhdo)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.SwapBladeHasWafer);
                        return false;
                    }
                    var bladeoneWhds = CheckSeneorHasWafer(ModuleName.Robot, 0);
                    if (bladeoneWhds)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.SwapBladeHasWafer);
                        return false;
                    }

                    var bladetwoShouldNoWhdo = Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, 1, WaferStatus.HasWafer);
                    if (!bladetwoShouldNoWhdo)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.SwapBladeNoWafer);
                        return false;
                    }
                    // A true result from CheckSensorNoWafer means the sensor sees Blade2 empty,
                    // contradicting the record that it holds a wafer.
                    var bladetwoShouldNoWhds = CheckSensorNoWafer(ModuleName.Robot, 1);
                    if (bladetwoShouldNoWhds)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.SwapBladeNoWafer);
                        return false;
                    }
                }
                else
                {
                    // Pick with Blade2 (any value other than Blade1): the same tests run with the
                    // robot slots exchanged.
                    var chrmWhdo = Singleton<WaferManager>.Instance.CheckWafer(chamber, slot, WaferStatus.HasWafer);
                    if (!chrmWhdo)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.SwapTargetNoWafer, string.Format("target {0}{1:D2}", chamber.ToString(), slot + 1));
                        return false;
                    }

                    var bladetwoWhdo = Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, 1, WaferStatus.HasWafer);
                    if (bladetwoWhdo)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.SwapBladeHasWafer);
                        return false;
                    }
                    var bladetwoWhds = CheckSeneorHasWafer(ModuleName.Robot, 1);
                    if (bladetwoWhds)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.SwapBladeHasWafer);
                        return false;
                    }

                    var bladeoneShouldNoWhda = Singleton<WaferManager>.Instance.CheckWafer(ModuleName.Robot, 0, WaferStatus.HasWafer);
                    if (!bladeoneShouldNoWhda)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.SwapBladeNoWafer);
                        return false;
                    }
                    var bladeoneShouldNoWhds = CheckSensorNoWafer(ModuleName.Robot, 0);
                    if (bladeoneShouldNoWhds)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.SwapBladeNoWafer);
                        return false;
                    }
                }

                return true;
            });

            // On FAIL the error callback, Stop in Monitor, posts the reason before the routine
            // fails.
            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    error(string.Format("Failed to swap, wafer information not correct."));
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// blade is PlaceBlade, and only the blade sensors are read here, not WaferManager. The
        /// place blade must now read empty and the pick blade loaded. For example, PlaceBlade
        /// Blade1 needs slot 0 empty and slot 1 holding a wafer.
        /// </summary>
        public void CheckAfterSwap(int id, string name, ModuleName chamber, int slot, Hand blade, Action<string> notify, Action<string> error)
        {
            var ret = Execute(id, () =>
            {
                notify(name);

                if (blade == Hand.Blade1)
                {
                    var bladeoneB = CheckSensorNoWafer(ModuleName.Robot, 0);
                    if (!bladeoneB)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.SwapBladeNotEmptyAfterSwap);
                        return false;
                    }

                    var bladetwoB = CheckSeneorHasWafer(ModuleName.Robot, 1);
                    if (!bladetwoB)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.SwapBladeNoWaferAfterSwap);
                        return false;
                    }
                }
                else
                {
                    var bladetwoA = CheckSensorNoWafer(ModuleName.Robot, 1);
                    if (!bladetwoA)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.SwapBladeNotEmptyAfterSwap);
                        return false;
                    }

                    var bladeoneA = CheckSeneorHasWafer(ModuleName.Robot, 0);
                    if (!bladeoneA)
                    {
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.SwapBladeNoWaferAfterSwap);
                        return false;
                    }
                }

                return true;
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    error(string.Format("Failed to check information after swap."));
                    throw new RoutineFaildException();
                }
            }
        }
    }
}
