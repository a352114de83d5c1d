// Stand-in for the external equipment framework (Aitex.Sorter.Common): the members the EFEM RT code calls.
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

namespace Aitex.Sorter.Common
{
    public enum DeviceState { Error, Idle }

    public enum FoupClampState { Clamp, Close, Interpose, Null, Open, Unlocked }

    public enum FoupDockState { Close, Dock, DOCK, Docked, Interpose, UnDock, UNDOCK, Undocked }

    public enum FoupDoorState { Close, FoupDoorOpen, Interpose, Open }

    public enum Hand { A, ARM1, ARM2, ArmA, ArmB, ArmBoth, B, Blade0, Blade1, BLADE1, Blade2, BLADE2, BladeDouble, Both, BOTH, HAND_DOWN, HAND_UP, HAND_UP_DOWN, Handle_1, Handle_2, Lower, SWAP, Upper }

    public enum IndicatorState { Blink, Off, On, UNDOCK }

    public enum LoadportCassetteState { MAP_CPLD, NonPresent, Placed }

    public class Move
    {
        public Move() { }
        public double Angle { get; set; }
        public double DelayTimeBeforePick { get; set; }
        public int DestSlot { get; set; }
        public int DestStaion { get; set; }
        public string LaserMaker { get; set; }
        public int option { get; set; }
        public int SourceSlot { get; set; }
        public int SourceStaion { get; set; }
        public bool swap { get; set; }
        public string T7Code { get; set; }
        public bool VerifyAny { get; set; }
        public bool VerifyLaserMaker { get; set; }
        public bool VerifyT7Code { get; set; }
        public string WaferID { get; set; }
    }

    public enum MoveOption { Align, AlignerBeforePMA, AlignerBeforePMX, AlignerBeforeVacuumBuffer, AlignerOnly, Buffer, Center, LaserMarkBuffer1, LaserMarkBuffer2, LaserMarkBuffer3, LaserMarker, LaserMarker2, LowerForBlade1Only, LowerForBlade2Only, Lowspeedpieece, None, Normal, Notch, NotchAlgin, PassAligner, PMAForBlade1Only, PMAForBlade2Only, PMBForBlade1Only, PMBForBlade2Only, ReaderA, ReaderB, ReadLaser, ReadUVID, UpperForBlade1Only, UpperForBlade2Only, VacuumBuffer, VacuumBuffer1, VacuumBuffer10, VacuumBuffer2, VacuumBuffer3, VacuumBuffer4, VacuumBuffer7, VacuumBuffer8, VacuumBuffer9, WaferTurnOver }

    public enum MoveStep { Align, AlignerCompleted, MoveOver, Pick, PlaceAligner, PlaceDest, WaitAlignerCompleted }

    public class MoveTask
    {
        public MoveTask() { }
        public Hand Blade { get; set; }
        public double DelayTimeBeforePick { get; set; }
        public int DestSlot { get; set; }
        public ModuleName DestStaion { get; set; }
        public string LaserMaker { get; set; }
        public double Notch { get; set; }
        public MoveOption option { get; set; }
        public int SourceSlot { get; set; }
        public ModuleName SourceStaion { get; set; }
        public MoveStep Step { get; set; }
        public bool swap { get; set; }
        public string T7Code { get; set; }
        public bool VerifyAny { get; set; }
        public bool VerifyLaserMaker { get; set; }
        public bool VerifyT7Code { get; set; }
        public string WaferID { get; set; }
    }

    public enum MoveType { Exchange, Normal, Pick, Place, SingleMove, Transfer, TransferSwap }

    public class TransferInfo
    {
        public double Angle { get; set; }
        public string LaserMaker { get; set; }
        public MoveOption Option { get; set; }
        public int Slot { get; set; }
        public ModuleName Station { get; set; }
        public string T7Code { get; set; }
        public bool VerifyAny { get; set; }
        public bool VerifyLaserMaker { get; set; }
        public bool VerifyT7Code { get; set; }
        public string WaferID { get; set; }
    }
}
