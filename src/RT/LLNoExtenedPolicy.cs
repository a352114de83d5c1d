/*
 * Always returns false with reason LLNOEXTEND. The device argument and equipment state are never
 * consulted.
 */
using Aitex.Core.RT.Device;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadLocks;
using Aitex.Core.Util;

namespace EFEM.RT
{
    public class LLNoExtenedPolicy : CheckImp, IPolicy
    {
        public LLNoExtenedPolicy() : base()
        {
        }


        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            reason = ("LLNOEXTEND");
            return false;
        }
    }
}
