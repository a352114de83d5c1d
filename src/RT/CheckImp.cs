/*
 * Serves as the shared base for the EFEM command policies. It keeps equipment configuration that
 * is read when an instance is built, and it turns command argument strings into device names, move
 * targets, slots and arms. It also checks wafer sizes against the source module. CheckError tests
 * the bits of three flag sets in a fixed order: flag1 first, then flag2, then flag3. It stops at
 * the first selected policy that rejects and passes that policy's reason out. Each policy is
 * reached through Singleton<T>.Instance rather than built per call. EfemModuleStatus pairs a
 * module with an initialized flag that feeds an edge trigger.
 */
using System;
using Aitex.Core.RT.Alarm;
using Aitex.Core.RT.Device;
using Aitex.Core.Util;
using EFEM.RT.ABS;
using MECF.Framework.Common.DBCore;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using Aitex.Sorter.Common;
using Aitex.Core.Common;
using EFEM.RT.Tasks;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadLocks.LoadLockBase;

namespace EFEM.RT
{
    /// <summary>
    /// The policies in this document derive from this class to reuse its configuration fields and
    /// helpers. Each one implements IPolicy.Check itself.
    /// </summary>
    public class CheckImp
    {
        protected int _token;
        /// <summary>
        /// These bit sets choose which policies CheckError runs, and each tested bit maps to one
        /// policy class. PODNG, PODMISMATCH, VAC_S and CLAMP_S exist in both ErrorCheckList2 and
        /// ErrorCheckList3 and map to the same policies. Setting them in both sets runs those
        /// policies twice.
        /// </summary>
        protected ErrorCheckList1 flag1;
        protected ErrorCheckList2 flag2;
        protected ErrorCheckList3 flag3;
        public const string PARAM_NG = "PARAM_NG";

        /// <summary>
        /// if has info message, will send result message while execute start or abort, default set to true
        /// </summary>
        public bool HasInfoMessage { get; set; }
        /// <summary>
        /// This runs after the field initializers below, so the configuration fields are already
        /// loaded when the body executes.
        /// </summary>
        public CheckImp()
        {
            HasInfoMessage = true;
        }

        /// <summary>
        /// These values are read from the device definition each time an instance is created. A
        /// missing key becomes 0 or false through the ?? operator. The counts gate which names the
        /// parsers accept: with LoadPortQuantity 2, "P3" maps to no device.
        /// </summary>
        protected int LoadPortQuantity = Singleton<DeviceDefineManager>.Instance.GetValue<int>("LoadPortQuantity") ?? 0;
        protected int LoadLockQuantity = Singleton<DeviceDefineManager>.Instance.GetValue<int>("LoadLockQuantity") ?? 0;
        protected int BufferQuantity = Singleton<DeviceDefineManager>.Instance.GetValue<int>("BufferQuantity") ?? 0;
        protected bool AlignerInstalled = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("AlignerInstalled") ?? false;
        protected bool CoolingBufferInstalled = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("CoolingBufferInstalled") ?? false;
        /// <summary>
        /// ParseMoveArm reads this flag to limit a single-arm robot to ARM2.
        /// </summary>
        protected bool RobotIsSingleArm = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("RobotIsSingleArm") ?? false;
        protected bool MultiWaferSize = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("MultiWaferSize") ?? false;

