// Stand-in for the external equipment framework (MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots): the members the EFEM RT code calls.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Xml;
using System.Windows.Controls;
using Aitex.Core.Account;
using Aitex.Core.Common;
using Aitex.Core.RT.ConfigCenter;
using Aitex.Core.RT.DBCore;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.DataCollection;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Fsm;
using Aitex.Core.RT.IOCore;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using Aitex.Core.UI.MVVM;
using Aitex.Core.Util;
using Aitex.Core.WCF;
using Aitex.Common.Util;
using Aitex.Sorter.Common;
using Aitex.Sorter.RT.Module;
using MECF.Framework.Common.CommonData;
using MECF.Framework.Common.Communications;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.IOCore;
using MECF.Framework.Common.Robots;
using MECF.Framework.Common.SCCore;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.Core.Applications;
using MECF.Framework.RT.Core.Backend;
using MECF.Framework.RT.Core.IoProviders;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.CarrierIDReaderBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.OmronBarcode;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.OmronRFID;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.FFUs.AAF;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.OcrReaders;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robot;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using Automation.BDaq;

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
