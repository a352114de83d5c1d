// Stand-in for the external equipment framework (MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.CarrierIDReaderBase): the members the EFEM RT code calls.
using System.Diagnostics;
using System.Xml;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Log;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.CarrierIDReaderBase
{
    /// <summary>
    /// A carrier ID reader. Read and Write make it busy; after a short time it is Finished and a
    /// read hands the ID to its load port (OnCarrierIdRead). The tag in front of the reader is
    /// the device-state file: key = the reader's full name ("CarrierIDReader.BarcodeReaderA"), or
    /// its bare name ("RFIDReaderA"). A written ID stays on the tag until that entry changes (a
    /// new carrier).
    /// </summary>
    public class CIDReaderBaseDevice : BaseDevice
    {
        private const int ActionTime = 300;

        private readonly object _locker = new object();
        private readonly Stopwatch _timer = new Stopwatch();
        private readonly string _loadPortName;
        private LoadPortBaseDevice _loadPort;
        private string _action;
        private string _writeId;
        private string _writtenId;
        private string _tagAtWrite;

        public CIDReaderBaseDevice(string module, string name, string display, LoadPortBaseDevice loadPort)
            : base(module, name, display, name)
        {
            _loadPort = loadPort;
            DeviceState = CIDReaderStateEnum.Idle;
            CarrierId = string.Empty;
        }

        /// <summary>
        /// A reader declared in DeviceModel.xml; its optional attribute loadPort names the port it
        /// reports to.
        /// </summary>
        protected CIDReaderBaseDevice(string module, XmlElement node, string ioModule)
            : this(module, node.GetAttribute("id"), node.GetAttribute("display"), null)
        {
            _loadPortName = node.GetAttribute("loadPort");
        }

        public CIDReaderStateEnum DeviceState { get; private set; }
        public bool IsBusy { get; private set; }
        public string CarrierId { get; private set; }

        public LoadPortBaseDevice LoadPort
        {
            get
            {
                if (_loadPort == null && !string.IsNullOrEmpty(_loadPortName))
                    _loadPort = DEVICE.GetDevice<LoadPortBaseDevice>(_loadPortName);
                return _loadPort;
            }
        }

        /// <summary>
        /// A port's carrier-ID reader, not a separate tag reader: declared in DeviceModel.xml for a
        /// port that has no reader yet, it becomes that port's reader.
        /// </summary>
        protected bool IsPortReader { get; set; }

        public override bool Initialize()
        {
            var port = LoadPort;
            if (IsPortReader && _loadPortName != null && port != null && port.CIDReaders == null)
                port.CIDReaders = new[] { this };
            return true;
        }

        public virtual bool Read(out string reason)
        {
            return StartAction("Read", null, out reason);
        }

        public virtual bool Write(string carrierId, out string reason)
        {
            return StartAction("Write", carrierId, out reason);
        }

        public override void Monitor()
        {
            lock (_locker)
            {
                if (_action == null || _timer.ElapsedMilliseconds < ActionTime)
                    return;

                if (_action == "Read")
                {
                    if (!TryReadTag(out string id) && NextAttempt())
                        return;
                    CarrierId = id ?? string.Empty;
                    LOG.Info($"[{Name}] read {(string.IsNullOrWhiteSpace(CarrierId) ? "failed" : CarrierId)}");
                    OnReadDone(CarrierId);
                    LoadPort?.OnCarrierIdRead(CarrierId);
                }
                else
                {
                    _writtenId = _writeId;
                    _tagAtWrite = ReadStateFile();
                    CarrierId = _writeId;
                    LOG.Info($"[{Name}] wrote {_writeId}");
                }
                _action = null;
                IsBusy = false;
                DeviceState = CIDReaderStateEnum.Finished;
            }
        }

        public override void Reset()
        {
            lock (_locker)
            {
                _action = null;
                IsBusy = false;
                DeviceState = CIDReaderStateEnum.Idle;
            }
        }

        /// <summary>
        /// Asked after a read that found no ID; true starts another attempt.
        /// </summary>
        protected virtual bool NextAttempt() => false;

        protected virtual void OnReadDone(string carrierId)
        {
        }

        protected void RestartAttempt()
        {
            _timer.Restart();
        }

        private bool StartAction(string action, string carrierId, out string reason)
        {
            lock (_locker)
            {
                if (IsBusy)
                {
                    reason = $"{Name} is busy";
                    return false;
                }
                _action = action;
                _writeId = carrierId;
                IsBusy = true;
                DeviceState = action == "Read" ? CIDReaderStateEnum.Reading : CIDReaderStateEnum.Writing;
                _timer.Restart();
                reason = string.Empty;
                return true;
            }
        }

        private bool TryReadTag(out string id)
        {
            string tag = ReadStateFile();
            id = _writtenId != null && tag == _tagAtWrite ? _writtenId : tag;
            return !string.IsNullOrWhiteSpace(id);
        }

        private string ReadStateFile()
        {
            string fullName = string.IsNullOrEmpty(Module) ? Name : Module + "." + Name;
            return DeviceStateFile.Get(fullName) ?? DeviceStateFile.Get(Name);
        }
    }

    public enum CIDReaderStateEnum { Idle, Reading, Writing, Finished }
}
