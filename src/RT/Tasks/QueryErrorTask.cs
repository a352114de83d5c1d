/*
 * Answers an error query for the system. Execute only checks the ready gate, and Monitor always
 * completes, replying "INTERNAL/UNDEFINITION" when the route manager reports an error and an empty
 * string otherwise.
 */
using EFEM.RT.Modules;
using Aitex.Core.RT.Device;
using Aitex.Core.Util;
using Aitex.Core.RT.DataCenter;


namespace EFEM.RT.Tasks
{
    public class QueryErrorTask : CheckImp, ITask
    {
        public QueryErrorTask()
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
            SystemServerModule _module = (SystemServerModule)GetEntity("System");
            string moduleName = "System";
            // The reply depends only on RouteManager.IsError; no other error text is produced.
            if (Singleton<RouteManager>.Instance.IsError)
            {
                result = "INTERNAL/UNDEFINITION";
            }

            return true;
        }
    }
}
