// Stand-in for the external equipment framework (Aitex.Core.RT.OperationCenter): a registry of named operations.
using System;
using System.Collections.Generic;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;

namespace Aitex.Core.RT.OperationCenter
{
    public static class OP
    {
        private static readonly Dictionary<string, Func<string, object[], bool>> _operations = new Dictionary<string, Func<string, object[], bool>>();

        public static bool DoOperation(string operation, params object[] args)
        {
            Func<string, object[], bool> handler;
            lock (_operations)
            {
                if (!_operations.TryGetValue(operation, out handler))
                {
                    LOG.Write($"operation {operation} is not defined");
                    return false;
                }
            }
            return handler(operation, args);
        }

        public static void Subscribe(string operation, Func<string, object[], bool> handler)
        {
            lock (_operations)
                _operations[operation] = handler;
        }
    }

    public class OperationManager : Singleton<OperationManager>
    {
        public void Initialize() { }
    }

    public static class OperationName
    {
        public const string ResetDevice = "ResetDevice";
        public const string ResetRouteManager = "ResetRouteManager";
    }
}
