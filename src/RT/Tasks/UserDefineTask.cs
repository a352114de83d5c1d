/*
 * Handles custom commands, of which only load lock door control acts. Execute opens or closes the
 * AtmDoor or VtmDoor of LoadLockDevice, and Monitor waits for that device to be idle again.
 * Commands whose first argument does not start with LL succeed at once without doing anything.
 */
using EFEM.RT;
using EFEM.RT.Interface;
using EFEM.RT.Tasks;
using EFEM.RT.Devices;
using MECF.Framework.Common.Equipment;
using Aitex.Core.RT.Device;
using Aitex.Core.Util;
using System;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace EFEM.RT.Tasks
{
    //(Customer defined functions)
    public class UserDefineTask : CheckImp, ITask
    {
        public UserDefineTask()
        {
            // Info messages are off for every command this task handles.
            HasInfoMessage = false;
        }

        //[in] [0] [1] [2]
        //[out] []
        public bool Execute(out string result, params string[] args)
        {
            result = string.Empty;

            // Door commands also read args[2], so a two-element "LL" door command also gets
            // PARAM_NG.
            if (args.Length < 2 || (args.Length < 3 && args[0].StartsWith("LL") && (args[1] == "AtmDoor" || args[1] == "VtmDoor")))
            {
                result = PARAM_NG;
                return false;
            }
            if (args[0].StartsWith("LL"))
            {
                // A load lock that is still working rejects a new door command with BUSY.
                if (!LoadLockDevice.IsIdle)
                {
                    result = "BUSY";
                    return false;
                }
                if (args[1] == "AtmDoor")
                {
                    // Only an args[2] equal to 1 opens the door; any other value closes it. result
                    // carries whatever the door call writes, and Execute returns true either way.
                    if (args[2] == "1")
                        LoadLockDevice.OpenAtmDoor(out result);
                    else
                        LoadLockDevice.CloseAtmDoor(out result);
                }
                else if (args[1] == "VtmDoor")
                {
                    if (args[2] == "1")
                        LoadLockDevice.OpenVtmDoor(out result);
                    else
                        LoadLockDevice.CloseVtmDoor(out result);
                }
                    
            }
            // Non-LL commands, and LL commands whose args[1] is neither AtmDoor nor VtmDoor, reach
            // this line with an empty result and succeed.
            return true;
        }

        //[in] [0] [1] [2]
        //[out] []
        public bool? Monitor(out string result, params string[] args)
        {
            result = "";
            if (args[0].StartsWith("LL"))
            {
                if (LoadLockDevice.IsIdle)
                {
                    //notify station to reset for standby
                    if (Singleton<DeviceDefineManager>.Instance.GetValue<bool>("LLDoorControlByStation") == true)
                    {
                        // The event is sent only when the LLDoorControlByStation setting is true,
                        // and always for LL1, whichever load lock args[0] named; a busy load lock
                        // returns null instead.
                        Singleton<EfemEntity>.Instance.SendSigStatEvent(ModuleName.LL1);
                    }
                    return true;
                }
            }
            else
            { return true; }
            return null;
        }

    }
}
