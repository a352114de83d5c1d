using Aitex.Core.RT.Device.Unit;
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
    }
}
