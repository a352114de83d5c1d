// Stand-in for the external equipment framework (MECF.Framework.RT.EquipmentLibrary.HardwareUnits.OcrReaders): the members the EFEM RT code calls.
using System;
using System.Xml;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots;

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
