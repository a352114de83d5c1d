// Stand-in for the external equipment framework (Aitex.Core.RT.Device.Unit): the members the EFEM RT code calls.
using System.Collections.Generic;
using System.Xml;
using Aitex.Core.RT.IOCore;
using Aitex.Core.RT.Log;

namespace Aitex.Core.RT.Device.Unit
{
    /// <summary>
    /// Passive side of the E84 hand-off of one load port, built from DeviceModel.xml. The AMHS
    /// inputs come from the DI points named by the attributes diValid, diCS0, diCS1, diTrReq,
    /// diBusy, diCompt, diCont; the outputs are the DO points doLoadReq, doUnloadReq, doReady,
    /// doHOAvbl, doES. An output without a DO point is kept in the device.
    /// </summary>
    public class E84Passiver : BaseDevice
    {
        private readonly DIAccessor _diValid;
        private readonly DIAccessor _diCs0;
        private readonly DIAccessor _diCs1;
        private readonly DIAccessor _diTrReq;
        private readonly DIAccessor _diBusy;
        private readonly DIAccessor _diCompt;
        private readonly DIAccessor _diCont;
        private readonly DOAccessor _doLoadReq;
        private readonly DOAccessor _doUnloadReq;
        private readonly DOAccessor _doReady;
        private readonly DOAccessor _doHoAvbl;
        private readonly DOAccessor _doEs;
        private readonly Dictionary<string, bool> _outputs = new Dictionary<string, bool>();

        public E84Passiver(string module, XmlElement node, string ioModule)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("id"))
        {
            _diValid = ParseDiNode("diValid", node, ioModule);
            _diCs0 = ParseDiNode("diCS0", node, ioModule);
            _diCs1 = ParseDiNode("diCS1", node, ioModule);
            _diTrReq = ParseDiNode("diTrReq", node, ioModule);
            _diBusy = ParseDiNode("diBusy", node, ioModule);
            _diCompt = ParseDiNode("diCompt", node, ioModule);
            _diCont = ParseDiNode("diCont", node, ioModule);
            _doLoadReq = ParseDoNode("doLoadReq", node, ioModule);
            _doUnloadReq = ParseDoNode("doUnloadReq", node, ioModule);
            _doReady = ParseDoNode("doReady", node, ioModule);
            _doHoAvbl = ParseDoNode("doHOAvbl", node, ioModule);
            _doEs = ParseDoNode("doES", node, ioModule);
            // No emergency stop is raised: ES is active while the port may be served.
            SetOutput(_doEs, "ES", true);
        }

        public bool IsAMHS { get; private set; }

        public bool DiValid => _diValid != null && _diValid.Value;
        public bool DiCS0 => _diCs0 != null && _diCs0.Value;
        public bool DiCS1 => _diCs1 != null && _diCs1.Value;
        public bool DiTrReq => _diTrReq != null && _diTrReq.Value;
        public bool DiBusy => _diBusy != null && _diBusy.Value;
        public bool DiCompt => _diCompt != null && _diCompt.Value;
        public bool DiCont => _diCont != null && _diCont.Value;

        public bool DoLoadReq => GetOutput(_doLoadReq, "LoadReq");
        public bool DoUnloadReq => GetOutput(_doUnloadReq, "UnloadReq");
        public bool DoReady => GetOutput(_doReady, "Ready");
        public bool DoHOAvbl => GetOutput(_doHoAvbl, "HOAvbl");
        public bool DoES => GetOutput(_doEs, "ES");

        /// <summary>
        /// Automatic hand-off: the port offers itself to the AMHS (HO_AVBL on).
        /// </summary>
        public bool SetAMHS(out string reason)
        {
            if (!SetOutput(_doHoAvbl, "HOAvbl", true, out reason))
                return false;
            IsAMHS = true;
            LOG.Info($"[{Name}] E84 AMHS mode");
            return true;
        }

        /// <summary>
        /// Manual hand-off: HO_AVBL and the transfer requests are withdrawn.
        /// </summary>
        public bool SetManual(out string reason)
        {
            if (!SetOutput(_doHoAvbl, "HOAvbl", false, out reason))
                return false;
            SetOutput(_doLoadReq, "LoadReq", false);
            SetOutput(_doUnloadReq, "UnloadReq", false);
            SetOutput(_doReady, "Ready", false);
            IsAMHS = false;
            LOG.Info($"[{Name}] E84 manual mode");
            return true;
        }

        private bool GetOutput(DOAccessor accessor, string name)
        {
            if (accessor != null)
                return accessor.Value;
            return _outputs.TryGetValue(name, out bool value) && value;
        }

        private void SetOutput(DOAccessor accessor, string name, bool value)
        {
            SetOutput(accessor, name, value, out _);
        }

        private bool SetOutput(DOAccessor accessor, string name, bool value, out string reason)
        {
            reason = string.Empty;
            if (accessor != null)
                return accessor.SetValue(value, out reason);
            _outputs[name] = value;
            return true;
        }
    }

    public enum IndicatorType { Access, Alarm, Load, Placement, Presence, Status1, Status2, Unload }

    public enum LoadPortMsg { Error, ErrorOccur, FinishFunc, HomeOver, MapOver, ResetOver, UnloadOver }

    /// <summary>
    /// Unknown until the port has homed, INITIALIZED after, mapping while a carrier is loaded and
    /// mapped; ERROR and Error are one state.
    /// </summary>
    public enum LoadPortStateEnum { Unknown, INITIALIZED, mapping, ERROR, Error = ERROR }
}
