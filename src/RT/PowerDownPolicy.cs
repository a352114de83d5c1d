/*
 * Blocks with reason DRPOWERDOWN when the route manager is in maintenance mode and the FFU is not
 * reported OK. Otherwise the check passes.
 */
using Aitex.Core.Util;
using EFEM.RT.Modules;

namespace EFEM.RT
{
    // 在 Maintenance模式下电且FFU未启动时，中断
    public class PowerDownPolicy : CheckImp, IPolicy
    {
        public PowerDownPolicy() : base()
        {
        }

        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            // Both conditions must hold, so outside maintenance mode an FFU problem alone passes.
            if (Singleton<RouteManager>.Instance.IsMaintenanceMode && !Singleton<RouteManager>.Instance.IsFFUOk)
            {
                reason = ("DRPOWERDOWN");
                return false;
            }

            return true;
        }
    }
}
