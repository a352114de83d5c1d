/*
 * Answers status queries for the two subjects "VER" and "TRACK". Execute accepts only those two
 * and checks that the system passes the ready and maintenance policies. Monitor builds the reply
 * at once and returns true unless it was given no arguments.
 */
using System;
using System.Reflection;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using Aitex.Core.Util;

namespace EFEM.RT.Tasks
{
    public class QueryStateTask : CheckImp, ITask
    {
        public QueryStateTask()
        {
            
        }

        public bool Execute(out string result, params string[] args)
        {
            string unit = "System";
            if (args[0] != "VER" && args[0] != "TRACK")
            {
                result = PARAM_NG;
                return false;
            }

            if (!Check<NoReadyPolicy>(unit, out result))
                return false;
            if (!Check<MaintenancePolicy>(unit, out result))
                return false;

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            if (args.Length < 1)
                return false;
            if (args[0] == "VER")
            {
                // The reply is the executing assembly's version followed by the current date as
                // year-month-day, with no zero padding. The date is read when Monitor runs.
                Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                DateTime now = DateTime.Now;
                result = string.Format("{0}({1}-{2}-{3})", ver, now.Year, now.Month, now.Day);
                return true;
            }
            else if (args[0] == "TRACK")
            {
                // The reply is six characters, one per holder, with 1 for a wafer present. The
                // order is robot slot 1, robot slot 0, PreAligner1, PreAligner2, LoadLock1,
                // LoadLock2. A wafer on robot slot 0 and in LoadLock1 gives "010010".
                result += Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, 1) ? "1" : "0";
                result += Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, 0) ? "1" : "0";
                result += Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.PreAligner1, 0) ? "1" : "0";
                result += Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.PreAligner2, 0) ? "1" : "0";
                result += Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.LoadLock1, 0) ? "1" : "0";
                result += Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.LoadLock2, 0) ? "1" : "0";
                return true;
            }

            return true;
        }
    }
}
