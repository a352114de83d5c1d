/*
 * Wraps the device registered as "Robot" as a server module, reading IsBusy and IsError for its
 * status and forwarding Reset, Init and Home to the robot. reason is always set to null, so
 * callers learn of a failure only from the returned bool.
 */
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using Aitex.Core.RT.Device;
namespace EFEM.RT.Tasks
{
    public class RobotServerModule : IServerModule, IData, IFunction
    {
        /// <summary>
        /// True whenever the Robot device was found; no communication check is made here.
        /// </summary>
        public bool IsLinkOk
        {
            get { return _robot != null; }
        }

        public bool Busy
        {
            get { return _robot.IsBusy; }
        }

        public bool Error
        {
            get { return _robot.IsError; }
        }

        public bool Disabled { get; set; }
        public bool Initialized { get; set; }
        public bool OriginSearched { get; set; }
        public bool InUsed { get; set; }
        public string Name { get; set; }

        public RobotBaseDevice GetDevice()
        {
            return _robot;
        }

        protected RobotBaseDevice _robot = null;

        public RobotServerModule(string name)
        {
            Name = name;
            _robot = DEVICE.GetDevice<RobotBaseDevice>("Robot");
        }

        public bool Reset(out string reason)
        {
            reason = null;
            return _robot.RobotReset();
        }

        public bool Init(out string reason)
        {
            reason = null;
            // Init and Home pass null to the device, and the device's own handling of that
            // argument decides the result.
            return _robot.Init(null);
        }

        public bool Home(out string reason)
        {
            reason = null;
            return _robot.Home(null);
        }
    }
}
