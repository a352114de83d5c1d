// Stand-in for the external equipment framework (MECF.Framework.RT.EquipmentLibrary.HardwareUnits.OcrReaders): the members the EFEM RT code calls.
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

namespace MECF.Framework.RT.EquipmentLibrary.HardwareUnits.OcrReaders
{
    /// <summary>
    /// The wafer-ID reader at the pre-aligner. Built from DeviceModel.xml
    /// (&lt;OcrReader id="WIDReader" display="Wafer ID reader"/&gt;). A read takes a short time and
    /// ends in Monitor with the mark of the wafer in front of it: the ID of the wafer at the aligner.
    /// </summary>
    public class OcrReader : BaseDevice
    {
        private const int ReadTime = 300;
        private const int CommandTime = 100;

        private readonly TimedCommand _command = new TimedCommand();
        private bool _online = true;
        private string _job = string.Empty;

        public OcrReader(string module, XmlElement node, string ioModule = "")
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("id"))
        {
            LaserMaker = string.Empty;
            T7Code = string.Empty;
        }

        public bool Busy => _command.Running;
        public string LaserMaker { get; private set; }
        public string T7Code { get; private set; }

        public override void Monitor()
        {
            _command.Poll();
        }

        public bool Read(out string reason) => Read(true, out reason);

        /// <summary>Reads the laser mark (isLaserMarker) or the T7 code of the wafer at the aligner.</summary>
        public bool Read(bool isLaserMarker, out string reason)
        {
            if (!_online)
            {
                reason = $"{Name} is offline";
                return false;
            }
            return Run($"read {(isLaserMarker ? "laser mark" : "T7 code")} with job '{_job}'", ReadTime, () =>
            {
                WaferManager wm = Singleton<WaferManager>.Instance;
                string code = wm.CheckHasWafer(ModuleName.Aligner, 0) ? wm.GetWaferID(ModuleName.Aligner, 0) ?? string.Empty : string.Empty;
                if (isLaserMarker)
                    LaserMaker = code;
                else
                    T7Code = code;
                LOG.Write($"{Name} read '{code}'");
            }, out reason);
        }

        public bool Online(bool online, out string reason) => Run(online ? "online" : "offline", CommandTime, () => _online = online, out reason);

        public bool LoadJob(string jobName, out string reason) => Run($"load job {jobName}", CommandTime, () => _job = jobName, out reason);

        private bool Run(string name, int time, Action complete, out string reason)
        {
            if (!_command.Start(name, time, complete, out reason))
            {
                reason = $"{Name} {reason}";
                return false;
            }
            LOG.Write($"{Name} {name}");
            return true;
        }
    }
}
