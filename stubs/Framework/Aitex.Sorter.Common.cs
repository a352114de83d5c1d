// Stand-in for the external equipment framework (Aitex.Sorter.Common): the members the EFEM RT code calls.
using System;
using MECF.Framework.Common.Equipment;

namespace Aitex.Sorter.Common
{
    /// <summary>State a device reports: Idle when it can take a command, Busy while it runs one, Error until reset.</summary>
    public enum DeviceState { Idle, Busy, Error }

    /// <summary>HirataLoadPort reports a clamped carrier as Close and a released one as Open; the tasks wait for Clamp and Unlocked.</summary>
    public enum FoupClampState { Null, Clamp, Close = Clamp, Open, Unlocked = Open, Interpose }

    /// <summary>The load ports report Docked/Undocked; the tasks and routines test Dock/DOCK and UnDock/UNDOCK. Close (ClosePolicy, OpenTask) is the undocked carrier: HirataLoadPort reports only Undocked/Docked, and OPEN starts only from Close.</summary>
    public enum FoupDockState { Undocked, UnDock = Undocked, UNDOCK = Undocked, Close = Undocked, Docked, Dock = Docked, DOCK = Docked, Interpose }

    /// <summary>OpenStageJet reports its doorless stage as FoupDoorOpen; NoPosPolicy tests Open.</summary>
    public enum FoupDoorState { Close, Open, FoupDoorOpen = Open, Interpose }

    /// <summary>
    /// The robot's blades. The code names each blade in several vocabularies; the names of one blade
    /// have one value, and that value is the blade's slot in the Robot module's wafer records
    /// (slot 0: first blade, slot 1: second blade; both blades count from slot 0).
    /// - Host arms (CheckImp.ParseMoveArm): ARM2 -> ArmA, ARM1 -> ArmB, ARM3 -> ArmBoth. GotoTask reads
    ///   ARM1 at slot 1 and any other arm at slot 0, GET:STATE/TRACK lists slot 1 before slot 0, and a
    ///   single-arm robot takes only ArmA: ArmA is the first blade, ArmB the second.
    /// - Blade1/Blade2 (CommonRoutine, SwapRoutine, DualArmMoveManager, PlaceTask, PickExtendRoutine):
    ///   "robot slot 0 is Blade1 and slot 1 is Blade2"; BLADE1/BLADE2 (InitRoutine) likewise.
    /// - Upper/Lower (PickTask: upper = slot 0, lower = slot 1), HAND_UP/HAND_DOWN (PickRoutineInter:
    ///   up = slot 0, down = slot (int)blade), Handle_1/Handle_2 (PlaceExtendRoutine, slot (int)blade),
    ///   A/B (StaticTransfer: "slot 0 means blade A").
    /// - Blade0 (PickRoutine, PlaceRoutine): those routines test Blade0 first, then Blade1, and take
    ///   the robot slot as (int)blade, so Blade0 must be the blade that is not Blade1: the second blade.
    /// - Both hands: Both, BOTH, ArmBoth, BladeDouble, HAND_UP_DOWN. SWAP is its own value.
    /// </summary>
    public enum Hand
    {
        Blade1 = 0, BLADE1 = 0, ArmA = 0, ARM2 = 0, A = 0, Upper = 0, HAND_UP = 0, Handle_1 = 0,
        Blade2 = 1, BLADE2 = 1, ArmB = 1, ARM1 = 1, B = 1, Lower = 1, HAND_DOWN = 1, Handle_2 = 1, Blade0 = 1,
        Both = 2, BOTH = 2, ArmBoth = 2, BladeDouble = 2, HAND_UP_DOWN = 2,
        SWAP = 3,
    }

    public enum IndicatorState { Blink, Off, On, UNDOCK }

    /// <summary>
    /// A cassette on the port. OpenStageJet reports a seated cassette as Placed; the robot interlock
    /// for an open-stage port (CstType 1) asks for MAP_CPLD and names its absence "Cst Presence
    /// signal is Off": the same state.
    /// </summary>
    public enum LoadportCassetteState { NonPresent, Placed, MAP_CPLD = Placed }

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

    /// <summary>
    /// Transfer options, combined as flags: every test is (option &amp; X) == X, and TransferManager
    /// ORs them into Move.option. None and Normal (TRANS) are no option. The producers and the
    /// consumers name one option differently; those names are one flag: TransferManager writes
    /// NotchAlgin, StaticTransfer tests Align, SingleArmMoveManager tests Notch; LaserMarker is what
    /// AlignRoutine reads as ReadLaser, LaserMarker2 its ReadUVID (T7 code, "LaserMaker2 unmatch").
    /// The pass-through stations and the blade/aligner route options are flags of their own; they
    /// need more than 32 bits, hence long.
    /// </summary>
    [Flags]
    public enum MoveOption : long
    {
        None = 0, Normal = 0,
        Align = 1L << 0, Notch = 1L << 0, NotchAlgin = 1L << 0,
        Center = 1L << 1,
        Lowspeedpieece = 1L << 2,
        PassAligner = 1L << 3,
        LaserMarker = 1L << 4, ReadLaser = 1L << 4,
        LaserMarker2 = 1L << 5, ReadUVID = 1L << 5,
        ReaderA = 1L << 6,
        ReaderB = 1L << 7,
        WaferTurnOver = 1L << 8,
        Buffer = 1L << 9,
        VacuumBuffer = 1L << 10,
        VacuumBuffer1 = 1L << 11, VacuumBuffer2 = 1L << 12, VacuumBuffer3 = 1L << 13, VacuumBuffer4 = 1L << 14,
        VacuumBuffer7 = 1L << 15, VacuumBuffer8 = 1L << 16, VacuumBuffer9 = 1L << 17, VacuumBuffer10 = 1L << 18,
        LaserMarkBuffer1 = 1L << 19, LaserMarkBuffer2 = 1L << 20, LaserMarkBuffer3 = 1L << 21,
        AlignerBeforePMA = 1L << 22, AlignerBeforePMX = 1L << 23, AlignerBeforeVacuumBuffer = 1L << 24, AlignerOnly = 1L << 25,
        UpperForBlade1Only = 1L << 26, UpperForBlade2Only = 1L << 27, LowerForBlade1Only = 1L << 28, LowerForBlade2Only = 1L << 29,
        PMAForBlade1Only = 1L << 30, PMAForBlade2Only = 1L << 31, PMBForBlade1Only = 1L << 32, PMBForBlade2Only = 1L << 33,
    }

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

    /// <summary>
    /// Kinds of RouteManager.InvokeMoveWafer requests. A single-wafer move (TRANS sends Normal)
    /// carries 7 arguments, which checkMove accepts only as SingleMove, and StaticTransfer runs it
    /// as its Pick case (pick at the source, place at the destination): Normal, SingleMove and Pick
    /// are one kind. The others are two-wafer moves.
    /// </summary>
    public enum MoveType { Pick = 0, Normal = 0, SingleMove = 0, Place, Exchange, Transfer, TransferSwap }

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
