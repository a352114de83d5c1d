// Stand-in for the external equipment framework (Aitex.Core.RT.DataCenter): a registry of named data values.
using System;
using System.Collections.Generic;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;

namespace Aitex.Core.RT.DataCenter
{
    public static class DATA
    {
        internal static readonly Dictionary<string, Tuple<Func<object>, SubscriptionAttribute.FLAG>> Items =
            new Dictionary<string, Tuple<Func<object>, SubscriptionAttribute.FLAG>>();

        public static object Poll(string key)
        {
            Func<object> getter;
            lock (Items)
            {
                if (!Items.TryGetValue(key, out var item))
                    return null;
                getter = item.Item1;
            }
            try
            {
                return getter();
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
                return null;
            }
        }

        public static object Poll(string module, string key) { return Poll(module + "." + key); }

        public static void Subscribe(string key, Func<object> getter, SubscriptionAttribute.FLAG flag = SubscriptionAttribute.FLAG.IgnoreSaveDB)
        {
            lock (Items)
                Items[key] = Tuple.Create(getter, flag);
        }

        public static void Subscribe(string module, string key, Func<object> getter, SubscriptionAttribute.FLAG flag = SubscriptionAttribute.FLAG.IgnoreSaveDB)
        {
            Subscribe(module + "." + key, getter, flag);
        }
    }

    public class DataManager : Singleton<DataManager>
    {
        public void Initialize() { }
    }

    public class SubscriptionAttribute : Attribute
    {
        public enum FLAG { IgnoreSaveDB, SaveDB }
    }
}
