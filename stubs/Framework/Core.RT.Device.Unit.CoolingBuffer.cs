// Stand-in for the external equipment framework (Aitex.Core.RT.Device.Unit): the members the EFEM RT code calls.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aitex.Core.Common;
using Aitex.Core.RT.IOCore;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using Aitex.Sorter.Common;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.Robots;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots;

namespace Aitex.Core.RT.Device.Unit
{
    /// <summary>
    /// A cooling buffer or IO aligner: a one-slot wafer station whose lift pins move up (the robot can reach
    /// the wafer) or down, to a height set by the wafer size. Built from DeviceModel.xml
    /// (&lt;IoCoolingBuffer id="CoolingBuffer1" display="Cooling buffer 1" doUp="DO_…" doDown="DO_…"/&gt;).
    /// A move sets the up/down outputs and ends in Monitor after a short time; the pins start down.
    /// </summary>
    public class IoCoolingBuffer : BaseDevice
    {
        private const int MoveTime = 500;

        private readonly TimedCommand _command = new TimedCommand();
        private bool _pinUp;
        private bool _moving;
        private WaferSize _size = WaferSize.Unknown;
        private readonly DOAccessor _doUp;
        private readonly DOAccessor _doDown;

        public IoCoolingBuffer(string module, XmlElement node, string ioModule = "")
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("id"))
        {
            _doUp = ParseDoNode("doUp", node, ioModule);
            _doDown = ParseDoNode("doDown", node, ioModule);
            Singleton<WaferManager>.Instance.SubscribeLocation(Name, 1);
        }

        public bool Busy => _command.Running;
        public bool Moving => _moving;
        public bool Error { get; private set; }
        public ModuleName ModuleName => Name.Converter();

        public bool CheckPinUp() => !_moving && _pinUp;
        public bool CheckPinDown() => !_moving && !_pinUp;
        public bool CheckMovedUp() => !Busy && CheckPinUp();
        public bool CheckMovedDown() => !Busy && CheckPinDown();

        public override void Monitor()
        {
            _command.Poll();
        }

        /// <summary>Raises (isUp) or lowers the pins to the height for the given wafer size.</summary>
        public bool Move(WaferSize size, bool isUp, out string reason)
        {
            if (Error)
            {
                reason = $"{Name} is in error";
                return false;
            }
            return MovePins($"move {(isUp ? "up" : "down")} for {size}", size, isUp, out reason);
        }

        /// <summary>Lowers the pins; clears an error.</summary>
        public bool Home(out string reason)
        {
            Error = false;
            return MovePins("home", _size, false, out reason);
        }

        /// <summary>Takes the position the robot's path needs at this station (the pins stay as they are).</summary>
        public bool GotoPosition(int offsetY, int offsetZ, Hand blade, List<PathStep> path, out string reason)
        {
            string steps = string.Join(" > ", path.Select(p => p.Step));
            return _command.Start($"goto for {blade} via {steps} offset ({offsetY},{offsetZ})", MoveTime, null, out reason);
        }

        public override void Reset()
        {
            Error = false;
        }

        private bool MovePins(string name, WaferSize size, bool up, out string reason)
        {
            if (!_command.Start(name, MoveTime, () =>
            {
                _pinUp = up;
                _size = size;
                _moving = false;
            }, out reason))
            {
                reason = $"{Name} {reason}";
                return false;
            }
            _moving = true;
            if (_doUp != null)
                _doUp.Value = up;
            if (_doDown != null)
                _doDown.Value = !up;
            LOG.Write($"{Name} {name}");
            return true;
        }
    }
}
