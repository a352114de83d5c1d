/*
 * Rejects every device on every call with reason LLCLOSE. Any command that consults this policy is
 * therefore blocked, whatever state the load lock is in.
 */
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadLocks;
using Aitex.Core.RT.Device;
using Aitex.Core.Util;
using Aitex.Sorter.Common;
using MECF.Framework.Common.PolicyLib;
using MECF.Framework.Common.ToolLogger;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadLocks.LoadLockBase;

namespace EFEM.RT
{
    public class LLDoorClosedPolicy : CheckImp, IPolicy
    {
        public LLDoorClosedPolicy() : base()
        {
        }

        public bool Check(string device, out string reason)
        {
            // The empty assignment is immediately replaced, so callers always see LLCLOSE.
            reason = string.Empty;

            reason = ("LLCLOSE");
            return false;
        }
    }
}
