/*
 * Runs a repeated wafer-transfer cycle between two load ports, optionally routing each wafer
 * through an ordered list of intermediate stations. Initialize builds the routines and publishes
 * counters. Start checks the stations and blades, docks ports that map wafers themselves, and
 * returns RUN. Monitor is then polled repeatedly as a state machine: it first drives mapping and
 * dock or undock routines, then waits for any active pick, place or swap, and only then chooses
 * the next robot move. When the origin port is fully processed, WaferDispatch swaps origin and
 * destination and counts one pass, so wafers shuttle back and forth until the configured count is
 * reached. Wafer positions, statuses and next-station targets live in the shared WaferManager,
 * which every dispatch decision reads and updates.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.Module;
using Aitex.Core.RT.Routine;
using EFEM.RT.Devices;
using EFEM.RT.Routines;
using EFEM.RT.Routines.LP;
using EFEM.RT.Modules;
using MECF.Framework.Common.DBCore;
using MECF.Framework.Common.Equipment;
using Aitex.Core.RT.Event;
using Aitex.Core.Util;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Common;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using Aitex.Sorter.Common;
using Aitex.Sorter.RT.Module;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations;

namespace EFEM.RT.Modules
{
    /// <summary>
    /// One set of routine objects is reused for every move, and dispatch starts only when pick,
    /// place and swap are all idle, so this manager runs at most one robot move at a time.
    /// </summary>
    public class SorterCycleManager
    {
        /// <summary>
        /// Resolved in Initialize from the device registry; Start resets its busy flag and Monitor
        /// dispatches moves only while IsReady reports true.
        /// </summary>
        RobotBaseDevice m_Robot = null;

        double lastTime = 0;
        double elapsedTime = 0;
        int WaferCount = 0;
        int CycleCounter = 0;
        

        /// <summary>
        /// Captured in Start from the origin and destination given there. WaferDispatch swaps the
        /// station names but not these references, and the code compares only their names to tell
        /// whether source and destination are the same port.
        /// </summary>
        private LoadPortBaseDevice m_soucelp;
        private LoadPortBaseDevice m_destlp;

        private DateTime _cycleStartTime;

        /// <summary>
        /// Current direction of travel; WaferDispatch exchanges these two after each completed
        /// pass, so the arrival counter and all dispatch logic follow the current direction.
        /// </summary>
        MECF.Framework.Common.Equipment.ModuleName _originStation;
        /// <summary>
        /// Intermediate stations in the order parsed by Start; UpdateWaferNextStation chains wafers
        /// through them in list order, and only slot 0 of each is used.
        /// </summary>
        List<MECF.Framework.Common.Equipment.ModuleName> _lstPassThrough = new List<MECF.Framework.Common.Equipment.ModuleName>();
        MECF.Framework.Common.Equipment.ModuleName _toStation;
        /// <summary>
        /// _cycleTaskCount is the target pass count read from Process.CycleCount;
        /// _cycleTaskRunningCounter counts completed passes, and Monitor returns DONE once it
        /// reaches the target.
        /// </summary>
        int _cycleTaskCount;
        int _cycleTaskRunningCounter;

        /// <summary>
        /// Created once in Initialize and reconfigured with blade, station and slot before each
        /// Start, so only one pick, one place and one swap are tracked at a time.
        /// </summary>
        IEfemPickRoutine m_pickRoutine = null;
        IEfemPlaceRoutine m_placeRoutine = null;
        SwapRoutine m_swaproutine = null;
        LoadFoupRoutine m_sourceLoadRoutine = null;
        LoadFoupRoutine m_destLoadRoutine = null;
        UnloadFoupRoutine m_sourceUnloadRoutine = null;
        UnloadFoupRoutine m_destUnloadRoutine = null;

        /// <summary>
        /// Loaded from configuration in Start; both true selects dual-arm dispatch, exactly one
        /// true selects single-arm dispatch, and both false makes Start fail.
        /// </summary>
        bool _isLowerArmEnable = true;
        bool _isUpperArmEnable = true;
        public int bf1solt = 0;
        public int bf2solt = 0;
        public int orbf1slot = 0;
        public int orbf2slot = 0;

        public int TransferCount
        {
            get { return WaferCount; }
        }

        public int CycleCount
        {
            get { return CycleCounter; }
        }

        public ModuleName OriginStation
        {
            get { return _originStation; }
        }

        public ModuleName ToStation
        {
            get { return _toStation; }
        }

        /// <summary>
        /// Incremented by CycleOnEvent when a wafer arrives at the current destination, reset by
        /// Clear, and published as TransferCount.
        /// </summary>
        public int CycleWaferCount { get; set; }
        /// <summary>
        /// Seconds since the cycle start, refreshed at the top of every Monitor call and used for
        /// the throughput figure.
        /// </summary>
        public double CycleMoveTime { get; private set; }

        /// <summary>
        /// Must run before Start, because Start calls Initalize on the routines created here and
        /// Monitor uses the robot resolved here.
        /// </summary>
        public void Initialize()
        {
            m_Robot = DEVICE.GetDevice<RobotBaseDevice>(ModuleName.Robot.ToString());
            m_pickRoutine = new Routines.PickRoutine("System", "CyclePickRoutine");
            m_placeRoutine = new Routines.PlaceRoutine("System", "CyclePlaceRoutine");
            m_swaproutine = new SwapRoutine("System", "CycleSwapRoutine");
            m_sourceLoadRoutine = new LoadFoupRoutine("System", "CycleLoadSourceFoupRoutine");
            m_destLoadRoutine = new LoadFoupRoutine("System", "CycleLoadDestFoupRoutine");
            m_sourceUnloadRoutine = new UnloadFoupRoutine();
            m_destUnloadRoutine = new UnloadFoupRoutine();
            _cycleStartTime = DateTime.Now;
            
            // Receives every fired event; CycleOnEvent filters for wafer arrivals while a cycle is
            // running.
            Singleton<EventManager>.Instance.FireEvent += new Action<EventItem>(CycleOnEvent);
            DATA.Subscribe(ModuleName.System.ToString(), "TransferCount", () => CycleWaferCount, SubscriptionAttribute.FLAG.SaveDB);
            DATA.Subscribe(ModuleName.System.ToString(), "TransferTime", () => (int)CycleMoveTime, SubscriptionAttribute.FLAG.SaveDB);
            // Wafers per hour from the arrival count and elapsed seconds: for example 50 wafers in
            // 1800 seconds gives 50 * 3600 / 1800 = 100. Zero elapsed time yields 0 rather than a
            // division by zero.
            DATA.Subscribe(ModuleName.System.ToString(), "TranserThroughput", () => CycleMoveTime == 0 ? 0 : (int)(CycleWaferCount * 3600 / CycleMoveTime), SubscriptionAttribute.FLAG.SaveDB);
            DATA.Subscribe(ModuleName.System.ToString(), "TotalWaferCount", () => SC.GetValue<int>("System.TotalWaferCount"), SubscriptionAttribute.FLAG.SaveDB);
            // CycleCount reports completed passes and TotalCycleCount the target loaded in Start
            // for the current run.
            DATA.Subscribe(ModuleName.System.ToString(), "CycleCount", () => _cycleTaskRunningCounter, SubscriptionAttribute.FLAG.SaveDB);
            DATA.Subscribe(ModuleName.System.ToString(), "TotalCycleCount", () => _cycleTaskCount, SubscriptionAttribute.FLAG.SaveDB);
        }

        /// <summary>
        /// Counts arrivals only while RouteManager reports a cycle. Because _toStation swaps each
        /// pass, arrivals are counted at whichever port is currently the destination.
        /// </summary>
        private void CycleOnEvent(EventItem obj)
        {
            if (Singleton<RouteManager>.Instance.IsCycle == false)
            {
                return;
            }

            if (obj.EventEnum == "WAFER_ARRIVE_POSITION" && obj.DVID.ContainsKey("ARRIVE_POS_NAME"))
            {
                // The match is by substring: the arrival position name only needs to contain the
                // destination module name.
                if (obj.DVID.ContainsKey("ARRIVE_POS_NAME") && obj.DVID["ARRIVE_POS_NAME"].Contains(_toStation.ToString()))
                {
                        CycleWaferCount++;
                }
            }
        }




        private void OnMoveError(MoveErrorArgument obj)
        {
            EV.PostAlarmLog(ModuleName.System.ToString(), "transfer error");
        }
        public void Terminate()
        {

        }

        /// <summary>
        /// Prepares a run and returns RUN on success or FAIL on any check; it moves no wafers
        /// itself, that happens in later Monitor calls. A failed parse returns before Clear,
        /// leaving the pass-through list holding only the names parsed before it.
        /// </summary>
        public Result Start(ModuleName originStation, ModuleName toStation, string[] passoption)
        {
            _originStation = originStation;
            _toStation = toStation;
            _lstPassThrough.Clear();
            foreach (string s in passoption)
            {
                ModuleName mname;
                // Each option must be an exact ModuleName enum name; the first unknown name raises
                // an alarm and stops Start.
                if (Enum.TryParse(s, out mname) == false)
                {
                    EV.PostAlarmLog(ModuleName.System.ToString(), "Cycle station parse failed.");
                    return Result.FAIL;
                }
                LOG.Write("lstPassThrough_" + s);
                _lstPassThrough.Add(mname);
            }

            // Clear runs before the target is reloaded below, so counters start at zero and the
            // target comes from current configuration.
            Clear();
            m_pickRoutine.Initalize();
            m_placeRoutine.Initalize();
            m_swaproutine.Initalize();
            m_sourceLoadRoutine.Initalize();
            m_destLoadRoutine.Initalize();
            m_sourceUnloadRoutine.Initalize();
            m_destUnloadRoutine.Initalize();

            // Resets the robot's busy flag before a new run begins.
            m_Robot.IsBusy = false;


            _isLowerArmEnable = SC.GetValue<bool>("Robot.Blade1Enable");
            _isUpperArmEnable = SC.GetValue<bool>("Robot.Blade2Enable");

            if (_isLowerArmEnable == false && _isUpperArmEnable == false) return Result.FAIL;

            _cycleTaskCount = SC.GetValue<int>("Process.CycleCount");
            _cycleTaskRunningCounter = 0;

            // Both ends must be load ports with a carrier present; the same port may serve as both
            // origin and destination.
            if (ModuleHelper.IsLoadPort(originStation) == false) return Result.FAIL;
            if (ModuleHelper.IsLoadPort(toStation) == false) return Result.FAIL;

            
            m_soucelp = DEVICE.GetDevice<LoadPortBaseDevice>(originStation.ToString());
            m_destlp = DEVICE.GetDevice<LoadPortBaseDevice>(toStation.ToString());
            if (m_soucelp.IsPlacement == false) return Result.FAIL;
            if (m_destlp.IsPlacement == false) return Result.FAIL;

            // A port that maps wafers itself must be docked first, so an undocked one starts its
            // load routine here and Monitor waits for that routine before anything else. Ports
            // mapped by the robot are handled in Monitor instead.
            if (m_soucelp.IsMapWaferByLoadPort)
            {
                if (m_soucelp.DockState == FoupDockState.UnDock)
                {
                    m_sourceLoadRoutine.Chamber = _originStation;
                    if (m_sourceLoadRoutine.Start(new object[] { originStation }) == Result.FAIL)
                        return Result.FAIL;
                }
            }

            // The destination is docked separately only when it is a different port, so one device
            // never gets two load routines.
            if (m_soucelp.Name != m_destlp.Name)
            {
                if (m_destlp.IsMapWaferByLoadPort)
                {
                    if (m_destlp.DockState == FoupDockState.UnDock)
                    {
                        m_destLoadRoutine.Chamber = _toStation;
                        if (m_destLoadRoutine.Start(new object[] { _toStation }) == Result.FAIL)
                            return Result.FAIL;
                    }
                }
            }

            // CycleMoveTime is measured from this point, after any load routines have been
            // started.
            _cycleStartTime = DateTime.Now;

            return Result.RUN;
        }

        /// <summary>
        /// Returns RUN while work continues, DONE when the pass target is met or WaferDispatch
        /// reports mismatched ports, and FAIL on an alarm or a failed routine. Each call takes at
        /// most one new step and returns early while anything is still running, so the stages below
        /// act in priority order.
        /// </summary>
        public Result Monitor()
        {
            CycleMoveTime = (DateTime.Now - _cycleStartTime).TotalSeconds;
            Result ret = Result.RUN;

            string reason;
            // A robot-mapped source port is mapped before anything else: while unmapped, a mapping
            // request is issued whenever the robot is ready and the call returns RUN until
            // IsMapped turns true.
            if (m_soucelp.IsMapWaferByLoadPort == false)
            {
                if (m_soucelp.IsMapped == false)
                {
                    if (m_soucelp.IsEnableMapWafer(out reason) == false)
                    {
                        EV.PostAlarmLog(ModuleName.System.ToString(), "Source Load port is not ready to map wafer.");
                        return Result.FAIL;
                    }
                    if (m_Robot.IsReady()) m_Robot.WaferMapping(_originStation, out reason);
                    return Result.RUN;
                }
            }
            // The same for a different, robot-mapped destination port, checked only once the
            // source is mapped.
            if (m_soucelp.Name != m_destlp.Name && m_destlp.IsMapWaferByLoadPort == false)
            {
                if (m_destlp.IsMapped == false)
                {
                    if (m_destlp.IsEnableMapWafer(out reason) == false)
                    {
                        EV.PostAlarmLog(ModuleName.System.ToString(), "Destination Load port is not ready to map wafer.");
                        return Result.FAIL;
                    }
                    if (m_Robot.IsReady()) m_Robot.WaferMapping(_toStation, out reason);
                    return Result.RUN;
                }
            }

            // Dock and undock routines of the destination are waited on before those of the
            // source; a running routine returns RUN, while FAIL or ABORT becomes FAIL.
            if (m_destlp.IsMapWaferByLoadPort)
            {
                //Is mapping from loadport ?
                ret = m_destLoadRoutine.Monitor();
                if (ret == Result.FAIL || ret == Result.ABORT) return Result.FAIL;
                if (ret == Result.RUN) return Result.RUN;
                ret = m_destUnloadRoutine.Monitor();
                if (ret == Result.FAIL || ret == Result.ABORT) return Result.FAIL;
                if (ret == Result.RUN) return Result.RUN;
            }

            if (m_soucelp.IsMapWaferByLoadPort)
            {
                ret = m_sourceLoadRoutine.Monitor();
                if (ret == Result.FAIL || ret == Result.ABORT) return Result.FAIL;
                if (ret == Result.RUN) return Result.RUN;

                ret = m_sourceUnloadRoutine.Monitor();
                if (ret == Result.FAIL || ret == Result.ABORT) return Result.FAIL;
                if (ret == Result.RUN) return Result.RUN;
            }
            
            // Pick, place and swap are checked in turn; any result other than RUN, FAIL or ABORT
            // falls through, so dispatch below starts only when none of them is running.
            ret = m_pickRoutine.Monitor();
            if (ret == Result.FAIL) return Result.FAIL;
            if (ret == Result.ABORT) return Result.FAIL;
            if (ret == Result.RUN) return Result.RUN;

            ret = m_placeRoutine.Monitor();
            if (ret == Result.FAIL) return Result.FAIL;
            if (ret == Result.ABORT) return Result.FAIL;
            if (ret == Result.RUN) return Result.RUN;

            ret = m_swaproutine.Monitor();
            if (ret == Result.FAIL) return Result.FAIL;
            if (ret == Result.ABORT) return Result.FAIL;
            if (ret == Result.RUN) return Result.RUN;

            // The pass boundary: no wafer on the pass-through stations or robot, the robot ready,
            // and nothing at the origin still awaiting processing.
            if (IsModulesEmpty(_lstPassThrough) && IsRobotEmpty()&& m_Robot.IsReady()&& !IsAnyWaferInProcess(_originStation))
            {
                // Checked first, so Stop, which sets the counter to the target, ends the run at
                // the next boundary.
                if (_cycleTaskRunningCounter >= _cycleTaskCount) return Result.DONE;

                // An undocked port at this point follows an unload started by WaferDispatch's
                // swap; it is reloaded for the next pass and the call returns RUN while the load
                // routines run.
                if (m_soucelp.DockState == FoupDockState.UnDock || m_destlp.DockState == FoupDockState.UnDock)
                {
                    if (m_soucelp.DockState == FoupDockState.UnDock && m_soucelp.IsMapWaferByLoadPort)
                    {
                        m_sourceLoadRoutine.Chamber = _originStation;
                        if (m_sourceLoadRoutine.Start(new object[] { _originStation }) == Result.FAIL)
                            return Result.FAIL;
                    }

                    if (m_soucelp.Name != m_destlp.Name && m_destlp.IsMapWaferByLoadPort)
                    {
                        if (m_destlp.DockState == FoupDockState.UnDock)
                        {
                            m_destLoadRoutine.Chamber = _toStation;
                            if (m_destLoadRoutine.Start(new object[] { _toStation }) == Result.FAIL)
                                return Result.FAIL;
                        }
                    }

                    return Result.RUN;
                }

                // False means the two ports report different slot counts, which ends the run as
                // DONE.
                if (WaferDispatch() == false)
                    return Result.DONE;
            }

            // Next stations are refreshed before every dispatch so newly marked wafers get a
            // route.
            if (m_Robot.IsReady())
            {
                UpdateWaferNextStation();
            }

            if (m_Robot.IsReady())
            {
                // Dual-arm logic needs both blades; otherwise the single enabled blade is used.
                if (_isLowerArmEnable && _isUpperArmEnable)
                    DualArmMoveDispatch();
                else
                    SinglaArmMoveDispatch();
            }

            return Result.RUN;
        }

        /// <summary>
        /// Starts one robot move with both blades enabled and returns that routine's Start result,
        /// FAIL on deadlock, or RUN when nothing can start yet so Monitor retries on the next poll.
        /// An empty robot picks, a full robot places, and a robot with one loaded blade places or
        /// swaps.
        /// </summary>
        private Result DualArmMoveDispatch()
        {
            WaferInfo wfi;
            // With both blades empty a wafer from the origin is preferred; every pick in dual-arm
            // mode uses Blade1.
            if (IsRobotEmpty())
            {
                wfi = GetFirstWafer(new List<ModuleName>() { _originStation }, EnumE90Status.NeedProcess);
                if (wfi != null)
                {
                    //Pick from source
                    m_pickRoutine.Blade = Hand.Blade1;
                    m_pickRoutine.Source = _originStation;
                    m_pickRoutine.Slot = wfi.Slot;
                    LoadPortBaseDevice lp = DEVICE.GetDevice<LoadPortBaseDevice>(m_pickRoutine.Source.ToString());
                    string reason;
                    // If the origin port refuses transfer, the code goes on to try a pass-through
                    // wafer instead.
                    if (lp.IsEnableTransferWafer(out reason))
                    {
                        return m_pickRoutine.Start();
                    }
                }
                
                // The first waiting wafer across pass-through stations in list order; the type of
                // its station decides which readiness check applies, while cooling buffers and
                // aligners start without one.
                wfi = GetFirstWafer(_lstPassThrough, EnumE90Status.NeedProcess);
                if (wfi != null)
                {
                    m_pickRoutine.Blade = Hand.Blade1;
                    m_pickRoutine.Source = (ModuleName)wfi.Station; ;
                    m_pickRoutine.Slot = wfi.Slot;
                    if (ModuleHelper.IsLoadPort(m_pickRoutine.Source))
                    {
                        LoadPortBaseDevice lp = DEVICE.GetDevice<LoadPortBaseDevice>(m_pickRoutine.Source.ToString());
                        string reason;
                        if (lp.IsEnableTransferWafer(out reason)) return m_pickRoutine.Start();
                    }
                    if (ModuleHelper.IsBuffer(m_pickRoutine.Source))
                    {
                        BufferStation bf = DEVICE.GetDevice<BufferStation>(m_pickRoutine.Source.ToString());
                        string reason;
                        if (bf.IsEnableTransferWafer(out reason)) return m_pickRoutine.Start();
                    }
                    if (ModuleHelper.IsCoolingBuffer(m_pickRoutine.Source))
                    {
                        return m_pickRoutine.Start();
                    }
                    if (ModuleHelper.IsAligner(m_pickRoutine.Source))
                    {
                        return m_pickRoutine.Start();
                    }
                    if (ModuleHelper.IsLoadLock(m_pickRoutine.Source))
                    {
                        LoadLockDevice vacLL = DEVICE.GetDevice<LoadLockDevice>(m_pickRoutine.Source.ToString());
                        string reason;
                        if (vacLL.IsEnableTransferWafer(out reason)) return m_pickRoutine.Start();
                    }
                }
            }
            else if (IsRobotFull())
            {
                // With both blades loaded, the wafer in robot slot 0 is placed with Blade1; if its
                // target slot is occupied neither blade can free a place, which is reported as a
                // deadlock.
                Aitex.Core.Common.WaferInfo uWaferInfo = Singleton<WaferManager>.Instance.GetWafer(ModuleName.Robot, 0);
                if (Singleton<WaferManager>.Instance.CheckHasWafer((ModuleName)uWaferInfo.NextStation, uWaferInfo.NextStationSlot))
                {
                    EV.PostAlarmLog(ModuleName.System.ToString(), "Scheduler deadlock.");
                    return Result.FAIL;
                }
                m_placeRoutine.Blade = Hand.Blade1;
                m_placeRoutine.Station = (ModuleName)uWaferInfo.NextStation;
                m_placeRoutine.Slot = uWaferInfo.NextStationSlot;
                if (ModuleHelper.IsLoadPort(m_placeRoutine.Station))
                {
                    LoadPortBaseDevice lp = DEVICE.GetDevice<LoadPortBaseDevice>(m_placeRoutine.Station.ToString());
                    string reason;
                    if (lp.IsEnableTransferWafer(out reason)) return m_placeRoutine.Start();
                }
                if (ModuleHelper.IsCoolingBuffer(m_placeRoutine.Station))
                {
                    return m_placeRoutine.Start();
                }
                if (ModuleHelper.IsAligner(m_placeRoutine.Station))
                {
                    return m_placeRoutine.Start();
                }
                if (ModuleHelper.IsLoadLock(m_placeRoutine.Station))
                {
                    LoadLockDevice vacLL = DEVICE.GetDevice<LoadLockDevice>(m_placeRoutine.Station.ToString());
                    string reason;
                    if (vacLL.IsEnableTransferWafer(out reason)) return m_placeRoutine.Start();
                }
                if (ModuleHelper.IsBuffer(m_placeRoutine.Station))
                {
                    BufferStation bf = DEVICE.GetDevice<BufferStation>(m_placeRoutine.Station.ToString());
                    string reason;
                    if (bf.IsEnableTransferWafer(out reason)) return m_placeRoutine.Start();
                }
            }
            else
            {
                // Exactly one blade is loaded here; null means the held wafer is not marked
                // NeedProcess, which fails the run.
                wfi = GetFirstWafer(new List<ModuleName>() { ModuleName.Robot }, EnumE90Status.NeedProcess);
                if (wfi == null) return Result.FAIL;
                // An empty target gets a plain place, with the robot slot index cast straight to
                // Hand to choose the blade.
                if (Singleton<WaferManager>.Instance.CheckNoWafer((ModuleName)wfi.NextStation, wfi.NextStationSlot))
                {
                    m_placeRoutine.Blade = (Hand)wfi.Slot;
                    m_placeRoutine.Station = (ModuleName)wfi.NextStation;
                    m_placeRoutine.Slot = wfi.NextStationSlot;
                    if (ModuleHelper.IsLoadPort(m_placeRoutine.Station))
                    {
                        LoadPortBaseDevice lp = DEVICE.GetDevice<LoadPortBaseDevice>(m_placeRoutine.Station.ToString());
                        string reason;
                        if (lp.IsEnableTransferWafer(out reason)) return m_placeRoutine.Start();
                    }
                    if (ModuleHelper.IsCoolingBuffer(m_placeRoutine.Station))
                    {
                        return m_placeRoutine.Start();
                    }
                    if (ModuleHelper.IsAligner(m_placeRoutine.Station))
                    {
                        m_placeRoutine.Start();
                    }
                    if (ModuleHelper.IsLoadLock(m_placeRoutine.Station))
                    {
                        LoadLockDevice ll = DEVICE.GetDevice<LoadLockDevice>(m_placeRoutine.Station.ToString());
                        string reason;
                        if (ll.IsEnableTransferWafer(out reason)) return m_placeRoutine.Start();
                    }
                    if (ModuleHelper.IsBuffer(m_placeRoutine.Station))
                    {
                        BufferStation bf = DEVICE.GetDevice<BufferStation>(m_placeRoutine.Station.ToString());
                        string reason;
                        if (bf.IsEnableTransferWafer(out reason)) return m_placeRoutine.Start();
                    }
                }
                else
                {
                    // An occupied target calls for a swap, putting the held wafer in and taking
                    // the occupant out; a load-port target is reported as deadlock instead.
                    if (ModuleHelper.IsLoadPort((ModuleName)wfi.NextStation))
                    {
                        EV.PostAlarmLog(ModuleName.System.ToString(), "Scheduler deadlock.");
                        return Result.FAIL;
                    }
                    // Robot slot 0 maps to Blade1 and slot 1 to Blade2 for the placing blade;
                    // Source and Slot name the occupied target that the swap picks from.
                    if (wfi.Slot == 0) m_swaproutine.PlaceBlade = Hand.Blade1;
                    else m_swaproutine.PlaceBlade = Hand.Blade2;

                    m_swaproutine.Source = (ModuleName)wfi.NextStation;
                    m_swaproutine.Slot = wfi.NextStationSlot;

                    if (ModuleHelper.IsLoadPort(m_swaproutine.Source))
                    {
                        LoadPortBaseDevice lp = DEVICE.GetDevice<LoadPortBaseDevice>(m_swaproutine.Source.ToString());
                        string reason;
                        if (lp.IsEnableTransferWafer(out reason)) return m_swaproutine.Start();
                    }
                    if (ModuleHelper.IsCoolingBuffer(m_swaproutine.Source))
                    {
                        return m_swaproutine.Start();
                    }
                    if (ModuleHelper.IsAligner(m_swaproutine.Source))
                    {
                        return m_swaproutine.Start();
                    }
                    if (ModuleHelper.IsBuffer(m_swaproutine.Source))
                    {
                        BufferStation bf = DEVICE.GetDevice<BufferStation>(m_swaproutine.Source.ToString());
                        string reason;
                        if (bf.IsEnableTransferWafer(out reason)) return m_swaproutine.Start();
                    }
                    if (ModuleHelper.IsLoadLock(m_swaproutine.Source))
                    {
                        LoadLockDevice ll = DEVICE.GetDevice<LoadLockDevice>(m_swaproutine.Source.ToString());
                        string reason;
                        if (ll.IsEnableTransferWafer(out reason)) return m_swaproutine.Start();
                    }
                }
            }
            return Result.RUN;
        }
        /// <summary>
        /// Single-blade variant: uses Blade2 when the upper arm is enabled and Blade1 otherwise,
        /// picking when that blade is empty and placing what it holds when not. A pick starts only
        /// when the wafer's next slot is already free, because one blade cannot swap.
        /// </summary>
        private Result SinglaArmMoveDispatch()
        {
            WaferInfo wfi;
            string reason;
            // Checks the lower blade's slot when it is enabled, otherwise the upper blade's.
            if (IsRobotEnableArmEmpty())
            {
                //从 loadp 获取wafer 
                wfi = GetFirstWafer(new List<ModuleName>() { _originStation }, EnumE90Status.NeedProcess);
                // Origin wafers are tried first, and only when the target set by
                // UpdateWaferNextStation is empty.
                if (wfi != null && Singleton<WaferManager>.Instance.CheckNoWafer((ModuleName)wfi.NextStation, wfi.NextStationSlot))
                {
                    m_pickRoutine.Blade = Hand.Blade1;
                    if (_isUpperArmEnable) m_pickRoutine.Blade = Hand.Blade2;
                    m_pickRoutine.Source = _originStation;
                    m_pickRoutine.Slot = wfi.Slot;
                    
                    if (m_soucelp.IsEnableTransferWafer(out reason)) return m_pickRoutine.Start();
                }

                // GetFirstMovableWafer skips wafers whose next slot is occupied, so a blocked
                // wafer does not hide a movable one later in the list.
                wfi = GetFirstMovableWafer(_lstPassThrough, EnumE90Status.NeedProcess);
                if (wfi != null && Singleton<WaferManager>.Instance.CheckNoWafer((ModuleName)wfi.NextStation, wfi.NextStationSlot))
                {
                    m_pickRoutine.Blade = Hand.Blade1;
                    if (_isUpperArmEnable) m_pickRoutine.Blade = Hand.Blade2;
                    m_pickRoutine.Source = (ModuleName)wfi.Station; ;
                    m_pickRoutine.Slot = wfi.Slot;
                    if (ModuleHelper.IsLoadPort(m_pickRoutine.Source))
                    {
                        LoadPortBaseDevice lp = DEVICE.GetDevice<LoadPortBaseDevice>(m_pickRoutine.Source.ToString());
                        if (lp.IsEnableTransferWafer(out reason)) return m_pickRoutine.Start();
                    }
                    if (ModuleHelper.IsCoolingBuffer(m_pickRoutine.Source))
                    {
                        return m_pickRoutine.Start();
                    }
                    if (ModuleHelper.IsAligner(m_pickRoutine.Source))
                    {
                        return m_pickRoutine.Start();
                    }
                    if (ModuleHelper.IsLoadLock(m_pickRoutine.Source))
                    {
                        LoadLockDevice ll = DEVICE.GetDevice<LoadLockDevice>(m_pickRoutine.Source.ToString());
                        if (ll.IsEnableTransferWafer(out reason)) return m_pickRoutine.Start();
                    }
                    if (ModuleHelper.IsBuffer(m_pickRoutine.Source))
                    {
                        BufferStation bf = DEVICE.GetDevice<BufferStation>(m_pickRoutine.Source.ToString());
                        if (bf.IsEnableTransferWafer(out reason)) return m_pickRoutine.Start();
                    }
                }
            }
            else
            {
                //robot : place it
                wfi = Singleton<WaferManager>.Instance.GetWafer(ModuleName.Robot, 0);
                // Robot slot 1 is read when the upper arm is enabled and slot 0 otherwise,
                // matching the blade used for picks.
                if (_isUpperArmEnable) wfi = Singleton<WaferManager>.Instance.GetWafer(ModuleName.Robot, 1);
                // An empty blade here conflicts with the emptiness check above and is raised as an
                // alarm.
                if (wfi.IsEmpty)
                {
                    EV.PostAlarmLog(ModuleName.System.ToString(), "Wafer information on robot error");
                    return Result.FAIL;
                }

                // One blade cannot clear an occupied target, so this fails rather than waiting.
                if (Singleton<WaferManager>.Instance.CheckHasWafer((ModuleName)wfi.NextStation, wfi.NextStationSlot))
                {
                    EV.PostAlarmLog(ModuleName.System.ToString(), "Destination wafer on.");
                    return Result.FAIL;
                }

                m_placeRoutine.Blade = (Hand)wfi.Slot;
                m_placeRoutine.Station = (ModuleName)wfi.NextStation;
                m_placeRoutine.Slot = wfi.NextStationSlot;
                if (ModuleHelper.IsLoadPort(m_placeRoutine.Station))
                {
                    LoadPortBaseDevice lp = DEVICE.GetDevice<LoadPortBaseDevice>(m_placeRoutine.Station.ToString());
                    if (lp.IsEnableTransferWafer(out reason)) return m_placeRoutine.Start();
                }
                if (ModuleHelper.IsCoolingBuffer(m_placeRoutine.Station))
                {
                    return m_placeRoutine.Start();
                }
                if (ModuleHelper.IsAligner(m_placeRoutine.Station))
                {
                    return m_placeRoutine.Start();
                }
                if (ModuleHelper.IsLoadLock(m_placeRoutine.Station))
                {
                    LoadLockDevice ll = DEVICE.GetDevice<LoadLockDevice>(m_placeRoutine.Station.ToString());
                    if (ll.IsEnableTransferWafer(out reason)) return m_placeRoutine.Start();
                }
                if (ModuleHelper.IsBuffer(m_placeRoutine.Station))
                {
                    BufferStation bf = DEVICE.GetDevice<BufferStation>(m_placeRoutine.Station.ToString());
                    if (bf.IsEnableTransferWafer(out reason)) return m_placeRoutine.Start();
                }
            }
            return Result.RUN;
        }

        

        /// <summary>
        /// Returns the first wafer in list order that has the given status and an empty
        /// next-station slot, or null; empty slots and blocked wafers are skipped before the status
        /// test.
        /// </summary>
        private WaferInfo GetFirstMovableWafer(List<ModuleName> mnames, EnumE90Status e90status)
        {
            WaferInfo[] wfinfos;

            foreach (var name in mnames)
            {
                wfinfos = Singleton<WaferManager>.Instance.GetWafers(name);
                foreach (WaferInfo wfi in wfinfos)
                {
                    if (wfi.IsEmpty) continue;
                    if (Singleton<WaferManager>.Instance.CheckHasWafer((ModuleName)wfi.NextStation, wfi.NextStationSlot)) continue;
                    if (wfi.SubstE90Status == e90status) return wfi;
                }
            }

            return null;
        }

        /// <summary>
        /// The lower blade takes precedence when both are enabled; with neither enabled it reports
        /// not empty, so no pick is tried.
        /// </summary>
        private bool IsRobotEnableArmEmpty()
        {
            if (_isLowerArmEnable)
                return Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.Robot, 0);
            else if (_isUpperArmEnable)
                return Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.Robot, 1);
            else
                return false;
        }

        /// <summary>
        /// Returns the first non-empty wafer with the given status, scanning stations in list order
        /// and slots in the order WaferManager returns them, or null.
        /// </summary>
        private WaferInfo GetFirstWafer(List<ModuleName> mnames, EnumE90Status e90status)
        {
            WaferInfo[] wfinfos;

            foreach (var name in mnames)
            {
                wfinfos = Singleton<WaferManager>.Instance.GetWafers(name);
                foreach (WaferInfo wfi in wfinfos)
                {
                    if (wfi.IsEmpty) continue;
                    if (wfi.SubstE90Status == e90status) return wfi;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets each waiting wafer's next hop. With pass-through list [A, B], an origin wafer
        /// targets A slot 0, a wafer at A targets B, and a wafer at B targets its assigned
        /// destination slot; with an empty list, origin wafers go straight to their destination.
        /// </summary>
        private void UpdateWaferNextStation()
        {
            //更新源wafer的NextStation
            WaferInfo[] wfinfos = Singleton<WaferManager>.Instance.GetWafers(_originStation);
            foreach (WaferInfo wfi in wfinfos)
            {
                if (wfi.IsEmpty) continue;
                if (wfi.SubstE90Status != EnumE90Status.NeedProcess) continue;
                if (_lstPassThrough.Count != 0)
                {
                    wfi.NextStation = (int)_lstPassThrough[0];
                    wfi.NextStationSlot = 0;
                    // Process status Start is applied again on every call for each waiting origin
                    // wafer.
                    Singleton<WaferManager>.Instance.UpdateWaferProcessStatus((ModuleName)wfi.Station, wfi.Slot, EnumWaferProcessStatus.Start);
                }
                else
                {
                    wfi.NextStation = wfi.DestinationStation;
                    wfi.NextStationSlot = wfi.DestinationSlot;
                    Singleton<WaferManager>.Instance.UpdateWaferProcessStatus((ModuleName)wfi.Station, wfi.Slot, EnumWaferProcessStatus.Start);
                }
            }

            for (int i = 0; i < _lstPassThrough.Count; i++)
            {
                // Only slot 0 of each pass-through station is inspected, consistent with the picks
                // and IsModulesEmpty.
                WaferInfo wfi = Singleton<WaferManager>.Instance.GetWafer(_lstPassThrough[i], 0);
                if (wfi.IsEmpty) continue;
                if (wfi.SubstE90Status != EnumE90Status.NeedProcess) continue;
                if (i == _lstPassThrough.Count - 1)
                {
                    wfi.NextStation = wfi.DestinationStation;
                    wfi.NextStationSlot = wfi.DestinationSlot;
                }
                else
                {
                    // Only the station changes; the slot keeps its earlier value, which is 0 for
                    // wafers routed from the origin.
                    wfi.NextStation = (int)_lstPassThrough[i + 1];
                }
            }
        }

        /// <summary>
        /// Starts a pass: if the origin is fully processed it swaps direction and counts a pass,
        /// then marks source wafers NeedProcess with destination slots chosen by
        /// Process.CyclePlaceMode. Returns false only when the two ports report different slot
        /// counts.
        /// </summary>
        private bool WaferDispatch()
        {
            int cyclePlaceMode = SC.GetValue<int>("Process.CyclePlaceMode");

            WaferInfo[] swfinfos;
            WaferInfo[] dwfinfos;
            int count;

            // An origin with no Normal wafers also counts as fully processed, so an empty source
            // flips the direction at once.
            if (IsAllWaferProcessed(_originStation))
            {
                ModuleName moduleNameTemp = _originStation;
                _originStation = _toStation;
                _toStation = moduleNameTemp;
                _cycleTaskRunningCounter++;
                // After the swap, docked ports that map by themselves are unloaded; the name
                // comparison below gives the same answer in either direction because m_soucelp and
                // m_destlp are not swapped.
                if (DEVICE.GetDevice<LoadPortBaseDevice>(_originStation.ToString()).DockState == FoupDockState.Dock 
                    && DEVICE.GetDevice<LoadPortBaseDevice>(_originStation.ToString()).IsMapWaferByLoadPort)
                {
                    m_sourceUnloadRoutine.Chamber = _originStation;
                    m_sourceUnloadRoutine.Start();
                }
                if (m_soucelp.Name != m_destlp.Name)
                {
                    if (DEVICE.GetDevice<LoadPortBaseDevice>(_toStation.ToString()).DockState == FoupDockState.Dock 
                        && DEVICE.GetDevice<LoadPortBaseDevice>(_toStation.ToString()).IsMapWaferByLoadPort)
                    {
                        m_destUnloadRoutine.Chamber = _toStation;
                        m_destUnloadRoutine.Start();
                    }
                }
                // Returning here skips destination assignment for this call; Monitor waits for the
                // unload routines and reloads undocked ports before this method runs again.
                if (DEVICE.GetDevice<LoadPortBaseDevice>(_originStation.ToString()).IsMapWaferByLoadPort
                    || DEVICE.GetDevice<LoadPortBaseDevice>(_toStation.ToString()).IsMapWaferByLoadPort) return true;
            }

            swfinfos = Singleton<WaferManager>.Instance.GetWafers(_originStation);
            dwfinfos = Singleton<WaferManager>.Instance.GetWafers(_toStation);
            count = swfinfos.Length;
            // Slot-by-slot mapping needs both ports to report the same slot count.
            if (count != dwfinfos.Length) return false;

            // Destination slots claimed during this call, so modes 3 and 4 never give two wafers
            // the same slot.
            List<int> dSlot = new List<int>();
            dSlot.Clear();
            for (int i = 0; i < count; i++)
            {
                if (swfinfos[i].IsEmpty) continue;
                // Only Normal wafers are scheduled; a wafer whose target is taken is skipped and
                // keeps its previous status.
                if (swfinfos[i].Status == WaferStatus.Normal)
                {
                    // Mode 1 reverses the order: with 25 slots, slot 0 goes to 24 and slot 24 to
                    // 0.
                    if (cyclePlaceMode == 1)
                    {
                        //翻转
                        if (dwfinfos[count - 1 - i].IsEmpty == false) continue; //判断目标是否为空
                        swfinfos[i].SubstE90Status = EnumE90Status.NeedProcess;
                        swfinfos[i].DestinationStation = (int)_toStation;
                        swfinfos[i].DestinationSlot = count - 1 - i; //反向放入
                    }
                    // Mode 2 keeps the slot index; when origin and destination are the same port,
                    // each wafer's own slot is its target, so no emptiness check is made.
                    if (cyclePlaceMode == 2)
                    {
                        //本位
                        if (_originStation != _toStation)
                        {
                            if (dwfinfos[i].IsEmpty == false) continue; //判断目标是否为空
                            swfinfos[i].SubstE90Status = EnumE90Status.NeedProcess;
                            swfinfos[i].DestinationStation = (int)_toStation;
                            swfinfos[i].DestinationSlot = i; //正向放入
                        }
                        else
                        {
                            swfinfos[i].SubstE90Status = EnumE90Status.NeedProcess;
                            swfinfos[i].DestinationStation = (int)_toStation;
                            swfinfos[i].DestinationSlot = i; //正向放入
                        }
                    }
                    // Mode 3 takes the highest free destination slot: with slots 24 and 23 free,
                    // the first two source wafers get 24 and 23 in source order.
                    if (cyclePlaceMode == 3) //末尾放入举例：25片放满25片
                    {
                        for (int j = count - 1; j >= 0; j--)
                        {
                            if (dwfinfos[j].IsEmpty == false) continue; //判断缓存里面是否有片
                            if (dSlot.Contains(j)) continue;  //如果两个wafer去同一个位置，此时必然有一个会放不进去。
                            swfinfos[i].SubstE90Status = EnumE90Status.NeedProcess;
                            swfinfos[i].DestinationStation = (int)_toStation;
                            swfinfos[i].DestinationSlot = j;
                            dSlot.Add(j);
                            break;
                        }
                    }
                    // Mode 4 takes the lowest free slot in the same way. Any other mode value
                    // marks no wafer, and the method still returns true.
                    if (cyclePlaceMode == 4)//首位置放入 举例：每次取1片，放入1片。 
                    {
                        for (int j = 0; j < count; j++)
                        {
                            if (dwfinfos[j].IsEmpty == false) continue; //判断缓存里面是否有片
                            if (dSlot.Contains(j)) continue; //如果两个wafer去同一个位置，此时必然有一个会放不进去。
                            swfinfos[i].SubstE90Status = EnumE90Status.NeedProcess;
                            swfinfos[i].DestinationStation = (int)_toStation;
                            swfinfos[i].DestinationSlot = j;
                            dSlot.Add(j);
                            break;
                        }
                    }
                }
            }
            return true;

        }

        /// <summary>
        /// True when every non-empty Normal wafer is Processed; wafers with another status are
        /// ignored, and an empty port returns true.
        /// </summary>
        private bool IsAllWaferProcessed(ModuleName lpname)
        {
            WaferInfo[] wfinfos = Singleton<WaferManager>.Instance.GetWafers(lpname);
            foreach (WaferInfo wfi in wfinfos)
            {
                if (wfi.IsEmpty) continue;
                if (wfi.Status != WaferStatus.Normal) continue;
                if (wfi.SubstE90Status != EnumE90Status.Processed) return false;
            }
            return true;
        }

        /// <summary>
        /// True if any wafer at the station still awaits processing, which keeps Monitor from
        /// starting a new pass.
        /// </summary>
        private bool IsAnyWaferInProcess(ModuleName lpname)
        {
            WaferInfo[] wfinfos = Singleton<WaferManager>.Instance.GetWafers(lpname);
            foreach (WaferInfo wfi in wfinfos)
            {
                if (wfi.IsEmpty) continue;
                if (wfi.SubstE90Status == EnumE90Status.NeedProcess) return true;
            }
            return false;
        }

        /// <summary>
        /// Checks slot 0 only of each station; an empty list counts as empty.
        /// </summary>
        private bool IsModulesEmpty(List<ModuleName> lstPassThrough)
        {
            foreach (var station in lstPassThrough)
            {
                if (Singleton<WaferManager>.Instance.CheckHasWafer(station, 0))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Both blade slots must be empty; IsRobotFull needs both occupied, so a robot with one
        /// loaded blade is neither.
        /// </summary>
        private bool IsRobotEmpty()
        {
            return Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.Robot, 0) && Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.Robot, 1);
        }

        private bool IsRobotFull()
        {
            return Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, 0) && Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, 1);
        }

        /// <summary>
        /// Resets the pass counters and the arrival count; CycleMoveTime and the start time are
        /// left unchanged.
        /// </summary>
        internal void Clear()
        {
            _cycleTaskCount = 0;
            _cycleTaskRunningCounter = 0;
            CycleWaferCount = 0;
        }

        /// <summary>
        /// Requests a stop instead of aborting: Monitor returns DONE the next time it reaches the
        /// pass boundary, so running routines finish and wafers already marked for processing are
        /// still moved first.
        /// </summary>
        public void Stop()
        {
            _cycleTaskRunningCounter = _cycleTaskCount;
        }
    }
}
