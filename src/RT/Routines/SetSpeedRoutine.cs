/*
 * Sends one configured speed value to the robot for five speed types in turn. Each type is a step
 * that issues the command and then waits until the robot reports Idle. Initalize must run before
 * Start, because Start reads the timeout config item that only Initalize assigns, and Start also
 * reloads Speed from configuration. Each Monitor call returns RUN while a step is waiting, FAILED
 * on a failure or timeout, and DONE once all five steps have completed.
 */
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robot;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots;
using System;

namespace EFEM.RT.Routines
{
    public class SetSpeedRoutine : CommonRoutine, IRoutine
    {
        /// <summary>
        /// The default of 5 is replaced by Robot.RobotSpeed in Start.
        /// </summary>
        public int Speed = 5;

        /// <summary>
        /// Step ids, one for each speed type set in Monitor, in that order.
        /// </summary>
        private enum Set
        {
            H,
            M,
            L,
            O,
            B,
        }

        private SCConfigItem _scItemSpeed;
        private SCConfigItem _scItemTimeout;

        /// <summary>
        /// Held in seconds; SetSpeed multiplies it by 1000, so 5 becomes a 5000 ms limit for each
        /// step.
        /// </summary>
        private int _timeout = 5;

        /// <summary>
        /// The arguments are not stored; Module and Name stay as CommonRoutine leaves them.
        /// </summary>
        public SetSpeedRoutine(string module, string name)
        {

        }

        public bool Initalize()
        {
            _scItemTimeout = SC.GetConfigItem("Robot.TimeLimitRobotHome");
            _scItemSpeed = SC.GetConfigItem("Robot.RobotSpeed");
            return true;
        }

        public void Terminate()
        {

        }

        public Result Start(params object[] objs)
        {
            Reset();
            _timeout = _scItemTimeout.IntValue;
            EV.PostMessage(ModuleName.Robot.ToString(), EventEnum.DefaultMessage, $"Set robot speed start.{Speed}");
            Speed = SC.GetValue<int>("Robot.RobotSpeed");
            return Result.RUN;
        }

        public Result Monitor()
        {
            try
            {
                SetSpeed((int)Set.H, "Set No-wafer transfer speed", SpeedType.HighSpeedWithNoWafer, Speed, _timeout, Notify, Stop);
                SetSpeed((int)Set.M, "Set With-wafer transfer speed", SpeedType.HighSpeedWithWafer, Speed, _timeout, Notify, Stop);
                SetSpeed((int)Set.L, "Set Low speed", SpeedType.LowSpeed, Speed, _timeout, Notify, Stop);
                SetSpeed((int)Set.O, "Set Home speed", SpeedType.HomeSpeed, Speed, _timeout, Notify, Stop);
                SetSpeed((int)Set.B, "Set Speed in low-speed-area", SpeedType.HighSpeedWithWaferBypasssPreChamber, Speed, _timeout, Notify, Stop);
            }
            catch (RoutineBreakException)
            {
                return Result.RUN;
            }
            catch (RoutineFaildException)
            {
                return Result.FAILED;
            }
            EV.PostMessage(ModuleName.Robot.ToString(), EventEnum.DefaultMessage, "Set speed end");
            return Result.DONE;
        }

        public void Abort()
        {

        }

        /// <summary>
        /// The step sends the speed type name and value, then completes once the robot is Idle
        /// again within time seconds.
        /// </summary>
        protected void SetSpeed(int id, string name, SpeedType type, int speed, int time, Action<string> notify, Action<string> error)
        {
            var (isExecute, res) = ExecuteAndWait<int>(id, () =>
            {
                notify(name);
                robot.SetSpeed(type.ToString(), speed);

                return true;
            }, () =>
            {
                if (robot.RobotState == RobotStateEnum.Idle) return true;
                return false;
            }, time * 1000);


            if (isExecute)
            {
                if (res == Result.FAILED)
                    throw new RoutineFaildException();
                // A step that does not see Idle in time reports the limit in seconds and fails the
                // routine.
                if (res == Result.TIMEOUT)
                {
                    error($"set speed timeout, than {time} seconds");
                    throw new RoutineFaildException();
                }
                // Any other result while the step is active throws RoutineBreakException, which
                // Monitor turns into RUN, so later steps wait for a later call.
                throw new RoutineBreakException();
            }
        }

        protected override void Notify(string message)
        {
            EV.PostMessage(Module, EventEnum.DefaultMessage, $"Set Speed :{message}");
        }

        /// <summary>
        /// Used as the error callback, so a timeout is posted as a DefaultAlarm for this module.
        /// </summary>
        protected override void Stop(string failReason)
        {
            EV.PostMessage(Module, EventEnum.DefaultAlarm, $"Set speed failed:{failReason}");
        }
    }
}
