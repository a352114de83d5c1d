// Stand-in for the external equipment framework (Aitex.Core.RT.Device): devices, their registry, the
// device model (DeviceModel.xml), the device definitions (DeviceDefine.xml) and the device loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.Fsm;
using Aitex.Core.RT.IOCore;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using MECF.Framework.Common.Equipment;

namespace Aitex.Core.RT.Device
{
    public class BaseDevice : IDevice
    {
        public BaseDevice() { }

        public BaseDevice(string module, string name, string display, string deviceId)
        {
            Module = module;
            Name = name;
            Display = display;
            DeviceID = deviceId;
        }

        public string DeviceID { get; set; }
        public string Display { get; set; }
        public string Module { get; set; }
        public string Name { get; set; }

        public virtual bool Initialize() { return true; }
        public virtual void Monitor() { }
        public virtual void Terminate() { }
        public virtual void Reset() { }

        /// <summary>The DI point named by the node's attribute; null when the attribute is absent.</summary>
        protected DIAccessor ParseDiNode(string name, XmlElement node, string ioModule = "")
        {
            string point = node.GetAttribute(name);
            return string.IsNullOrEmpty(point) ? null : IO.FindDi(string.IsNullOrEmpty(ioModule) ? point : ioModule + "." + point);
        }

        /// <summary>The DO point named by the node's attribute; null when the attribute is absent.</summary>
        protected DOAccessor ParseDoNode(string name, XmlElement node, string ioModule = "")
        {
            string point = node.GetAttribute(name);
            return string.IsNullOrEmpty(point) ? null : IO.FindDo(string.IsNullOrEmpty(ioModule) ? point : ioModule + "." + point);
        }
    }

    public static class DEVICE
    {
        private static readonly Dictionary<string, IDevice> _byName = new Dictionary<string, IDevice>();
        private static readonly List<IDevice> _devices = new List<IDevice>();
        private static readonly Dictionary<string, Action<object[]>> _operations = new Dictionary<string, Action<object[]>>();

        internal static List<IDevice> Devices
        {
            get { lock (_devices) return new List<IDevice>(_devices); }
        }

        /// <summary>Registers a device under its name and, with a module, under module.name.</summary>
        internal static void Register(IDevice device, string fallbackName)
        {
            string name = string.IsNullOrEmpty(device.Name) ? fallbackName : device.Name;
            lock (_devices)
            {
                if (!_devices.Contains(device))
                    _devices.Add(device);
                _byName[ModuleHelper.Canonical(name)] = device;
                if (device is BaseDevice baseDevice && !string.IsNullOrEmpty(baseDevice.Module))
                    _byName[baseDevice.Module + "." + ModuleHelper.Canonical(name)] = device;
            }
        }

        /// <summary>Lets a device offer an operation that DEVICE.Do can reach.</summary>
        internal static void Register(string operation, Action<object[]> action)
        {
            lock (_operations)
                _operations[operation] = action;
        }

        public static void Do(string operation, int timeout, bool isAsync, params object[] args)
        {
            Action<object[]> action;
            lock (_operations)
                _operations.TryGetValue(operation, out action);
            if (action == null)
            {
                LOG.Write($"device operation {operation} is not defined");
                return;
            }
            action(args);
        }

        public static T GetDevice<T>(string name) where T : class
        {
            if (name == null)
                return null;
            lock (_devices)
            {
                _byName.TryGetValue(ModuleHelper.Canonical(name), out IDevice device);
                if (device == null)
                {
                    int dot = name.LastIndexOf('.');
                    if (dot > 0)
                        _byName.TryGetValue(name.Substring(0, dot + 1) + ModuleHelper.Canonical(name.Substring(dot + 1)), out device);
                }
                return device as T;
            }
        }
    }

    public class DeviceDefineManager : Singleton<DeviceDefineManager>
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public string GetValue(string name)
        {
            lock (_values)
                return _values.TryGetValue(name, out string value) ? value : null;
        }

