/*
 * Uses the same test as MaintenancePolicy, maintenance mode or not online, but reports NOFUNC
 * instead. Callers can tell the two rejections apart by that reason.
 */
using Aitex.Core.Util;
using EFEM.RT.Modules;

namespace EFEM.RT
{
    public class NoFuncPolicy : CheckImp, IPolicy
    {
        public NoFuncPolicy() : base()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            if (Singleton<RouteManager>.Instance.IsMaintenanceMode || !Singleton<EfemEntity>.Instance.IsOnlineMode)
            {
                reason = ("NOFUNC");
                return false;
            }

            return true;
        }
    }
}
