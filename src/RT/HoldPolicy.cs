/*
 * Blocks a command with reason HOLD while the polled System.IsHold value is true, and passes
 * otherwise. The unboxing cast throws if the poll yields null or a non-bool.
 */
using Aitex.Core.RT.DataCenter;
using Aitex.Core.Util;

namespace EFEM.RT
{
    public class HoldPolicy : CheckImp, IPolicy
    {
        public HoldPolicy() : base()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            var ret = (bool)DATA.Poll("System", "IsHold");

            if (ret)
            {
                reason = ("HOLD");
                return false;
            }

            return true;
        }
    }
}
