/*
 * Homes one load port through three polled steps. Start reads the timeout, resets step state,
 * looks up the load port device named by Chamber and checks the robot interlock. Each Monitor call
 * then runs the reset, home and wait-for-motion helpers in that order under fixed step ids. A
 * RoutineBreakException from any step becomes RUN, and a RoutineFaildException becomes FAIL.
 * Chamber must be set and Initalize called before Start, because Start reads the config item and
 * fetches the device through them.
 */
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using EFEM.RT.Devices;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace EFEM.RT.Routines.LP
{
    /// <summary>
    /// 按顺序home
    /// 0   Reset        10s
    /// 1   Home         Home timeout
    /// 2   Wait         Home timeout
    /// </summary>
    internal class HomeRoutine: CommonRoutine, IRoutine
    {
        /// <summary>
        /// Selects the load port. Start fetches the device by this value's name, and any value
        /// other than LoadPort1 is checked against the second robot sensor.
        /// </summary>
        public ModuleName Chamber { get; set; }
        /// <summary>
        /// Step ids passed to the base step helpers, numbered 0, 1, 2 in the same order Monitor
        /// runs the steps.
        /// </summary>
        private enum Home
        {
            Reset,
            Home,   
            Wait   
        }

        /// <summary>
        /// Filled only by Initalize; Start dereferences it, so calling Start first throws a
        /// NullReferenceException.
        /// </summary>
        private SCConfigItem _scHomeTimeout = null;
        private int _timeoutHome = 0;
        LoadPortBaseDevice _device = null;

        public HomeRoutine(string module, string name)
        {
            Module = module;
            Name = name;
        }

        public bool Initalize()
        {
            _scHomeTimeout = SC.GetConfigItem("LoadPort.TimeLimitLoadportLoad");
            return true;
        }

        public Result Start(params object[] objs)
        {
            // Copied on each start, so a changed setting applies to the next run. The one value
            // bounds both the reset step and the motion wait.
            _timeoutHome = _scHomeTimeout.IntValue;
            Reset();
            _device = DEVICE.GetDevice<LoadPortBaseDevice>(Chamber.ToString());

            EV.PostMessage(Chamber.ToString(), EventEnum.HomeStart, Chamber.ToString());
            string result = string.Empty;
            // The interlock is only checked when this system switch is on. A failed check posts
            // HomeFailed with the reason and returns before any motion.
            if (SC.GetValue<bool>("System.LPRobotActionIntervene"))
            {
                if (!CheckLoadportMotionInterlock(Chamber, out result))
                {
                    EV.PostMessage(Chamber.ToString(), EventEnum.HomeFailed, result);
                    return Result.FAIL;
                }
            }
            // The robot-extension sensors only raise a warning here; Start still returns RUN and
            // homing goes ahead.
            if (Chamber == ModuleName.LoadPort1)
            {
                if (DeviceModel.SensorRBNotExtendSIMF1 != null && DeviceModel.SensorRBNotExtendSIMF1.Value )
                {
                    EV.PostMessage(Chamber.ToString(), EventEnum.DefaultWarning, "robot Extend to LP1.");
                }
            }
            else
            {
                if (DeviceModel.SensorRBNotExtendSIMF2 != null && DeviceModel.SensorRBNotExtendSIMF2.Value)
                {
                    EV.PostMessage(Chamber.ToString(), EventEnum.DefaultWarning, "robot Extend to LP2.");
                }
            }
            return Result.RUN;
        }

        public Result Monitor()
        {
            try
            {
                // All three helpers are called on every pass. An exception from one skips the
                // helpers after it for that pass, and the catch blocks below turn it into RUN or
                // FAIL.
                LoadportReset((int)Home.Reset, _device, "reset", _timeoutHome, Notify, Stop);
                LoadportInit((int)Home.Home, _device, "home", Notify, Stop);
                WaitLoadportMotion((int)Home.Wait, _device, "homing...", _timeoutHome, Notify, Stop);
            }
            catch (RoutineBreakException)
            {
                return Result.RUN;
            }
            catch (RoutineFaildException)
            {
                return Result.FAIL;
            }

            // Completion is posted under the System module name rather than the port's.
            EV.PostMessage(ModuleName.System.ToString(), EventEnum.HomeDONE, ModuleName.System.ToString());
            return Result.DONE;
        }

        protected override void Notify(string message)
        {
            EV.PostMessage(Module, EventEnum.GeneralInfo, string.Format("Home sequence :{0}", message));
        }

        /// <summary>
        /// Failures are posted as HomeFailed under Module, which the constructor sets.
        /// </summary>
        protected override void Stop(string failReason)
        {
            string result = string.Empty;
            EV.PostMessage(Module, EventEnum.HomeFailed, failReason);
        }
    }

}