        /// <summary>
        /// Runs each selected policy in order and returns false at the first one that rejects, with
        /// reason set by that policy. When no selected policy rejects, control reaches the end,
        /// which also returns false with UNDEFINITION. The method therefore returns false on every
        /// path, and callers always receive a reason string.
        /// </summary>
        public bool CheckError(string device, out string reason)
        {
            // This preset only matters if no flag is tested, because each Check<T> call overwrites
            // reason through its out parameter.
            reason = "UNDEFINITION";

            if (flag1.HasFlag(ErrorCheckList1.VAC))
            {
                if (!Check<VacPolicy>(device, out reason))
                {
                    return false;
                }
            }

            if (flag1.HasFlag(ErrorCheckList1.AIR))
            {
                if (!Check<AirPolicy>(device, out reason))
                {
                    return false;
                }
            }

            if (flag1.HasFlag(ErrorCheckList1.STALL))
            {
                if (!Check<StallPolicy>(device, out reason))
                {
                    return false;
                }
            }

            if (flag1.HasFlag(ErrorCheckList1.LIMIT))
            {
                if (!Check<LIMITPolicy>(device, out reason))
                {
                    return false;
                }
            }

            if (flag1.HasFlag(ErrorCheckList1.SENSOR))
            {
                if (!Check<SENSORPolicy>(device, out reason))
                {
                    return false;
                }
            }

            if (flag1.HasFlag(ErrorCheckList1.POSITION))
            {
                if (!Check<POSITIONPolicy>(device, out reason))
                {
                    return false;
                }
            }

            if (flag1.HasFlag(ErrorCheckList1.EMS))
            {
                if (!Check<EMSPolicy>(device, out reason))
                {
                    return false;
                }
            }

            if (flag1.HasFlag(ErrorCheckList1.COMM))
            {
                if (!Check<COMMPolicy>(device, out reason))
                {
                    return false;
                }
            }

            if (flag1.HasFlag(ErrorCheckList1.COMM2))
            {
                if (!Check<COMM2Policy>(device, out reason))
                {
                    return false;
                }
            }

            if (flag1.HasFlag(ErrorCheckList1.VACON))
            {
                if (!Check<VACONPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag1.HasFlag(ErrorCheckList1.VACOFF))
            {
                if (!Check<VACOFPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag1.HasFlag(ErrorCheckList1.CLAMPON))
            {
                if (!Check<CLAMPONPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag1.HasFlag(ErrorCheckList1.CLAMPOF))
            {
                if (!Check<CLAMPOFPolicy>(device, out reason))
                {
                    return false;
                }
            }

            // flag2 bits are reached only after every selected flag1 policy has passed. Two names
            // differ from their policies here: RRTWAF runs PRTWAFPolicy and BAOWAF runs
            // BOWWAFPolicy.
            if (flag2.HasFlag(ErrorCheckList2.RRTWAF))
            {
                if (!Check<PRTWAFPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag2.HasFlag(ErrorCheckList2.CRSWAF))
            {
                if (!Check<CRSWAFPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag2.HasFlag(ErrorCheckList2.THICKWAF))
            {
                if (!Check<THICKWAFPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag2.HasFlag(ErrorCheckList2.THINWAF))
            {
                if (!Check<THINWAFPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag2.HasFlag(ErrorCheckList2.DBLWAF))
            {
                if (!Check<DBLWAFPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag2.HasFlag(ErrorCheckList2.BAOWAF))
            {
                if (!Check<BOWWAFPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag2.HasFlag(ErrorCheckList2.COMMAND))
            {
                if (!Check<COMMANDPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag2.HasFlag(ErrorCheckList2.PODNG))
            {
                if (!Check<PODNGPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag2.HasFlag(ErrorCheckList2.PODMISMATCH))
            {
                if (!Check<PODMISMATCHPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag2.HasFlag(ErrorCheckList2.VAC_S))
            {
                if (!Check<VAC_SPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag2.HasFlag(ErrorCheckList2.CLAMP_S))
            {
                if (!Check<CLAMP_SPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag2.HasFlag(ErrorCheckList2.SAFTY))
            {
                if (!Check<SAFTYPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag2.HasFlag(ErrorCheckList2.LOCKNG))
            {
                if (!Check<LOCKNGPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag2.HasFlag(ErrorCheckList2.UNLOCKNG))
            {
                if (!Check<UNLOCKNGPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag2.HasFlag(ErrorCheckList2.L_KEY_LK))
            {
                if (!Check<L_KEY_LKPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag2.HasFlag(ErrorCheckList2.L_KEY_UL))
            {
                if (!Check<L_KEY_ULPolicy>(device, out reason))
                {
                    return false;
                }
            }

            // flag3 is tested last. Its PODNG, PODMISMATCH, VAC_S and CLAMP_S bits call the same
            // policies as the flag2 bits of those names.
            if (flag3.HasFlag(ErrorCheckList3.MAP_S))
            {
                if (!Check<MAP_SPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag3.HasFlag(ErrorCheckList3.MAP_S1))
            {
                if (!Check<MAP_S1Policy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag3.HasFlag(ErrorCheckList3.MAP_S2))
            {
                if (!Check<MAP_S2Policy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag3.HasFlag(ErrorCheckList3.WAFLOST))
            {
                if (!Check<WAFLOSTPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag3.HasFlag(ErrorCheckList3.ALIGNNG))
            {
                if (!Check<ALIGNNGPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag3.HasFlag(ErrorCheckList3.PODNG))
            {
                if (!Check<PODNGPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag3.HasFlag(ErrorCheckList3.PODMISMATCH))
            {
                if (!Check<PODMISMATCHPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag3.HasFlag(ErrorCheckList3.VAC_S))
            {
                if (!Check<VAC_SPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag3.HasFlag(ErrorCheckList3.CLAMP_S))
            {
                if (!Check<CLAMP_SPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag3.HasFlag(ErrorCheckList3.DRIVER))
            {
                if (!Check<DRIVERPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag3.HasFlag(ErrorCheckList3.DRPOWERDOWN))
            {
                if (!Check<DRPOWERDOWNPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag3.HasFlag(ErrorCheckList3.HARDWARE))
            {
                if (!Check<HARDWAREPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag3.HasFlag(ErrorCheckList3.INTERNAL))
            {
                if (!Check<INTERNALPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag3.HasFlag(ErrorCheckList3.E84_TIMEOUTx))
            {
                if (!Check<E84_TIMEOUTxPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag3.HasFlag(ErrorCheckList3.E84_CS_VALID))
            {
                if (!Check<E84_CS_VALIDPolicy>(device, out reason))
                {
                    return false;
                }
            }
            if (flag3.HasFlag(ErrorCheckList3.READFAIL))
            {
                if (!Check<READFAILPolicy>(device, out reason))
                {
                    return false;
                }
            }

            // Control reaches this line when no selected policy rejected the device.
            reason = "UNDEFINITION";
            return false;
        }
        /// <summary>
        /// Delegates to the Singleton&lt;T&gt; instance of the policy. The class, IPolicy and new()
        /// constraints allow any policy type with a public parameterless constructor. The empty
        /// preset is replaced by whatever the policy assigns.
        /// </summary>
        public bool Check<T>(string device, out string reason) where T : class, IPolicy, new()
        {
            reason = string.Empty;
            return Singleton<T>.Instance.Check(device, out reason);
        }

        /// <summary>
        /// Maps a command argument to a device name using the first matching branch. It returns an
        /// empty string when nothing matches. ALL, SYSTEM, ROB, ALIGN, LLLA and LLLB are prefix
        /// tests that accept trailing text. P1–P10, LLA–LLD, STOWER, BF1, BF2 and BUFFER must match
        /// exactly.
        /// </summary>
        protected string Args2Unit(string args)
        {
            string device = string.Empty;

            // A null or empty argument means System. This test comes first so the later StartsWith
            // calls never receive null.
            if (string.IsNullOrEmpty(args) || args.StartsWith("ALL") || args.StartsWith("SYSTEM"))
            {
                device = "System";
            }
            else if (args.StartsWith("ROB"))
            {
                device = "Robot";
            }
            else if (args.StartsWith("ALIGN"))
            {
                // An installed aligner takes every ALIGN argument. Without one, the cooling-buffer
                // layout maps suffixes instead: with only CoolingBufferInstalled, "ALIGN2" gives
                // CoolingBuffer2 and "ALIGN3" gives Aligner1. With neither installed, or an
                // unlisted suffix such as ALIGN5, the result stays empty.
                if (AlignerInstalled)
                    device = "Aligner";
                else if (CoolingBufferInstalled)
                {
                    if (args.EndsWith("ALIGN1") || args.EndsWith("ALIGN"))
                    {
                        device = "CoolingBuffer1";
                    }
                    else if (args.EndsWith("ALIGN2"))
                    {
                        device = "CoolingBuffer2";
                    }
                    else if (args.EndsWith("ALIGN3"))
                    {
                        device = "Aligner1";
                    }
                    else if (args.EndsWith("ALIGN4"))
                    {
                        device = "Aligner2";
                    }
                }
            }
            else if (args.Equals("P1") && LoadPortQuantity > 0)
            {
                device = "LP1";
            }
            else if (args.Equals("P2") && LoadPortQuantity > 1)
            {
                device = "LP2";
            }
            else if (args.Equals("P3") && LoadPortQuantity > 2)
            {
                device = "LP3";
            }
            else if (args.Equals("P4") && LoadPortQuantity > 3)
            {
                device = "LP4";
            }
            else if (args.Equals("P5") && LoadPortQuantity > 4)
            {
                device = "LP5";
            }
            else if (args.Equals("P6") && LoadPortQuantity > 5)
            {
                device = "LP6";
            }
            else if (args.Equals("P7") && LoadPortQuantity > 6)
            {
                device = "LP7";
            }
            else if (args.Equals("P8") && LoadPortQuantity > 7)
            {
                device = "LP8";
            }
            else if (args.Equals("P9") && LoadPortQuantity > 8)
            {
                device = "LP9";
            }
            else if (args.Equals("P10") && LoadPortQuantity > 9)
            {
                device = "LP10";
            }
            else if ((args.Equals("LLA") || args.StartsWith("LLLA")) && LoadLockQuantity > 0)
            {
                device = "LoadlockA";
            }
            else if ((args.Equals("LLB") || args.StartsWith("LLLB")) && LoadLockQuantity > 1)
            {
                device = "LoadlockB";
            }
            else if (args.Equals("LLC") && LoadLockQuantity > 2)
            {
                device = "LoadlockC";
            }
            else if (args.Equals("LLD") && LoadLockQuantity > 3)
            {
                device = "LoadlockD";
            }
            else if (args.Equals("STOWER"))
            {
                device = "SignalTower";
            }
            else if (args.Equals("BF1"))
            {
                device = "Buffer1";
            }
            else if (args.Equals("BF2"))
            {
                device = "Buffer2";
            }
            else if (args.Equals("BUFFER"))
            {
                device = "Buffer";
            }

            return device;
        }


        /// <summary>
        /// Splits a move argument into a module and a slot. It returns true only when a prefix is
        /// recognised and any slot text parses. The defaults are System and slot 1. On failure,
        /// target may already be set, and slot is 0 whenever TryParse has run and failed.
        /// </summary>
        protected bool ParseMoveTarget(string args, out ModuleName target, out int slot)
        {
            target = ModuleName.System;
            slot = 1;

            // Every ALIGN argument succeeds with slot 1. If neither an aligner nor a cooling
            // buffer is installed, or the suffix is not listed, the target stays System.
            if (args.StartsWith("ALIGN"))
            {
                if (AlignerInstalled)
                {
                    target = ModuleName.Aligner;
                    slot = 1;
                }
                else if (CoolingBufferInstalled)
                {
                    if (args.EndsWith("ALIGN1") || args.EndsWith("ALIGN"))
                    {
                        target = ModuleName.CoolingBuffer1;
                        slot = 1;
                    }
                    else if (args.EndsWith("ALIGN2"))
                    {
                        target = ModuleName.CoolingBuffer2;
                        slot = 1;
                    }
                    else if (args.EndsWith("ALIGN3"))
                    {
                        target = ModuleName.Aligner1;
                        slot = 1;
                    }
                    else if (args.EndsWith("ALIGN4"))
                    {
                        target = ModuleName.Aligner2;
                        slot = 1;
                    }
                }

                return true;
            }
            else if (args.StartsWith("P1") && LoadPortQuantity > 0)
            {
                target = ModuleName.LoadPort1;
                if (int.TryParse(args.Replace("P1", ""), out slot))
                {
                    return true;
                }
            }
            else if (args.StartsWith("P2") && LoadPortQuantity > 1)
            {
                target = ModuleName.LoadPort2;
                if (int.TryParse(args.Replace("P2", ""), out slot))
                {
                    return true;
                }
            }
            else if (args.StartsWith("P3") && LoadPortQuantity > 2)
            {
                target = ModuleName.LoadPort3;
                if (int.TryParse(args.Replace("P3", ""), out slot))
                {
                    return true;
                }
            }
            else if (args.StartsWith("P4") && LoadPortQuantity > 3)
            {
                target = ModuleName.LoadPort4;
                if (int.TryParse(args.Replace("P4", ""), out slot))
                {
                    return true;
                }
            }
            else if (args.StartsWith("LLLA") || args.StartsWith("LLA"))
            {
                if (LoadLockQuantity > 0)
                    target = ModuleName.LoadLock1;
                if (LoadLockQuantity == 0 && BufferQuantity > 0)
                    target = ModuleName.BufferChamber1;

                // LLLA is stripped before LLA so that "LLLA2" becomes "2"; the reverse order would
                // leave "L2". With no slot text the slot defaults to 1: "LLA" gives slot 1 and
                // "LLA3" gives slot 3.
                var slotStr = args.Replace("LLLA", "").Replace("LLA", "");
                if (string.IsNullOrEmpty(slotStr))
                {
                    slot = 1;
                    return true;
                }
                else if (int.TryParse(slotStr, out slot))
                    return true;
            }
            else if (args.StartsWith("LLLB") || args.StartsWith("LLB"))
            {
                if (LoadLockQuantity > 1)
                    target = ModuleName.LoadLock2;
                if (LoadLockQuantity == 0 && BufferQuantity > 1)
                    target = ModuleName.BufferChamber2;

                var slotStr = args.Replace("LLLB", "").Replace("LLB", "");
                if (string.IsNullOrEmpty(slotStr))
                {
                    slot = 1;
                    return true;
                }
                else if (int.TryParse(slotStr, out slot))
                    return true;
            }
            else if (args.StartsWith("BF1") && BufferQuantity > 0)
            {
                target = ModuleName.BufferChamber1;
                if (int.TryParse(args.Replace("BF1", ""), out slot))
                {
                    return true;
                }
            }
            else if (args.StartsWith("BF2") && BufferQuantity > 1)
            {
                target = ModuleName.BufferChamber2;
                if (int.TryParse(args.Replace("BF2", ""), out slot))
                {
                    return true;
                }
            }
            else if (args.StartsWith("BUFFER"))
            {
                target = ModuleName.Buffer;
                if (int.TryParse(args.Replace("BUFFER", ""), out slot))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// ARM1 selects ArmB, ARM2 selects ArmA and ARM3 selects ArmBoth. Any other text returns
        /// false with arm left at ArmB. On a single-arm robot only ARM2 passes, because ArmB and
        /// ArmBoth are rejected.
        /// </summary>
        protected bool ParseMoveArm(string args, out Hand arm)
        {
            arm = Hand.ArmB;
            if (args == "ARM1")
                arm = Hand.ArmB;
            else if (args == "ARM2")
                arm = Hand.ArmA;
            else if (args == "ARM3")
                arm = Hand.ArmBoth;
            else return false;

            if (RobotIsSingleArm)
            {
                if (arm != Hand.ArmA) return false;
            }

            return true;
        }

        /// <summary>
        /// The size string must parse as a WaferSize member; a failure posts a warning and returns
        /// false. Load ports are compared against the size the port currently reports. Other
        /// modules are compared only when the slot holds a wafer, so an empty slot accepts any
        /// valid size.
        /// </summary>
        protected bool CheckWaferSize(string waferSize, ModuleName target, int slot)
        {
            WaferSize size;
            if (!Enum.TryParse<WaferSize>(waferSize, out size))
            {
                Aitex.Core.RT.Event.EV.PostWarningLog("EFEM", waferSize + " is not a valid size type");
                return false;
            }

            if (ModuleHelper.IsLoadPort(target))
            {
                var lp = DEVICE.GetDevice<LoadPortBaseDevice>(target.ToString());
                if (lp.GetCurrentWaferSize() != size)
                {
                    // The message shows the port's current size first and the requested size
                    // second.
                    Aitex.Core.RT.Event.EV.PostWarningLog("EFEM", string.Format("{0} is not match target {1}", lp.GetCurrentWaferSize(), size));
                    return false;
                }
            }
            else
            {
                if (Singleton<WaferManager>.Instance.CheckHasWafer(target, slot))
                {
                    if (Singleton<WaferManager>.Instance.GetWaferSize(target, slot) != size)
                    {
                        Aitex.Core.RT.Event.EV.PostWarningLog("EFEM", string.Format("{0} is not match target {1}", Singleton<WaferManager>.Instance.GetWaferSize(target, slot), size));
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only LP1 through LP4 count as ports here, although Args2Unit can return names up to
        /// LP10.
        /// </summary>
        protected bool CheckIsPort(string device)
        {
            return device == "LP1" || device == "LP2" || device == "LP3" || device == "LP4";
        }
        protected bool CheckIsTower(string device)
        {
            return device == "SignalTower";
        }

        /// <summary>
        /// Looks up the entity by name. For the name Aligner it returns null when no aligner is
        /// installed, so callers need to handle a null result.
        /// </summary>
        protected IServerModule GetEntity(string name)
        {
            var dev = Singleton<EntityFactory>.Instance.GetEntity(name);
            if (dev.Name == "Aligner" && !AlignerInstalled)
                return null; // because Aligner1 component name also "Aligner"
            else
                return dev;
        }
    }

    /// <summary>
    /// Records whether one module has finished initializing, and exposes the change through an edge
    /// trigger.
    /// </summary>
    public class EfemModuleStatus
    {
        private bool _isInitialized;

        public MECF.Framework.Common.Equipment.ModuleName Module { get; set; }
        /// <summary>
        /// Every assignment is forwarded to the trigger's CLK input, including one that repeats the
        /// current value, so the trigger follows the flag as it is written.
        /// </summary>
        public bool IsInitialized
        {
            get => _isInitialized; set
            {
                _isInitialized = value;
                TrigInitialized.CLK = value;
            }
        }

        public R_TRIG TrigInitialized { get; set; }

        /// <summary>
        /// The trigger is created here so that the IsInitialized setter always has a trigger to
        /// feed.
        /// </summary>
        public EfemModuleStatus(ModuleName module)
        {
            Module = module;
            TrigInitialized = new R_TRIG();
        }
    }

}
