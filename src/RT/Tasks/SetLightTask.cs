/*
 * Checks that a load port can take a light command. Execute accepts only a load port module and
 * runs a policy chain ending with NoPodPolicy. It returns true when every check passes and makes
 * no device call itself. Monitor then polls the load port device: it reports an error through
 * CheckError and finishes as soon as the port is no longer busy.
 */
using Aitex.Core.RT.Device;
using Aitex.Core.RT.SCCore;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.Event;
using MECF.Framework.Common.DBCore;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using Aitex.Core.Util;
using Aitex.Core.RT.IOCore;
using Aitex.Sorter.Common;
using Aitex.Sorter.RT;

using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.Common.CommonData;

namespace EFEM.RT.Tasks
{
    public class SetLightTask : CheckImp, ITask
    {
        public bool Execute(out string result, params string[] args)
        {

            // With no arguments, an empty string goes through Args2Unit, and the entity lookup
            // then decides whether the command is accepted.
            string moduleName = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            IServerModule entity = GetEntity(moduleName);

            // Anything other than a load port server module, including an unknown name, is
            // rejected with PARAM_NG.
            if (entity == null || !(entity is LoadPortServerModule))
            {
                result = PARAM_NG;
                return false;
            }


            //if result not ok , stop and return
            if (!Check<NoReadyPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<NoInitCompletedPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<NoOriginCompletedPolicy>(moduleName, out result))
            {
                return false;
            }


            if (!Check<AirPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<EMSPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<ErrorPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<BusyPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<HoldPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<RemovePolicy>(moduleName, out result))
            {
                return false;
            }

            //check link state
            if (!Check<LinkPolicy>(moduleName, out result))
            {
                return false;
            }

            //robot arm extend
            if (!Check<ArmExtendPolicy>(moduleName, out result))
            {
                return false;
            }


            if (!Check<PowerDownPolicy>(moduleName, out result))
            {
                return false;
            }


            // NoPodPolicy runs last, so every state failure above is reported before it.
            if (!Check<NoPodPolicy>(moduleName, out result))
            {
                return false;
            }

            // Reaching here means every check passed; result holds the value written by the last
            // check.
            return true;
        }

        /// <summary>
        /// Returns true once the port is idle, the CheckError result on error, and null otherwise.
        /// </summary>
        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            // The module is resolved from args again, so Monitor must receive the same first
            // argument that Execute got.
            string moduleName = Args2Unit(args.Length > 0 ? args[0] : string.Empty);

            //monitor device

            var device = DEVICE.GetDevice<LoadPortBaseDevice>(moduleName);

            //if device in error
            if (device.IsError)
            {
                // The inherited masks flag1 to flag3 are set to the full code lists right before
                // CheckError is called.
                flag1 = ErrorCheckList1.VAC | ErrorCheckList1.AIR | ErrorCheckList1.STALL | ErrorCheckList1.LIMIT | ErrorCheckList1.SENSOR | ErrorCheckList1.POSITION | ErrorCheckList1.EMS | ErrorCheckList1.COMM | ErrorCheckList1.COMM2 | ErrorCheckList1.VACON | ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON | ErrorCheckList1.CLAMPOF;
                flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF | ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF | ErrorCheckList2.DBLWAF | ErrorCheckList2.BAOWAF | ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S | ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY | ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG | ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;
                flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 | ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST | ErrorCheckList3.ALIGNNG | ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL | ErrorCheckList3.E84_TIMEOUTx | ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                return CheckError(moduleName, out result);
            }



            //if read finished
            if (!device.IsBusy)
            {
                // Completion here only requires the port to be not busy, while the robot tasks
                // wait for IsReady.
                return true;
            }

            // The port is still busy, so the caller keeps polling.
            return null;
        }
    }
}
