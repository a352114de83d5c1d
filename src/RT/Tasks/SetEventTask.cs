/*
 * Enables or disables reporting for one event type. Execute needs at least two arguments that
 * parse as an EfemEventType and an EfemEventValue, checks the system ready and maintenance gates,
 * and then stores the pair on the system module. Monitor has nothing to wait for and completes at
 * once.
 */
using System;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.Util;
using EFEM.RT.Modules;
using Efem.Protocol;

namespace EFEM.RT.Tasks
{
    public class SetEventTask : CheckImp, ITask
    {
        public SetEventTask()
        {
            HasInfoMessage = false;
        }

        public bool Execute(out string result, params string[] args)
        {
            string moduleName = "System";
            // The length test comes first, so a command with fewer than two arguments gets
            // PARAM_NG instead of an index exception.
            if (args.Length < 2)
            {
                result = PARAM_NG;
                return false;
            }
            Efem.Protocol.EfemEventType eventType;
            // Enum.TryParse here is case-sensitive and accepts numeric text, so both names and
            // numbers can pass.
            if (!Enum.TryParse<Efem.Protocol.EfemEventType>(args[0], out eventType))
            {
                result = PARAM_NG;
                return false;
            }

            Efem.Protocol.EfemEventValue eventValue;
            if (!Enum.TryParse<Efem.Protocol.EfemEventValue>(args[1], out eventValue))
            {
                result = PARAM_NG;
                return false;
            }
            if (!Check<NoReadyPolicy>(moduleName, out result))
            {
                return false;
            }

            if (!Check<MaintenancePolicy>(moduleName, out result))
            {
                return false;
            }

            SystemServerModule _device = (SystemServerModule)GetEntity(moduleName);
            // The setting is applied during Execute itself; Monitor reads no state.
            _device.SetEvent(eventType, eventValue);

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            return true;
        }
    }
}
