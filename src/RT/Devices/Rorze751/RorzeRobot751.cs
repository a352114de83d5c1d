using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;

namespace EFEM.RT.Devices.Rorze751
{
    /// <summary>
    /// The robot the EFEM builds; the arm itself is driven by RobotBaseDevice.
    /// </summary>
    public class RorzeRobot751 : RobotBaseDevice
    {
        public RorzeRobot751(string module, string name, string scRoot) : base(module, name, scRoot)
        {
        }
    }
}
