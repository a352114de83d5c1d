/*
 * Docks a FOUP on one load port as a polled routine. StartRoutine or Start validates the port and
 * clears IsStopped; each Monitor call then sends the load command and waits for the port's motion
 * to finish, with both steps using the same configured timeout. IsStopped gates Monitor: Initalize
 * sets it, so Monitor reports DONE without acting until a start succeeds, and Monitor sets it
 * again on success or failure. GetWaferMap follows the same send-then-wait pattern against the
 * device's mapping query.
 */
using System;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;


namespace EFEM.RT.Routines.LP
{
    /// <summary>
    ///  Mapping, Load
    /// 0   Load            300s
    /// 1   Load Complete   Load timeout
    /// 2   GetMap          Map timeout
    /// </summary>
    internal class LoadFoupRoutine : CommonRoutine, IRoutine
    {
        /// <summary>
        /// Fetched in the constructor rather than in Initalize; each start copies its current
        /// IntValue into _timeoutLoad.
        /// </summary>
        private SCConfigItem _scLoadTimeout = null;
        private int _timeoutLoad = 0;

        LoadPortBaseDevice _device = null;
        public ModuleName Chamber { get; set; }

        /// <summary>
        /// True until StartRoutine or Start has fetched the device.
        /// </summary>
        public bool IsDeviceNull 
        { 
            get
            {
                return _device == null;
            }
        
        }
        /// <summary>
        /// Load Foup Step
        /// </summary>
        public enum LoadFoup
        {
            LOAD,
            WaitLoad,
            GetMap
        }
        public LoadFoupRoutine(string module, string name)
        {
            _scLoadTimeout = SC.GetConfigItem("LoadPort.TimeLimitLoadportLoad");
        }

        /// <summary>
        /// 如果IsStopped 为True， 则不做任何动作，为FALSE时需要等待load完成
        /// </summary>
        public bool Initalize()
        {
            IsStopped = true;
            return true;
        }

        /// <summary>
        /// Sets Chamber from the argument, then rejects the start in three cases: the port is
        /// already docked, the robot interlock fails (checked only when
        /// System.LPRobotActionIntervene is on), or IsEnableLoad gives a reason. Each rejection
        /// posts an event and returns FAIL without touching IsStopped.
        /// </summary>
        public Result StartRoutine(ModuleName lp)
        {
            Chamber = lp;
            _timeoutLoad = _scLoadTimeout.IntValue;
            Reset();
            _device = DEVICE.GetDevice<LoadPortBaseDevice>(Chamber.ToString());

            if( _device.DockState == Aitex.Sorter.Common.FoupDockState.DOCK )
            {
                EV.PostMessage(Chamber.ToString(), EventEnum.DefaultWarning, String.Format("{0} is load already, can't do again", Chamber.ToString()));
                return Result.FAIL;
            }

            string reason = string.Empty;
            if (SC.GetValue<bool>("System.LPRobotActionIntervene"))
            {
                if (!CheckLoadportMotionInterlock(Chamber, out reason))
                {
                    EV.PostMessage(Chamber.ToString(), EventEnum.LoadFoupFailed, reason);
                    return Result.FAIL;
                }
            }
            if (!_device.IsEnableLoad(out reason))
            {
                EV.PostMessage(Chamber.ToString(), EventEnum.DefaultWarning, reason);
                return Result.FAIL;
            }

            EV.PostMessage(Chamber.ToString(), EventEnum.LoadFoupStart, Chamber.ToString());
            // Cleared only after every check passes. After a rejected start, Monitor keeps
            // returning DONE if Initalize had set IsStopped.
            IsStopped = false;
            return Result.RUN;
        }

        /// <summary>
        /// Uses the Chamber already assigned and checks only the dock state. It does not run the
        /// interlock and IsEnableLoad checks that StartRoutine does.
        /// </summary>
        public Result Start(params object[] objs)
        {
            _timeoutLoad = _scLoadTimeout.IntValue;
            Reset();
            _device = DEVICE.GetDevice<LoadPortBaseDevice>(Chamber.ToString());

            if (_device.DockState == Aitex.Sorter.Common.FoupDockState.DOCK)
            {
                EV.PostMessage(Chamber.ToString(), EventEnum.DefaultWarning, String.Format("{0} is load already, can't do again", Chamber.ToString()));
                return Result.FAIL;
            }

            EV.PostMessage(Chamber.ToString(), EventEnum.LoadFoupStart, Chamber.ToString());
            IsStopped = false;
            return Result.RUN;
        }

        public Result Monitor()
        {
            // A routine that was never started, or has already finished, reports DONE on every
            // poll without touching the device.
            if (IsStopped) return Result.DONE;

            try
            {
                MapLoadFoup((int)LoadFoup.LOAD, "Mapping&Load", _timeoutLoad, Notify, Stop);
                WaitLoadportMotion((int)LoadFoup.WaitLoad, _device, "Wait Load...", _timeoutLoad, Notify, Stop);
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
            EV.PostMessage(Chamber.ToString(), EventEnum.LoadFoupEnd, Chamber.ToString());
            return Result.DONE;
        }

        public void Abort()
        {

        }

        protected void MapLoadFoup(int id, string name, int time, Action<string> notify, Action<string> error)
        {
            // Execute gets no wait condition; completion is waited for by the WaitLoadportMotion
            // step that follows in Monitor.
            var result = Execute(id, () =>
            {
                notify(string.Format("{0} Load", _device.Name));
                string message = string.Empty;
                return _device.Load(out message);
            });

            // Only a FAIL result throws. Any other outcome returns normally, so Monitor reaches
            // the wait step in the same pass.
            if(result.Item1)
            {
                if(result.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }

        }

        /// <summary>
        /// Get Wafer Map
        /// </summary>
        protected void GetWaferMap(int id, string name, int time, Action<string> notify, Action<string> error)
        {
            // The first lambda sends the map query. The second treats mapping as finished once the
            // device is no longer busy.
            var preResult = ExecuteAndWait(id
                , () =>
                {
                    notify(string.Format("Query Mapping"));
                        string reason = string.Empty;
                    return _device.QueryWaferMap(out reason);
                }
                , () =>
                {
                    if (!_device.IsBusy)               //IsBusy 不再 mapping 时， 可以认为已经检索完成
                    {
                        return true;
                    }
                    return false;
                }
                , time * 1000
                );

            // With Item1 true, FAIL throws a failure. TIMEOUT also fails after reporting: a time
            // of 60 passes 60000 as the limit and reports 60 seconds. Any other result throws a
            // break, so Monitor returns RUN.
            if (preResult.Item1)
            {
                if (preResult.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (preResult.Item2 == Result.TIMEOUT)
                {
                    error(string.Format("Query Mapping time out, using more than {0} seconds", time));
                    throw new RoutineFaildException();
                }

                throw new RoutineBreakException();
            }
        }


        protected override void Notify(string message)
        {
            EV.PostMessage(Module, EventEnum.GeneralInfo, string.Format("Load Foup:{0}", message));
        }

        /// <summary>
        /// Failures are posted as LoadFoupFailed under Module.
        /// </summary>
        protected override void Stop(string failReason)
        {
            string reason = string.Empty;
            EV.PostMessage(Module, EventEnum.LoadFoupFailed, failReason);
        }
    }
}
