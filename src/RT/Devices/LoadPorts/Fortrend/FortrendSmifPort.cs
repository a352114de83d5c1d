using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Log;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;

namespace EFEM.RT.Devices.LoadPorts.Fortrend
{
    /// <summary>
    /// SMIF load port (CstType 0). The port's state machine is the base class's; the two sensors
    /// tell whether the robot is clear of the port and whether the pod is open.
    /// </summary>
    public class FortrendSmifPort : LoadPortBaseDevice
    {
        private readonly IoSensor _sensorRobotNotExtend;
        private readonly IoSensor _sensorPodOpen;

        public FortrendSmifPort(string module, string name, string scRoot, RobotBaseDevice robot, IoSensor robotNotExtend, IoSensor podOpen)
            : base(module, name, robot, null, 25)
        {
            _sensorRobotNotExtend = robotNotExtend;
            _sensorPodOpen = podOpen;
        }

        /// <summary>
        /// The pod moves only while the robot is out of the port; a state query or a lamp does not
        /// move it.
        /// </summary>
        protected override bool fStartExecute(object[] param)
        {
            string command = param[0].ToString();
            if (command != "QueryState" && command != "SetIndicator" && !IsRobotClear(out string reason))
            {
                LOG.Warning($"[{Name}] can not {command}: {reason}");
                return false;
            }
            return base.fStartExecute(param);
        }

        public override bool IsEnableLoad(out string reason)
        {
            return IsRobotClear(out reason) && base.IsEnableLoad(out reason);
        }

        public override bool IsEnableUnload(out string reason)
        {
            return IsRobotClear(out reason) && base.IsEnableUnload(out reason);
        }

        /// <summary>
        /// The robot reaches the wafers only through an open pod.
        /// </summary>
        public override bool IsEnableTransferWafer(out string reason)
        {
            if (!base.IsEnableTransferWafer(out reason))
                return false;
            if (_sensorPodOpen != null && !_sensorPodOpen.Value)
            {
                reason = "Pod is not open";
                return false;
            }
            return true;
        }

        private bool IsRobotClear(out string reason)
        {
            if (_sensorRobotNotExtend != null && !_sensorRobotNotExtend.Value)
            {
                reason = "Robot is extended into the port";
                return false;
            }
            reason = string.Empty;
            return true;
        }
    }
}
