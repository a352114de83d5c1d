/*
 * Blocks with reason MAINTENANCE when the route manager is in maintenance mode or the EFEM entity
 * is not online. Either condition alone is enough.
 */
using Aitex.Core.Util;
using EFEM.RT.Modules;

namespace EFEM.RT
{
    public class MaintenancePolicy : CheckImp, IPolicy
    {
        public MaintenancePolicy() : base()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            if (Singleton<RouteManager>.Instance.IsMaintenanceMode || !Singleton<EfemEntity>.Instance.IsOnlineMode)
            {
                reason = ("MAINTENANCE");
                return false;
            }

            return true;
        }
    }
}
