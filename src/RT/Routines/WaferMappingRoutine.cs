/*
 * Maps the wafers at a load port as a step sequence run by repeated Monitor calls. Start parses
 * the module name from its first argument, checks it against the WAFSHEnable setting and resolves
 * the load port device by its cassette type. Monitor checks load port readiness, then either has
 * the robot map and report the result (WAFSHEnable exactly false) or asks the load port for its
 * map. A RoutineBreakException ends a call with RUN, a RoutineFaildException with FAIL, and a full
 * pass posts an end message and returns DONE.
 */
using System;

using Aitex.Core.RT.Device;
using Aitex.Core.Util;
using Aitex.Core.Common;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;

using MECF.Framework.Common.Equipment;

using EFEM.RT.Devices.LoadPorts.JetOpenCst;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace EFEM.RT.Routines
{
    public class WaferMappingRoutine : CommonRoutine, IRoutine
    {
        private enum Mapping
        {
            CheckLoadPortReadyMap,
            CheckRobotMapInterlock,
            CheckRobotReadyMap,
            QueryRobotParameter,
            RobotServoOff,
            WaitRobotServoOff,
            SetWaferSizeParameter0000,
            SetWaferSizeParameter0114,
            RobotServoOn,
            WaitRobotServoOn,
            MapWafer,
            WaitMapping,
            GetWaferMap
        }

        /// <summary>
        /// True while no load port device has been resolved, as for a non-load-port source or a
        /// CstType other than 0, 1 or 2. Start does not clear _lp, so a device from an earlier
        /// Start stays.
        /// </summary>
        public bool IsDeviceNull
        {
            get
            {
                return _lp == null;
            }
        }

        private LoadPortBaseDevice _lp;

        private SCConfigItem _scPickTimeout = null;

        private WaferSize _waferSize;

        /// <summary>
        /// Seconds from Robot.TimeLimitForPickWafer, read at each Start. The map queries multiply
        /// it by 1000, so 30 becomes 30000.
        /// </summary>
        private int _timeout = 0;

        /// <summary>
        /// Read once per instance; a missing setting counts as false.
        /// </summary>
        private bool MultiWaferSize = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("MultiWaferSize") ?? false;

        public WaferMappingRoutine()
        {
            Name = "Wafer Mapping";
            _scPickTimeout = SC.GetConfigItem("Robot.TimeLimitForPickWafer");
        }

        public bool Initalize()
        {
            return true;
        }

        public ModuleName Source { get; set; }

        /// <summary>
        /// objs[0] must be the module name as a string. An empty or unparsable name fails with only
        /// a log entry and no event.
        /// </summary>
        public Result Start(params object[] objs)
        {
            Reset();
            _timeout = SC.GetValue<int>("Robot.TimeLimitForPickWafer");
            Name = "Wafer Mapping";
            Reset();
            NeedSetParameter = true;
            
            string strSource = (string)objs[0];


            if (string.IsNullOrEmpty(strSource) || !Enum.TryParse(strSource, out ModuleName moduleName))
            {
                LOG.Write("Start map wafer argument is not valid");
                return Result.FAIL;
            }
            Source = moduleName;

            // GetValue yields a nullable here, and a missing WAFSHEnable compares unequal to
            // false. So a non-load-port source is accepted only when the setting is exactly false.
            if (!ModuleHelper.IsLoadPort(Source) && Singleton<DeviceDefineManager>.Instance.GetValue<bool>("WAFSHEnable") != false)
            {
                LOG.Write("Start map wafer source is not a load port");
                return Result.FAIL;
            }
            
            if (ModuleHelper.IsLoadPort(Source))
            {
                // CstType 0 and 2 resolve the generic device and 1 the OpenStageJet device under
                // the same name. Any other value leaves _lp and _waferSize unchanged.
                if (SC.GetValue<int>(string.Format("LoadPort.{0}.CstType", Source)) == 0)
                {
                    _lp = DEVICE.GetDevice<LoadPortBaseDevice>(Source.ToString());
                    _waferSize = _lp.GetCurrentWaferSize();
                }

                else if (SC.GetValue<int>(string.Format("LoadPort.{0}.CstType", Source)) == 1)
                {
                    _lp = DEVICE.GetDevice<OpenStageJet>(Source.ToString());
                    _waferSize = _lp.GetCurrentWaferSize();
                }
                else if (SC.GetValue<int>(string.Format("LoadPort.{0}.CstType", Source)) == 2)
                {
                    _lp = DEVICE.GetDevice<LoadPortBaseDevice>(Source.ToString());
                    _waferSize = _lp.GetCurrentWaferSize();
                }
            }

            EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultInformation, string.Format("Wafer Mapping {0} start.", Source.ToString()));
            return Result.RUN;
        }

        /// <summary>
        /// There is no stopped flag here: every call starts again from the load port check.
        /// </summary>
        public Result Monitor()
        {
            try
            {
                // A non-load-port Source skips the readiness check. With WAFSHEnable set, Start
                // rejects such a Source, since the load-port query dereferences _lp.
                if (ModuleHelper.IsLoadPort(Source))
                    CheckLoadPortReady((int)Mapping.CheckLoadPortReadyMap, _lp);

                // Only an explicit false takes the robot path. True or missing queries the load
                // port, and for those values Start has already required a load port source.
                if (Singleton<DeviceDefineManager>.Instance.GetValue<bool>("WAFSHEnable") == false)
                {
                    CheckRobotReady((int)Mapping.CheckRobotReadyMap);

                    MapWafer((int)Mapping.MapWafer);

                    WaitRobotMotion((int)Mapping.WaitMapping, robot, "Wait robot motion finish", _timeout, Notify, (o) => Stop(o));

                    GetWaferMap((int)Mapping.GetWaferMap, "Get wafer Mapping", Source, _timeout, Notify, (o) => Stop(o));
                }
                else
                {
                    GetWaferMap((int)Mapping.GetWaferMap, _lp, _timeout);
                }
            }
            catch (RoutineBreakException ex)
            {
                return Result.RUN;
            }
            catch (RoutineFaildException ex)
            {
                return Result.FAIL;
            }
            EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultInformation, string.Format("Wafer mapping {0} end.", Source.ToString()));
            return Result.DONE;
        }

        /// <summary>
        /// Uses Check rather than Execute. Once it reports, success still throws
        /// RoutineBreakException, so the call that passes the check ends with RUN. Failure logs the
        /// device's reason as a warning, then stops.
        /// </summary>
        public void CheckLoadPortReady(int id, LoadPortBaseDevice device)
        {
            var ret = Check(id, () =>
            {
                Notify(string.Format("{0} check enable transfer", device.Name));

                string reason = null;
                bool ret1 = device.IsEnableMapWafer(out reason);


                if (!ret1)
                {
                    EV.PostWarningLog(device.Name, $"{device.Name} can not maping,LP is not ready,{reason}. ");
                }
                return ret1;
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    Stop("Load Port not ready to map wafer");
                    throw new RoutineFaildException();
                }

                throw new RoutineBreakException();
            }
        }

        /// <summary>
        /// reason is captured by the lambda so the interlock's text reaches Stop on failure.
        /// Success also ends the call with RUN.
        /// </summary>
        public void CheckRobotReady(int id)
        {
            string reason = string.Empty;

            var ret = Check(id, () =>
            {
                Notify(string.Format("check robot ready map"));

                return CheckRobotMotionInterlock(out reason);
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    Stop(reason);
                    throw new RoutineFaildException();
                }

                throw new RoutineBreakException();
            }
        }

        protected override void Notify(string message)
        {
            EV.PostMessage(Module, EventEnum.DefaultInformation, string.Format("Wafer mapping:{0}", message));
        }

        /// <summary>
        /// Posts a warning, not information, naming the source and the reason.
        /// </summary>
        protected override void Stop(string failReason)
        {
            string extraInfo = string.Empty;

            EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultWarning, string.Format("Wafer mapping {0} stopped, {1}", Source.ToString(), failReason));
        }

        /// <summary>
        /// Starts the robot's mapping motion at Source. Completion is left to the WaitRobotMotion
        /// step that follows in Monitor.
        /// </summary>
        public void MapWafer(int id)
        {
            string reason = string.Empty;
            var ret = Execute(id, () =>
            {
                Notify(string.Format("Wafer Mapping for {0}", Source));


                return robot.WaferMapping(Source, out reason);
            });

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    Stop(reason);
                    throw new RoutineFaildException();
                }
            }
        }

        /// <summary>
        /// Queries the map from the load port and counts it finished once the device is no longer
        /// busy. time is in seconds, so 20 gives a 20000 limit and the text "more than 20 seconds".
        /// FAIL throws without a message, TIMEOUT reports through Stop, and any other handled
        /// result ends the call with RUN.
        /// </summary>
        protected void GetWaferMap(int id, LoadPortBaseDevice device, int time)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                Notify(string.Format("Query Mapping"));
                string reason = string.Empty;
                return device.QueryWaferMap(out reason);
            }, () =>
            {
                if (!device.IsBusy)
                {
                    
                    return true;
                }
                return (bool?)false;
            }, time * 1000);

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {

                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TIMEOUT)
                {
                    Stop(string.Format("Query Mapping time out, using more than {0} seconds", time));
                    throw new RoutineFaildException();
                }

                throw new RoutineBreakException();
            }
        }

        /// <summary>
        /// Works like the load port overload, but asks the robot for chamber's map and finishes
        /// when the robot state reaches Done. Timeouts are reported through error.
        /// </summary>
        protected void GetWaferMap(int id, string name, ModuleName chamber, int time, Action<string> notify, Action<string> error)
        {
            var ret = ExecuteAndWait(id, () =>
            {
                notify(string.Format("Query Mapping"));
                string reason = string.Empty;
                return robot.QueryWaferMap(chamber, out reason);
            }, () =>
            {
                if (robot.RobotState == MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotStateEnum.Done)
                {
                    return true;
                }
                return (bool?)false;
            }, time * 1000);

            if (ret.Item1)
            {
                if (ret.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (ret.Item2 == Result.TIMEOUT)
                {
                    error(string.Format("Query Mapping time out, using more than {0} seconds", time));
                    throw new RoutineFaildException();
                }

                throw new RoutineBreakException();
            }
        }

    }
}
