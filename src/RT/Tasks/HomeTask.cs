/*
 * Homes a single robot, load port or buffer module. Execute resolves the module from args[0],
 * rejects any other entity type, and runs the policy chain, which includes air and arm-extend
 * checks. It then clears the module's Initialized flag and calls Home on the entity. Monitor
 * resolves the same module on every poll and sets Initialized back to true only when the module is
 * no longer busy and its own completion condition holds. The flag therefore stays false for as
 * long as the home runs.
 */
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.Util;
using System;

using Aitex.Core.RT.SCCore;
using MECF.Framework.Common.DBCore;
using Aitex.Core.RT.RecipeCenter;
using MECF.Framework.Common.SubstrateTrackings;
using Aitex.Sorter.Common;
using Aitex.Sorter.RT;
using Aitex.Core.RT.DataCenter;
using WaferSizeEnum = MECF.Framework.Common.CommonData.WaferSizeEnum;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace EFEM.RT.Tasks
{
    public class HomeTask : CheckImp, ITask
    {
        public bool Execute(out string result, params string[] args)
        {
            result = string.Empty;

            // With no arguments, an empty string is passed to Args2Unit. When the resolved name is
            // empty, the command is rejected with PARAM_NG before any entity lookup.
            string entityName = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            if (string.IsNullOrEmpty(entityName))
            {
                result = PARAM_NG;
                return false;
            }
            IServerModule entity = GetEntity(entityName);

            // Only robot, load port and buffer server modules can be homed. An unknown name, which
            // gives a null entity, or any other module type returns PARAM_NG.
            if (entity == null
                || (!(entity is RobotServerModule)
                && !(entity is LoadPortServerModule)
                && !(entity is BufferServerModule)))
            {
                result = PARAM_NG;
                return false;
            }

            //1. not ready
            //2. not init
            //3. ems on
            //4. alarm
            //5. maintenance mode
            //6. hold

            if (!Check<NoReadyPolicy>(entityName, out result))
            {
                return false;
            }

            //check device state before do home
            if (!Check<NoInitCompletedPolicy>(entityName, out result))
            {
                return false;
            }

            if (!Check<NoOriginCompletedPolicy>(entityName, out result))
            {
                return false;
            }

            if (!Check<VacPolicy>(entityName, out result))
            {
                return false;
            }

            if (!Check<AirPolicy>(entityName, out result))
            {
                return false;
            }

            if (!Check<EMSPolicy>(entityName, out result))
            {
                return false;
            }

            if (!Check<ErrorPolicy>(entityName, out result))
            {
                return false;
            }

            // The busy check here is InitBusyPolicy rather than the BusyPolicy used by the motion
            // tasks.
            if (!Check<InitBusyPolicy>(entityName, out result))
            {
                return false;
            }

            if (!Check<HoldPolicy>(entityName, out result))
            {
                return false;
            }

            if (!Check<MaintenancePolicy>(entityName, out result))
            {
                return false;
            }

            if (!Check<LinkPolicy>(entityName, out result))
            {
                return false;
            }

            if(!Check<ArmExtendPolicy>(entityName, out result))
            {
                return false;
            }

            if (!Check<PowerDownPolicy>(entityName, out result))
            {
                return false;
            }


            //do home
            entity.Initialized = false;

            //execute home
            if(!entity.Home(out result))
            {
                // If Home fails, result carries its reason and the module stays marked not
                // initialized, because the flag was cleared before the call.
                return false;
            }

            return true;
        }

        /// <summary>
        /// monitor task state
        /// </summary>
        /// <param name="result"></param>
        /// <returns>
        /// true-the task is finished
        /// false-the task is error
        /// null-the task is not finished
        /// </returns>
        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;

            string moduleName = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            // The module is resolved from args again on every poll, so Monitor must receive the
            // same first argument that Execute got.
            IServerModule entity = GetEntity(moduleName);

            //module error
            if (entity.Error)
            {
                // The inherited masks flag1 to flag3 are set to the full code lists right before
                // CheckError is called.
                flag1 = ErrorCheckList1.VAC | ErrorCheckList1.AIR | ErrorCheckList1.STALL | ErrorCheckList1.LIMIT | ErrorCheckList1.SENSOR | ErrorCheckList1.POSITION | ErrorCheckList1.EMS | ErrorCheckList1.COMM | ErrorCheckList1.COMM2 | ErrorCheckList1.VACON | ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON | ErrorCheckList1.CLAMPOF;
                flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF | ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF | ErrorCheckList2.DBLWAF | ErrorCheckList2.BAOWAF | ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S | ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY | ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG | ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;
                flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 | ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST | ErrorCheckList3.ALIGNNG | ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL | ErrorCheckList3.E84_TIMEOUTx | ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                return CheckError(moduleName, out result);
            }

            //module not busy
            if (!entity.Busy)
            {
                //loadport
                if (ModuleHelper.IsLoadPort(ModuleHelper.Converter(moduleName)))
                {
                    var lpDevice = DEVICE.GetDevice<LoadPortBaseDevice>(moduleName);
                    // A load port finishes only once its device reports homed. At that point it is
                    // marked initialized and a status event is sent for that port; while it is not
                    // homed, control falls through to null.
                    if (lpDevice.IsHomed)
                    {
                        entity.Initialized = true;
                        Singleton<EfemEntity>.Instance.SendSigStatEvent(ModuleHelper.Converter(moduleName));
                        return true;
                    }
                }
                else if (ModuleHelper.IsRobot(ModuleHelper.Converter(moduleName))) 
                {
                    var rbDevice = DEVICE.GetDevice<RobotBaseDevice>("Robot");
                    // The robot branch always reads the device named "Robot", whatever module name
                    // was given, and finishes once that device reports ready.
                    if (rbDevice.IsReady())
                    {
                        entity.Initialized = true;
                        return true;
                    }
                }
                else
                {
                    // Any other accepted module, such as a buffer, finishes as soon as it is no
                    // longer busy.
                    entity.Initialized = true;
                    return true;
                }
            }

            // The module is still busy, or is a load port or robot not yet in its done state, so
            // the caller keeps polling.
            return null;
        }

    }
}
