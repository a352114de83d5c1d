/*
 * Reports signal status for a load port or the "System" unit. Execute checks the unit and three
 * policies, and Monitor returns the two status words from EfemEntity at once.
 */
using Aitex.Core.Util;
using EFEM.RT.Modules;

namespace EFEM.RT.Tasks
{
    public class SigStatTask : CheckImp, ITask
    {
        public SigStatTask()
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

            if (!CheckIsPort(unit) && unit != "System")
            {
                result = PARAM_NG;
                return false;
            }

            if (!Check<NoReadyPolicy>(unit, out result))
                return false;
            if (!Check<MaintenancePolicy>(unit, out result))
                return false;
            if (!Check<RemovePolicy>(unit, out result))
                return false;

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            // Each word is formatted as eight uppercase hex digits, and the two are joined by "/",
            // so 0x1A and 0 give "0000001A/00000000". With no arguments, result stays empty and
            // Monitor still returns true.
            if (args.Length != 0)
            {
                uint data1 = Singleton<EfemEntity>.Instance.GetSigStatData1(unit);
                result = data1.ToString("X8");
                uint data2 = Singleton<EfemEntity>.Instance.GetSigStatData2(unit);
                result += "/" + data2.ToString("X8");
            }
            return true;
        }
    }
}
