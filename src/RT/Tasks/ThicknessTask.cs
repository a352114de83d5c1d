/*
 * Stores a carrier thickness type for a port. Execute writes args[1] into the
 * CarrierInfo.<unit>ThicknessType setting that GetThicknessTask reads, and Monitor completes at
 * once because the write is already done.
 */
using EFEM.RT.Interface;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.SCCore;

namespace EFEM.RT.Tasks
{
    //(Set Thickness)
    //ST[Str:unit][Str:Size]
	public class ThicknessTask : CheckImp, ITask
    {
          public ThicknessTask()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            // Info messages are turned off for this task on every Execute call.
            HasInfoMessage = false;
            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);

            if (unit == null)
            {
                result = PARAM_NG;
                return false;
            }

            if (args.Length < 2)
            {
                result = PARAM_NG;
                return false;
            }

            if (!Check<NoReadyPolicy>(unit, out result)) return false;
            if (!Check<NoInitCompletedPolicy>(unit, out result)) return false;

            if (CheckIsPort(unit))
            {
                // The value is written only after the unit is confirmed to be a port; for unit LP1
                // with args[1] THICK, THICK is stored under CarrierInfo.LP1ThicknessType.
                SC.SetItemValueFromString($"CarrierInfo.{unit}ThicknessType", args[1].ToString());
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

            return true;
        }

    }
}
