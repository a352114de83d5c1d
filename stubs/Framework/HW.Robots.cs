// Stand-in for the external equipment framework (MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots): the members the EFEM RT code calls.
using System;

namespace MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots
{
    public enum RobotPostionEnum { BackwardLoadingPositon, LeavePostion, LoadingPosition, LoadingPositon, Place, PlaceableCheckWafer, ReadyPosition, Safe, TeachPostion, WaitPosition }

    /// <summary>
    /// Idle: ready for a command; Busy: a command runs; Done: a wafer-map query has its result
    /// (ready as Idle); Error/FatalError: stopped until reset, home or init.
    /// </summary>
    public enum RobotStateEnum { Idle, Busy, Done, Error, FatalError }

    /// <summary>
    /// A device command that takes a while (the stand-ins of the aligner, cooling buffer and wafer
    /// reader): Start makes it pending, Poll (called from the device's Monitor) ends it once its time
    /// is up, after applying what the command does.
    /// </summary>
    internal class TimedCommand
    {
        private readonly object _locker = new object();
        private Action _complete;
        private DateTime _end;

        public string Name { get; private set; }

        public bool Running
        {
            get { lock (_locker) return _complete != null; }
        }

        public bool Start(string name, int time, Action complete, out string reason)
        {
            lock (_locker)
            {
                if (_complete != null)
                {
                    reason = $"busy with {Name}";
                    return false;
                }
                Name = name;
                _complete = complete ?? (() => { });
                _end = DateTime.Now.AddMilliseconds(time);
            }
            reason = string.Empty;
            return true;
        }

        public void Poll()
        {
            Action complete;
            lock (_locker)
            {
                if (_complete == null || DateTime.Now < _end)
                    return;
                complete = _complete;
            }
            complete();
            lock (_locker)
                _complete = null;
        }
    }

    public enum SpeedType { HighSpeedWithNoWafer, HighSpeedWithWafer, HighSpeedWithWaferBypasssPreChamber, HomeSpeed, LowSpeed }
}
