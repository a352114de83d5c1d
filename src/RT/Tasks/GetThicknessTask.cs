/*
 * Reads the carrier thickness type stored for a port. Execute only validates the unit, and Monitor
 * returns the value of the CarrierInfo.<unit>ThicknessType setting, the same key that
 * ThicknessTask writes.
 */
using EFEM.RT.Interface;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.SCCore;

namespace EFEM.RT.Tasks
{
    //(Get Thickness)
	public class GetThicknessTask : CheckImp, ITask
    {
          public GetThicknessTask()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);

            if (unit == null)
            {
                result = PARAM_NG;
                return false;
            }

            if (!Check<NoReadyPolicy>(unit, out result)) return false;
            if (!Check<NoInitCompletedPolicy>(unit, out result)) return false;

            // Only a port unit passes; any other unit gives PARAM_NG after the two readiness
            // checks.
            if (CheckIsPort(unit))
            {
            }
            else
            {
                result = PARAM_NG;
                return false;
            }

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            // For unit LP1 the key read is CarrierInfo.LP1ThicknessType, and Monitor finishes on
            // its first call with that value as result.
            result = SC.GetStringValue($"CarrierInfo.{unit}ThicknessType");

            return true;
        }

    }
}
