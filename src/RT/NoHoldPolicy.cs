/*
 * Works as the inverse of HoldPolicy. It passes only while System.IsHold is true and otherwise
 * rejects with NOHOLD. The unboxing cast throws if the poll yields null or a non-bool.
 */
using Aitex.Core.RT.DataCenter;
using Aitex.Core.Util;
using EFEM.RT.Tasks;

namespace EFEM.RT
{
    public class NoHoldPolicy : CheckImp, IPolicy
    {
        public NoHoldPolicy() : base()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            var ret = (bool)DATA.Poll("System", "IsHold");

            if (!ret)
            {
                reason = ("NOHOLD");
                return false;
            }

            return true;
        }
    }
}
