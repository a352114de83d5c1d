/*
 * Reports whether one event type is enabled. Execute checks that the first argument names an
 * EfemEventType and the second an EfemEventValue, then checks the system ready gate. Monitor
 * parses the type again and replies "ON" or "OFF" from the system module.
 */
using System;
using Aitex.Core.RT.Event;
using Aitex.Core.Util;
using EFEM.RT.Modules;
using Efem.Protocol;

namespace EFEM.RT.Tasks
{
    public class QueryEventTask : CheckImp, ITask
    {
        public QueryEventTask()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            string moduleName = "System";
            Efem.Protocol.EfemEventType eventType;
            // This Enum.TryParse overload is case-sensitive and also accepts numeric text, so "1"
            // parses but a differently cased name fails with PARAM_NG.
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

            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = "ON";
            Efem.Protocol.EfemEventType eventType;
            // The return value is ignored here; the type used is whatever this parse produces from
            // the same first argument that Execute validated.
            Enum.TryParse<Efem.Protocol.EfemEventType>(args[0], out eventType);

            SystemServerModule _module = (SystemServerModule)GetEntity("System");
            if (_module.IsEventEnabled(eventType))
                result = "ON";
            else
                result = "OFF";
            return true;
        }
    }
}
