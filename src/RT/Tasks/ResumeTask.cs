/*
 * Resumes the system. Execute runs policy checks against "System", including NoHoldPolicy, and
 * calls Resume on the system module. Monitor polls that module, returning false on error, true
 * once idle and null while busy.
 */
namespace EFEM.RT.Tasks
{
    public class ResumeTask : CheckImp, ITask
    {
        public ResumeTask()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            string unit = "System";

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

            SystemServerModule m = (SystemServerModule)GetEntity(unit);
            m.Resume();

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            SystemServerModule m = (SystemServerModule)GetEntity("System");
            // On error this monitor returns false without calling CheckError, so result stays
            // empty.
            if (m.Error)
                return false;
            else if (!m.Busy)
                return true;
            return null;
        }
    }
}
