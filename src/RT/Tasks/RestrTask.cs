/*
 * Clears a hold. Execute runs checks on the "Robot" unit, including NoHoldPolicy, then calls
 * SetSystemUnHold on the EFEM entity; Monitor reports completion immediately.
 */
using Aitex.Core.Util;
using EFEM.RT.Modules;

namespace EFEM.RT.Tasks
{
    public class RestrTask : CheckImp, ITask
    {
        public RestrTask()
        {
            this.HasInfoMessage = false;
        }

        public bool Execute(out string result, params string[] args)
        {
            string unit = "Robot";

            if (!Check<NoReadyPolicy>(unit, out result))
                return false;
            if (!Check<VacPolicy>(unit, out result))
                return false;
            if (!Check<EMSPolicy>(unit, out result))
                return false;
            if (!Check<ErrorPolicy>(unit, out result))
                return false;
            if (!Check<NoHoldPolicy>(unit, out result))
                return false;
            if (!Check<MaintenancePolicy>(unit, out result))
                return false;
            if (!Check<PowerDownPolicy>(unit, out result))
                return false;

            // Execute does the whole job here, so Monitor has nothing to poll and returns true
            // with an empty result.
            Singleton<EfemEntity>.Instance.SetSystemUnHold();

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            return true;
        }
    }
}
