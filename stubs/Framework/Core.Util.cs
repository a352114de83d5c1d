// Stand-in for the external equipment framework (Aitex.Core.Util): the members the EFEM RT code calls.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Xml;
using System.Windows.Controls;
using Aitex.Core.Account;
using Aitex.Core.Common;
using Aitex.Core.RT.ConfigCenter;
using Aitex.Core.RT.DBCore;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.DataCollection;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Fsm;
using Aitex.Core.RT.IOCore;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using Aitex.Core.UI.MVVM;
using Aitex.Core.Util;
using Aitex.Core.WCF;
using Aitex.Common.Util;
using Aitex.Sorter.Common;
using Aitex.Sorter.RT.Module;
using MECF.Framework.Common.CommonData;
using MECF.Framework.Common.Communications;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.IOCore;
using MECF.Framework.Common.Robots;
using MECF.Framework.Common.SCCore;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.Core.Applications;
using MECF.Framework.RT.Core.Backend;
using MECF.Framework.RT.Core.IoProviders;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.CarrierIDReaderBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.OmronBarcode;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.OmronRFID;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.FFUs.AAF;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.OcrReaders;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robot;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using Automation.BDaq;

namespace Aitex.Core.Util
{
    public class DeviceTimer
    {
        public DeviceTimer() { }
        public double GetElapseTime() { throw new NotImplementedException(); }
        public bool IsIdle() { throw new NotImplementedException(); }
        public bool IsTimeout() { throw new NotImplementedException(); }
        public void Start(double ms) { throw new NotImplementedException(); }
        public void Stop() { throw new NotImplementedException(); }
    }

    public class FixSizeQueue<T>
    {
        public FixSizeQueue(int size) { }
        public void Clear() { throw new NotImplementedException(); }
        public int Count { get; }
        public void Enqueue(T item) { throw new NotImplementedException(); }
        public List<T> ToList() { throw new NotImplementedException(); }
        public bool TryDequeue(out T item) { throw new NotImplementedException(); }
    }

    public class PeriodicJob
    {
        public PeriodicJob(int interval, Func<bool> func, string name, bool isStartNow, bool isBackground) { }
    }

    public class R_TRIG
    {
        public R_TRIG() { }
        public bool CLK { get; set; }
        public bool M { get; }
        public bool Q { get; }
        public bool RST { get; set; }
    }

    public class RD_TRIG
    {
        public RD_TRIG() { }
        public bool CLK { get; set; }
        public bool R { get; }
        public bool RST { get; set; }
        public bool T { get; }
    }

    public class Singleton<T> where T : class, new()
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T());

        public Singleton() { }
        public static T Instance => _instance.Value;
    }
}
