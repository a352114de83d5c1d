/*
 * Replies to a transfer query with the fixed text "LOAD" after Execute's system ready gate;
 * Monitor reads no device state and completes at once.
 */
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
namespace EFEM.RT.Tasks
{
    public class QueryTransferTask : CheckImp, ITask
    {
        public QueryTransferTask()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            string moduleName = "System";

            if (!Check<NoReadyPolicy>(moduleName, out result))
            {
                return false;
            }

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            result = "LOAD";
            return true;
        }
    }
}
