// Stand-in for the external equipment framework (MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robot): the members the EFEM RT code calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aitex.Core.Common;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using Aitex.Sorter.Common;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.Robots;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots;

namespace MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robot
{
    /// <summary>
    /// The pre-aligner, a one-slot wafer station. Built from DeviceModel.xml
    /// (&lt;Aligner id="Aligner" display="Aligner"/&gt;). Each command takes a short time and ends in Monitor; Align turns the wafer to the angle, which
    /// Notch then reports.
    /// </summary>
    public class Aligner : BaseDevice
    {
        private const int MotionTime = 500;
        private const int CommandTime = 200;

        private readonly TimedCommand _command = new TimedCommand();
        private bool _moving;

        public Aligner(string module, XmlElement node, string ioModule = "")
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("id"))
        {
            SubstrateSize = WaferSize.Unknown;
            Singleton<WaferManager>.Instance.SubscribeLocation(Name, 1);
        }

        public bool Busy => _command.Running;
        public bool Moving => _moving;
        public bool Error { get; private set; }
        public bool Communication => true;
        public bool On { get; private set; }
        public double Notch { get; private set; }

        /// <summary>0 while the chuck is at its load position, -1 after it has turned or lifted away from it.</summary>
        public int CurrentSlot { get; private set; }

        public WaferSize SubstrateSize { get; set; }

        public DeviceState State => Error ? DeviceState.Error : (Busy ? DeviceState.Busy : DeviceState.Idle);

        public override void Monitor()
        {
            _command.Poll();
        }

        public bool Init(out string reason) => Recover("init", out reason);

        public bool Home(out string reason) => Recover("home", out reason);

        public bool Clear(out string reason)
        {
            Error = false;
            return Run("clear", CommandTime, false, null, out reason);
        }

        public bool Align(double angle, out string reason)
        {
            return Run($"align to {angle}", MotionTime, true, () =>
            {
                Notch = angle;
                CurrentSlot = -1;
            }, out reason);
        }

        public bool LiftUp(out string reason) => Run("lift up", MotionTime, true, () => CurrentSlot = -1, out reason);

        public bool Release(Hand blade, out string reason) => Run($"release {blade}", CommandTime, false, null, out reason);

        public bool GoSafePosition() => Run("go safe position", MotionTime, true, () => CurrentSlot = 0, out _);

        public bool GotoPosition(ModuleName target, int offsetY, int offsetZ, Hand blade, List<PathStep> path, out string reason)
        {
            string steps = string.Join(" > ", path.Select(p => p.Step));
            return Run($"goto {target} for {blade} via {steps} offset ({offsetY},{offsetZ})", MotionTime, true, () => CurrentSlot = 0, out reason);
        }

        public bool SetSubstrateSize(WaferSize size, out string reason) => Run($"set size {size}", CommandTime, false, () => SubstrateSize = size, out reason);

        public override void Reset()
        {
            Error = false;
        }

        private bool Recover(string name, out string reason)
        {
            Error = false;
            return Run(name, MotionTime, true, () =>
            {
                On = true;
                CurrentSlot = 0;
            }, out reason);
        }

        private bool Run(string name, int time, bool motion, Action complete, out string reason)
        {
            if (Error)
            {
                reason = $"{Name} is in error";
                return false;
            }
            if (!_command.Start(name, time, () =>
            {
                complete?.Invoke();
                _moving = false;
            }, out reason))
            {
                reason = $"{Name} {reason}";
                return false;
            }
            _moving = motion;
            LOG.Write($"{Name} {name}");
            return true;
        }
    }

    /// <summary>The robot's controller as a device of its own: its servo is switched on by Init or SetServoOnOff.</summary>
    public class Robot : BaseDevice
    {
        private bool _servoOn;

        public bool Init(out string reason)
        {
            return SetServoOnOff(true, out reason);
        }

        public bool SetServoOnOff(bool on, out string reason)
        {
            reason = string.Empty;
            _servoOn = on;
            LOG.Write($"{Name} servo {(_servoOn ? "on" : "off")}");
            return true;
        }
    }
}
