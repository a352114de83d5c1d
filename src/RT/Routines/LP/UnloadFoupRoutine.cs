/*
 * Undocks a FOUP from one load port as a polled routine. Start checks the dock state, the optional
 * robot interlock and the device's IsEnableUnload, then clears IsStopped. Each Monitor call sends
 * the unload command and waits for the port's motion to finish under the configured unload
 * timeout. IsStopped gates Monitor: Initalize sets it, and it is set again on completion or
 * failure, so Monitor reports DONE when there is nothing to run. UnloadLight is a separate helper
 * that sets the load indicator to the undock state and waits for the device to go idle.
 */
using System;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.TDK;

namespace EFEM.RT.Routines.LP
{
    /// <summary>
    /// unload
    /// 0   Unload                      300s
    /// 1   Unload Complete      Unload timeout
    /// 2   light                10s
    /// </summary>
    internal class UnloadFoupRoutine : CommonRoutine, IRoutine
    {
        /// <summary>
        /// Fetched in the constructor from the unload time limit; Start copies its current IntValue
        /// into _timeoutUnload.
        /// </summary>
        private SCConfigItem _scLoadTimeout = null;
        private int _timeoutUnload = 0;

        LoadPortBaseDevice _device = null;
        public ModuleName Chamber { get; set; }
        /// <summary>
        /// UnloadFoup Step
        /// </summary>
        public enum UnloadFoupStep
        {
            /// <summary>
            /// Step ids for the base helpers; Monitor passes UNLOAD and then WaitUnload.
            /// </summary>
            UNLOAD,
            WaitUnload,
            UnladoLight
        }

        public UnloadFoupRoutine()
        {
            Name = "Unload";
            _scLoadTimeout = SC.GetConfigItem("LoadPort.TimeLimitLoadportUnload");
        }

        /// <summary>
        /// 如果IsStopped 为True， 则不做任何动作，为FALSE时需要等待unload完成
        /// </summary>
        public bool Initalize()
        {
            IsStopped = true;
            return true;
        }

        public Result Start(params object[] objs)
        {
            _timeoutUnload = _scLoadTimeout.IntValue;
            Reset();
            _device = DEVICE.GetDevice<LoadPortBaseDevice>(Chamber.ToString());

            // Posted before the checks below, so a rejected start posts UnloadFoupStart and then a
            // warning or UnloadFoupFailed.
            EV.PostMessage(Chamber.ToString(), EventEnum.UnloadFoupStart, Chamber.ToString());

            string reason = string.Empty;
            // Only the UNDOCK state is rejected here; any other dock state goes on to the
            // interlock and enable checks.
            if (_device.DockState == Aitex.Sorter.Common.FoupDockState.UNDOCK)
            {
                EV.PostMessage(Chamber.ToString(), EventEnum.DefaultWarning, String.Format("{0} is unload, can't do again", Chamber.ToString()));
                return Result.FAIL;
            }

            if (SC.GetValue<bool>("System.LPRobotActionIntervene"))
            {
                if (!CheckLoadportMotionInterlock(Chamber, out reason))
                {
                    EV.PostMessage(Chamber.ToString(), EventEnum.UnloadFoupFailed, reason);
                    return Result.FAIL;
                }
            }

            if (!_device.IsEnableUnload(out reason))
            {
                EV.PostMessage(Chamber.ToString(), EventEnum.DefaultWarning, reason);
                return Result.FAIL;
            }
    
            // Cleared only after every check passes. A rejected start leaves IsStopped as it was,
            // so after Initalize, Monitor keeps returning DONE.
            IsStopped = false;
            return Result.RUN;
        }

        public Result Monitor()
        {
            // A routine that was never started, or has already finished, reports DONE on every
            // poll.
            if (IsStopped) return Result.DONE;

            try
            {
                // Unload throws only on FAIL, so in the pass that sends the command Monitor goes
                // straight on to the motion wait.
                Unload((int)UnloadFoupStep.UNLOAD, "Unload", _timeoutUnload, Notify, Stop);
                WaitLoadportMotion((int)UnloadFoupStep.WaitUnload, _device, "Wait Unload...", _timeoutUnload, Notify, Stop);
            }
            catch (RoutineBreakException)
            {
                return Result.RUN;
            }
            catch (RoutineFaildException)
            {
                // Set on failure as well as success, so later polls return DONE instead of
                // rerunning the steps.
                IsStopped = true;
                return Result.FAIL;
            }

            IsStopped = true;
            EV.PostMessage(Chamber.ToString(), EventEnum.UnloadFoupEnd, Chamber.ToString());
            return Result.DONE;
        }

        public void Abort()
        {

        }

        protected void Unload(int id, string name, int time, Action<string> notify, Action<string> error)
        {
            // Execute gets no wait condition; completion is left to the WaitUnload step.
            var result = Execute(id, () =>
            {
                notify(string.Format("{0} Home", _device.Name));
                string message = string.Empty;
                return _device.Unload(out message);
            });

            if (result.Item1)
            {
                if (result.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// UnloadLight
        /// </summary>
        public void UnloadLight(int id, LoadPort device, string name, int time, Action<string> notify, Action<string> error)
        {
            var preResult = ExecuteAndWait(id
                , () =>
                {
                    notify(string.Format("{0} unload light", device.Name));
                    string reason = string.Empty;
                    return device.SetIndicator(Indicator.LOAD, Aitex.Sorter.Common.IndicatorState.UNDOCK, out reason);
                }
                , () =>
                {
                    if (!device.IsBusy)
                    {
                        return true;
                    }
                    return false;
                }
                , time * 1000
                );

            // With Item1 true, FAIL or TIMEOUT throw a failure, and any other result throws a
            // break so the calling pass returns RUN.
            if (preResult.Item1)
            {
                if (preResult.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (preResult.Item2 == Result.TIMEOUT)
                {
                    error(string.Format("{0} timeout, than {1} seconds", name, time));
                    throw new RoutineFaildException();
                }

                throw new RoutineBreakException();
            }
        }

        protected override void Notify(string message)
        {
            EV.PostMessage(Module, EventEnum.GeneralInfo, string.Format("Unload :{0}", message));
        }

        /// <summary>
        /// Failures are posted as UnloadFoupFailed under Module.
        /// </summary>
        protected override void Stop(string failReason)
        {
            string reason = string.Empty;
            EV.PostMessage(Module, EventEnum.UnloadFoupFailed, failReason);
        }
    }
}
