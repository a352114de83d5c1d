// Stand-in for the external equipment framework (MECF.Framework.Common.Equipment): the members the EFEM RT code calls.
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

namespace MECF.Framework.Common.Equipment
{
    public static class ModuleHelper
    {
        public static ModuleName Converter(this string module) { throw new NotImplementedException(); }
        public static bool IsAligner(this ModuleName m) { throw new NotImplementedException(); }
        public static bool IsBuffer(this ModuleName m) { throw new NotImplementedException(); }
        public static bool IsCoolingBuffer(this ModuleName m) { throw new NotImplementedException(); }
        public static bool IsLoadLock(this ModuleName m) { throw new NotImplementedException(); }
        public static bool IsLoadPort(this ModuleName m) { throw new NotImplementedException(); }
        public static bool IsRobot(this ModuleName m) { throw new NotImplementedException(); }
    }

    public enum ModuleName { Aligner, Aligner1, Aligner2, Buffer, BufferA, BufferB, BufferChamber1, BufferChamber2, CenterAligner, CoolingBuffer, CoolingBuffer1, CoolingBuffer2, EFEM, FM, FrontOpenJaw, LaserMarkBuffer1, LaserMarkBuffer2, LaserMarkBuffer3, LL1, LLA, LLB, LLC, LLD, LLE, LLF, LLG, LLH, LoadLock, LoadLock1, LoadLock2, LoadLockChamberA, LoadLockChamberB, LoadPort, LoadPort1, LoadPort10, LoadPort2, LoadPort3, LoadPort4, LoadPort5, LoadPort6, LoadPort7, LoadPort8, LoadPort9, LP1, LP10, LP2, LP3, LP4, LP5, LP6, LP7, LP8, LP9, PM1, PM2, PM3, PM5, PMA, PMB, PreAlign, preAligner, PreAligner1, PreAligner2, RB1, Robot, RobotBack, RobotEx, RouteEngine, SignalTower, System, Undefine, VacuumBuffer, VacuumBuffer1, VacuumBuffer10, VacuumBuffer2, VacuumBuffer3, VacuumBuffer4, VacuumBuffer7, VacuumBuffer8, VacuumBuffer9 }
}
