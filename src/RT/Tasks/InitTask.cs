/*
 * Initializes one module or the whole system. Execute defaults to "System" when there is no
 * argument and runs a short policy chain. It clears Initialized on the target, and for System also
 * on the robot, every load port and the aligner, then calls Init on the entity. Monitor is polled
 * afterwards. Once the entity is no longer busy, it marks modules initialized. For System it also
 * marks origin search done, reports a fixed set of modules as initialized to the EFEM entity, and
 * sends status events.
 */
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.OperationCenter;
using System;

using Aitex.Core.RT.SCCore;
using Aitex.Core.RT.RecipeCenter;
using Aitex.Core.Util;
using MECF.Framework.Common.DBCore;
using MECF.Framework.Common.SubstrateTrackings;
using Aitex.Sorter.Common;
using Aitex.Sorter.RT;
using Aitex.Core.RT.DataCenter;
using WaferSizeEnum = MECF.Framework.Common.CommonData.WaferSizeEnum;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace EFEM.RT.Tasks
{
    public class InitTask : CheckImp, ITask
    {                                                         
        public bool Execute(out string result, params string[] args)
        {
            result = string.Empty;

            //execute task
            string entityName = args.Length > 0 ? Args2Unit(args[0]) : "System";

            IServerModule entity = GetEntity(entityName);

            // An unknown name gives a null entity and the command fails with PARAM_NG.
            if (entity == null)
            {
                result = PARAM_NG;
                return false;
            }

            if (!Check<InitNoReadyPolicy>(entityName, out result))
            {
                return false;
            }

            if (!Check<InitBusyPolicy>(entityName, out result))
            {
                return false;
            }

            if (!Check<HoldPolicy>(entityName, out result))
            {
                return false;
            }

            if (!Check<RemovePolicy>(entityName, out result))
            {
                return false;
            }

            // Maintenance mode is always checked on the System entity, whichever module was named.
            if (!Check<MaintenancePolicy>("System", out result))
            {
                return false;
            }

            //check link state
            if (!Check<LinkPolicy>(entityName, out result))
            {
                return false;
            }

            //do init     
            if (entityName == "System")
            {
                // For a system init, the robot, LP1 to LPn with n = LoadPortQuantity (LP1, LP2,
                // LP3 when it is 3) and the aligner, if installed, are marked not initialized
                // before Init starts. The true flags Monitor sets later therefore come from this
                // run.
                GetEntity("Robot").Initialized = false;                
                for (int i = 0; i < LoadPortQuantity; i++)
                {
                    GetEntity($"LP{i + 1}").Initialized = false;
                }
                if (AlignerInstalled)
                {
                    GetEntity("Aligner").Initialized = false;
                }
            }

            entity.Initialized = false;

            //execute task
            if (!entity.Init(out result))
            {
                // If Init fails, the cleared flags stay cleared and result holds the reason Init
                // returned.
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
            // The raw first argument is kept apart from the mapped module name. It is compared
            // with "SYSTEM" below to decide whether per-port status events are sent.
            string playLoad1 = args.Length > 0 ? args[0].ToString() : string.Empty;

            string moduleName = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            // Unlike Execute, an argument that maps to an empty name also falls back to System
            // here.
            if (string.IsNullOrEmpty(moduleName))
                moduleName = "System";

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

            //device busy
            if (!entity.Busy)
            {
                if (moduleName == "System")
                {
                    // On system completion, the robot and System are marked both initialized and
                    // origin searched.
                    GetEntity("Robot").Initialized = true;
                    GetEntity("System").Initialized = true;

                    GetEntity("Robot").OriginSearched = true;
                    GetEntity("System").OriginSearched = true;

                    for (int i = 0; i < LoadPortQuantity; i++)
                    {
                        GetEntity($"LP{i + 1}").Initialized = true;
                        GetEntity($"LP{i + 1}").OriginSearched = true;
                        // Per-port status events are skipped only when the raw argument equals
                        // "SYSTEM" exactly, since the comparison is case sensitive. Any other
                        // argument, or none, sends one event for each port.
                        if(playLoad1!="SYSTEM")Singleton<EfemEntity>.Instance.SendSigStatEvent(ModuleHelper.Converter($"LP{i + 1}"));
                    }

                    // The same two aligners and two cooling buffers are marked initialized and
                    // origin searched when either AlignerInstalled or CoolingBufferInstalled is
                    // set.
                    if (AlignerInstalled)
                    {
                        GetEntity("Aligner1").Initialized = true;
                        GetEntity("Aligner1").OriginSearched = true;

                        GetEntity("Aligner2").Initialized = true;
                        GetEntity("Aligner2").OriginSearched = true;
                        GetEntity("CoolingBuffer1").Initialized = true;
                        GetEntity("CoolingBuffer1").OriginSearched = true;

                        GetEntity("CoolingBuffer2").Initialized = true;
                        GetEntity("CoolingBuffer2").OriginSearched = true;


                    }
                    if (CoolingBufferInstalled)
                    {
                        GetEntity("Aligner1").Initialized = true;
                        GetEntity("Aligner1").OriginSearched = true;

                        GetEntity("Aligner2").Initialized = true;
                        GetEntity("Aligner2").OriginSearched = true;
                        GetEntity("CoolingBuffer1").Initialized = true;
                        GetEntity("CoolingBuffer1").OriginSearched = true;

                        GetEntity("CoolingBuffer2").Initialized = true;
                        GetEntity("CoolingBuffer2").OriginSearched = true;
                    }

                    // The EFEM entity is told that a fixed list of modules is initialized,
                    // regardless of LoadPortQuantity. A status event is then sent for the system
                    // module itself.
                    Singleton<EfemEntity>.Instance.SetInitialize(ModuleName.LP1, true);
                    Singleton<EfemEntity>.Instance.SetInitialize(ModuleName.LP2, true);
                    Singleton<EfemEntity>.Instance.SetInitialize(ModuleName.LP3, true);
                    Singleton<EfemEntity>.Instance.SetInitialize(ModuleName.RB1, true);
                    Singleton<EfemEntity>.Instance.SetInitialize(ModuleName.PM1, true);
                    Singleton<EfemEntity>.Instance.SetInitialize(ModuleName.PM2, true);
                    Singleton<EfemEntity>.Instance.SetInitialize(ModuleName.PM3, true);
                    Singleton<EfemEntity>.Instance.SetInitialize(ModuleName.PM3, true);
                    Singleton<EfemEntity>.Instance.SendSigStatEvent(ModuleHelper.Converter(moduleName));

                    // An extra status event for PM5 is sent only when the device definition
                    // LLDoorControlByStation is true.
                    var b = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("LLDoorControlByStation");
                    if (b == true)
                    {
                        Singleton<EfemEntity>.Instance.SendSigStatEvent(ModuleName.PM5);
                    }


                    return true;
                }
                else
                {
                    // A single module is marked initialized as soon as it is not busy. This
                    // includes a load port that then keeps the task open until it is homed.
                    entity.Initialized = true;

                    if (ModuleHelper.IsLoadPort(ModuleHelper.Converter(moduleName)))
                    {
                        var lpDevice = DEVICE.GetDevice<LoadPortBaseDevice>(moduleName);
                        if (lpDevice.IsHomed)
                        {
                            return true;
                        }
                        else
                        {
                            // default(bool?) is null, so a load port that is idle but not yet
                            // homed keeps the task polling.
                            return default(bool?);
                        }
                    }

                    return true;
                }
            }

            // The entity is still busy, so the caller keeps polling.
            return null;

        }
    }
}
