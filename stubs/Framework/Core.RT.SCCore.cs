// Stand-in for the external equipment framework (Aitex.Core.RT.SCCore): system configuration read from
// Efem.sccfg and kept in memory, values set while running included.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;

namespace Aitex.Core.RT.SCCore
{
    public static class SC
    {
        internal static readonly Dictionary<string, SCConfigItem> Items = new Dictionary<string, SCConfigItem>();

        public static bool ContainsItem(string name)
        {
            lock (Items)
                return Items.ContainsKey(name);
        }

        public static SCConfigItem GetConfigItem(string name)
        {
            lock (Items)
            {
                if (Items.TryGetValue(name, out SCConfigItem item))
                    return item;
            }
            LOG.Write($"SC item {name} is not defined");
            return null;
        }

        public static string GetStringValue(string name)
        {
            return GetConfigItem(name)?.Value;
        }

        public static T GetValue<T>(string name)
        {
            SCConfigItem item = GetConfigItem(name);
            if (item == null)
                return default(T);
            return (T)Convert.ChangeType(item.Typed(), typeof(T), CultureInfo.InvariantCulture);
        }

        public static void SetItemValue(string name, object value)
        {
            SetItemValueFromString(name, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public static void SetItemValueFromString(string name, string value)
        {
            SCConfigItem item = GetConfigItem(name);
            if (item != null)
                item.Value = value;
        }
    }

    public class SCConfigItem
    {
        internal string Type;
        internal string Value;

        internal object Typed()
        {
            switch (Type)
            {
                case "Bool":
                    return BoolValue;
                case "Integer":
                    return IntValue;
                case "Double":
                    return DoubleValue;
                default:
                    return Value;
            }
        }

        public bool BoolValue => bool.TryParse(Value, out bool value) ? value : Value == "1";
        public double DoubleValue => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0;
        public int IntValue => int.TryParse(Value, out int value) ? value : (int)DoubleValue;
    }

    public class SystemConfigManager : Singleton<SystemConfigManager>
    {
        public void Initialize(string configFile)
        {
            var doc = new XmlDocument();
            doc.Load(configFile);
            lock (SC.Items)
                Load(doc.DocumentElement, "");
        }

        private static void Load(XmlElement parent, string path)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (!(node is XmlElement element))
                    continue;
                string name = path + element.GetAttribute("name");
                if (element.Name == "configs")
                    Load(element, name + ".");
                else if (element.Name == "config")
                    SC.Items[name] = new SCConfigItem { Type = element.GetAttribute("type"), Value = element.GetAttribute("default") };
            }
        }

        public void Terminate() { }
    }
}