        public T? GetValue<T>(string name) where T : struct
        {
            string value = GetValue(name);
            if (string.IsNullOrEmpty(value))
                return null;
            if (typeof(T) == typeof(bool) && (value == "1" || value == "0"))
                value = value == "1" ? "true" : "false";
            return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Loads the items and publishes each as DATA "DeviceDefine.name".</summary>
        public void Initialize(string deviceDefineFile)
        {
            var doc = new XmlDocument();
            doc.Load(deviceDefineFile);
            foreach (XmlElement item in doc.DocumentElement.GetElementsByTagName("Item"))
            {
                string name = item.GetAttribute("name");
                lock (_values)
                    _values[name] = item.GetAttribute("value");
                DATA.Subscribe("DeviceDefine." + name, () => GetValue(name));
            }
        }
    }

    /// <summary>
    /// The device loop: every 100 ms it calls each registered device's Monitor; a reset message
    /// resets every device.
    /// </summary>
    public class DeviceEntityT<T> : Entity
    {
        /// <summary>System.Reset posts the bare number 3 (RESET).</summary>
        public enum MSG { DEVICERESET = 1, Error_Reset, RESET }

        public DeviceEntityT()
        {
            fsm = new StateMachine<DeviceEntityT<T>>("DeviceEntity", 0, 100);
            Transition<int, FSM_MSG>(0, FSM_MSG.TIMER, MonitorDevices, (int)FSM_STATE.SAME);
            foreach (MSG msg in Enum.GetValues(typeof(MSG)))
                AnyStateTransition(msg, ResetDevices, FSM_STATE.SAME);
        }

        private bool MonitorDevices(object[] param)
        {
            foreach (IDevice device in DEVICE.Devices)
            {
                try
                {
                    device.Monitor();
                }
                catch (Exception ex)
                {
                    LOG.Write(ex);
                }
            }
            return true;
        }

        private bool ResetDevices(object[] param)
        {
            foreach (IDevice device in DEVICE.Devices)
            {
                try
                {
                    device.Reset();
                }
                catch (Exception ex)
                {
                    LOG.Write(ex);
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Builds the devices that DeviceModel.xml declares: each group names a class (classType,
    /// assembly) and each child is one device, built with (module, node, ioModule).
    /// </summary>
    public class DeviceManagerBase
    {
        private XmlElement _model;

        protected DeviceManagerBase() { }

        protected object DeviceModelNodes => _model;

        protected void AddCustomDevice(IDevice device, string name, Type type)
        {
            DEVICE.Register(device, name);
        }

        protected object GetDevice(string name)
        {
            return DEVICE.GetDevice<object>(name);
        }

        public bool Initialize(string modelFile, string type, ModuleName mod)
        {
            var doc = new XmlDocument();
            doc.Load(modelFile);
            _model = doc.DocumentElement;
            foreach (XmlElement group in _model.ChildNodes.OfType<XmlElement>())
            {
                string classType = group.GetAttribute("classType");
                if (string.IsNullOrEmpty(classType))
                    continue;
                Type deviceType = Type.GetType(classType + ", " + group.GetAttribute("assembly"), true);
                foreach (XmlElement node in group.ChildNodes.OfType<XmlElement>())
                {
                    string module = node.HasAttribute("module") ? node.GetAttribute("module") : ModuleName.System.ToString();
                    var device = (IDevice)Activator.CreateInstance(deviceType, module, node, "");
                    DEVICE.Register(device, node.GetAttribute("id"));
                }
            }

            bool result = Initialize();
            foreach (IDevice device in DEVICE.Devices)
                device.Initialize();
            return result;
        }

        public void Terminate()
        {
            foreach (IDevice device in DEVICE.Devices)
                device.Terminate();
        }

        public virtual bool Initialize() { return true; }
    }

    public interface IDevice
    {
        string Name { get; }
        bool Initialize();
        void Monitor();
        void Reset();
        void Terminate();
    }
}
