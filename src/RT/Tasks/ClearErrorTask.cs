/*
 * Clears errors in response to a "CLEAR" command. Execute requires the first argument to be
 * exactly "CLEAR" and passes the system ready and maintenance gates. It then either clears errors
 * on the whole system module or resets one named module. For the robot and the three load ports,
 * Execute then blocks the calling thread, polling once a second until the device stops being busy
 * or 60 seconds pass. Monitor reports the outcome from a load port device looked up under the name
 * "System": an error goes to CheckError, idle or absent gives true, and busy gives null.
 */
using System;
using System.Threading;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using Aitex.Core.Util;
using EFEM.RT.Modules;
using Aitex.Core.RT.Log;
using Efem.Protocol;

namespace EFEM.RT.Tasks
{
    public class ClearErrorTask : CheckImp, ITask
    {
        public ClearErrorTask()
        {
            // Set false here and in SetEventTask; the other tasks keep the inherited value.
            HasInfoMessage = false;
        }

        public bool Execute(out string result, params string[] args)
        {
            string moduleName = "System";
            // The comparison is ordinal and case-sensitive, so "clear" is rejected with PARAM_NG
            // before any policy check runs.
            if (!string.Equals(args[0], "CLEAR"))
            {
                result = PARAM_NG;
                return false;
            }

            // Gates run in order against the "System" module; the first one that fails returns
            // false, and its check fills result.
            if (!Check<NoReadyPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<MaintenancePolicy>(moduleName, out result))
            {
                return false;
            }

            if (args.Length == 1)
            {
                // The cast assumes the "System" entity is a SystemServerModule.
                SystemServerModule _device = (SystemServerModule)GetEntity(moduleName);
                _device.ClearError();
            }
            else if (args.Length > 1)
            {
                // The unit comes from the second argument, for example a load port name after
                // "CLEAR", and Args2Unit maps it to the entity name used below.
                moduleName = Args2Unit(args.Length > 0 ? args[1] : string.Empty);
                IServerModule module = GetEntity(moduleName);
                // Only system, robot, load port and aligner modules may be reset; a missing entity
                // or any other type gives PARAM_NG.
                if (module == null || (!(module is SystemServerModule) && !(module is RobotServerModule) && !(module is LoadPortServerModule) && !(module is AlignerServerModule)))
                {
                    result = PARAM_NG;
                    return false;
                }
                // A failed Reset returns false with the module's own result text.
                if (!module.Reset(out result))
                {
                    return false;
                }
                // The wait below happens only when Args2Unit yields exactly "Robot", "LP1", "LP2"
                // or "LP3"; system and aligner resets return right after Reset.
                switch (moduleName)
                {
                    case "Robot":
                        {
                            RobotBaseDevice robotBaseDevice = DEVICE.GetDevice<RobotBaseDevice>("Robot");
                            DateTime startTime = DateTime.Now;
                            // Sleeps before the first check, so even an idle robot costs one
                            // second. A device still busy after 60 seconds posts an alarm and
                            // fails, leaving result as Reset set it.
                            do
                            {
                                Thread.Sleep(1000);
                                if (DateTime.Now - startTime > TimeSpan.FromSeconds(60))
                                {
                                    EV.PostAlarmLog("System", "Clear error time out than 60s.", Aitex.Core.Common.SubsystemType.ADAPTER);
                                    return false;
                                }
                            } while (robotBaseDevice.IsBusy);
                            break;
                        }
                    case "LP1":
                    case "LP2":
                    case "LP3":
                        {
                            // Same one-second polling and 60-second limit as for the robot,
                            // applied to the load port device with the mapped name.
                            LoadPortBaseDevice loadPortDevice = DEVICE.GetDevice<LoadPortBaseDevice>(moduleName);
                            DateTime startTime = DateTime.Now;
                            do
                            {
                                Thread.Sleep(1000);
                                if (DateTime.Now - startTime > TimeSpan.FromSeconds(60))
                                {
                                    EV.PostAlarmLog("System", "Clear error time out than 60s.", Aitex.Core.Common.SubsystemType.ADAPTER);
                                    return false;
                                }
                            } while (loadPortDevice.IsBusy);
                            break;
                        }
                    default:
                        break;
                }


            }

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            SystemServerModule _module = (SystemServerModule)GetEntity("System");
            string moduleName = "System";
            // The load port device is fetched under the name "System"; when no such device exists,
            // the check below returns true at once.
            LoadPortBaseDevice _loadPortDevice = DEVICE.GetDevice<LoadPortBaseDevice>(moduleName);
            if (_loadPortDevice != null && _loadPortDevice.IsError)
            {
                // Only the hardware and internal categories are placed in the inherited flag3
                // field right before CheckError is called.
                flag3 = ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL;
                return CheckError(moduleName, out result);
            }

            if (_loadPortDevice == null || _loadPortDevice.IsBusy == false)
            {
                return true;
            }
            return null;
        }
    }
}
