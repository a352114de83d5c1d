// Stand-in for the external equipment framework (MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders): the members the EFEM RT code calls.
using System.Xml;
using Aitex.Core.RT.Log;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.CarrierIDReaderBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders
{
    /// <summary>
    /// Barcode reader switched on by readCommand and off by stopCommand; a label that gives no
    /// code is tried up to readAttempts times. A barcode label can not be written.
    /// </summary>
    public class GeneralBarcodeReader : CIDReaderBaseDevice
    {
        private readonly string _readCommand;
        private readonly string _stopCommand;
        private readonly int _readAttempts;
        private int _attempt;

        public GeneralBarcodeReader(string module, string name, string display, string readCommand, bool isAsciiMode, LoadPortBaseDevice loadPort, string stopCommand, int readAttempts)
            : base(module, name, display, loadPort)
        {
            _readCommand = readCommand;
            _stopCommand = stopCommand;
            _readAttempts = readAttempts;
            IsPortReader = true;
        }

        /// <summary>
        /// A reader declared in DeviceModel.xml: attributes readCommand and stopCommand (the
        /// trigger "LON\r"/"LOFF\r" without them), readAttempts (1) and loadPort.
        /// </summary>
        public GeneralBarcodeReader(string module, XmlElement node, string ioModule)
            : base(module, node, ioModule)
        {
            _readCommand = node.HasAttribute("readCommand") ? node.GetAttribute("readCommand") : "LON\r";
            _stopCommand = node.HasAttribute("stopCommand") ? node.GetAttribute("stopCommand") : "LOFF\r";
            _readAttempts = node.HasAttribute("readAttempts") ? int.Parse(node.GetAttribute("readAttempts")) : 1;
            IsPortReader = true;
        }

        public override bool Read(out string reason)
        {
            if (!base.Read(out reason))
                return false;
            _attempt = 1;
            LOG.Info($"[{Name}] trigger {_readCommand.Trim()}");
            return true;
        }

        public override bool Write(string carrierId, out string reason)
        {
            reason = $"{Name} reads barcodes, it can not write {carrierId}";
            LOG.Warning($"[{Name}] {reason}");
            return false;
        }

        protected override bool NextAttempt()
        {
            if (_attempt >= _readAttempts)
                return false;
            _attempt++;
            LOG.Info($"[{Name}] no code, trigger {_readCommand.Trim()} again ({_attempt}/{_readAttempts})");
            RestartAttempt();
            return true;
        }

        protected override void OnReadDone(string carrierId)
        {
            LOG.Info($"[{Name}] trigger off {_stopCommand.Trim()}");
        }
    }
}
