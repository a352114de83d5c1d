/*
 * Answers whether an event type is enabled. Execute only checks that both arguments parse as an
 * event type and value and that System is ready. Monitor completes on its first call with ON or
 * OFF.
 */
using System;
using Efem.Protocol;
using EFEM.RT.Modules;
using MECF.Framework.Common.Equipment;

namespace EFEM.RT.Tasks
{
    public class QueryLightTask : CheckImp, ITask
    {
        public QueryLightTask()
        {

        }

        public bool Execute(out string result, params string[] args)
        {
            if (!Enum.TryParse(args[0], out EfemEventType eventType))
            {
                result = PARAM_NG;
                return false;
            }

            // The parsed value is not used afterwards; parsing only validates the argument.
            if (!Enum.TryParse(args[1], out EfemEventValue eventValue))
            {
                result = PARAM_NG;
                return false;
            }

            if (!Check<NoReadyPolicy>(nameof(System), out result))
            {
                return false;
            }

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            Enum.TryParse(args[0], out EfemEventType eventType);
            SystemServerModule system = GetEntity(nameof(System)) as SystemServerModule;
            if (system.IsEventEnabled(eventType))
                result = $"ON";
            else
                result = $"OFF";
            return true;
        }
    }
}
