/*
 * Passes only when the named entity exists and is busy, and otherwise reports NOTINMOTION.
 */
using Aitex.Core.Util;
using EFEM.RT.Tasks;

namespace EFEM.RT
{
    public class NoMovingPolicy : CheckImp, IPolicy
    {
        public NoMovingPolicy() : base()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            var dev = GetEntity(device);

            // A null entity, including Aligner when no aligner is installed, counts as not moving.
            if (dev == null || !dev.Busy)
            {
                reason = ("NOTINMOTION");
                return false;
            }

            return true;
        }
    }
}
