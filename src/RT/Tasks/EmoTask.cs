/*
 * Handles an emergency-stop request. Execute runs a fixed series of policy checks on the "System"
 * unit and stops at the first one that fails, leaving that check's text in result; if all pass, it
 * stops the system module. Monitor then polls the load port named by the first argument: it
 * returns null while the port is busy, true once it is idle, and the CheckError outcome if it
 * reports an error.
 */
namespace EFEM.RT.Tasks
{
    public class EmoTask : CheckImp, ITask
    {
        public EmoTask()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            // Every policy in Execute is checked against this unit. The first Check that fails
            // fills result and ends the method.
            string unit = "System";

            if (!Check<NoReadyPolicy>(unit, out result))
                return false;
            if (!Check<NoInitCompletedPolicy>(unit, out result))
                return false;
            if (!Check<EMSPolicy>(unit, out result))
                return false;
            if (!Check<ErrorPolicy>(unit, out result))
                return false;
            if (!Check<HoldPolicy>(unit, out result))
                return false;
            if (!Check<MaintenancePolicy>(unit, out result))
                return false;

            // Reached only after all six checks pass. GetEntity's result for "System" is cast to
            // SystemServerModule and stopped.
            SystemServerModule m = (SystemServerModule)GetEntity(unit);
            m.Stop();
            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;

            //check lp error
            string unit = Args2Unit(args[0]);
            LoadPortServerModule m = (LoadPortServerModule)GetEntity(unit);
            if (m.Error)
            {
                // The three masks are filled with the listed error categories just before
                // CheckError runs. CheckError produces both the reply string and the return value
                // for the error case.
                flag1 = ErrorCheckList1.VAC | ErrorCheckList1.AIR | ErrorCheckList1.STALL | ErrorCheckList1.LIMIT | ErrorCheckList1.SENSOR |
                    ErrorCheckList1.POSITION | ErrorCheckList1.EMS | ErrorCheckList1.COMM | ErrorCheckList1.COMM2 | ErrorCheckList1.VACON |
                    ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON | ErrorCheckList1.CLAMPOF;
                flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF | ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF | ErrorCheckList2.DBLWAF |
                    ErrorCheckList2.BAOWAF | ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S |
                    ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY | ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG | ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;
                flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 | ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST | ErrorCheckList3.ALIGNNG |
                    ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL | ErrorCheckList3.E84_TIMEOUTx |
                    ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                return CheckError(unit, out result);
            }
            else if (!m.Busy)
                return true;

            return null;
        }
    }
}
