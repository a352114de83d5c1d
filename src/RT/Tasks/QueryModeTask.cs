/*
 * Replies to a mode query with the fixed text "AUTO" once the system ready gate passes in Execute;
 * Monitor reads no device and completes on its first call.
 */
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace EFEM.RT.Tasks
{
    public class QueryModeTask : CheckImp, ITask
    {
        public QueryModeTask()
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
            result = "AUTO";
            return true;
        }
    }
}
