/*
 * Plans wafer transfers as ordered lists of Move records and later checks the outcome against the
 * wafer tracking data. A plan comes either from caller-supplied TransferInfo entries, validated
 * and converted by Convert, or from cycle builders that scan a station's slots in WaferManager and
 * chain each wafer through buffers selected by MoveOption flags; most of these builders read their
 * process options from SC configuration. Each Create method refills moves. When the builder
 * succeeds, it copies moves into the checks snapshot and calls CheckMoves, which logs the plan and
 * records every station it names in TaskLoadPort. Callers read the plan through GetTask and the
 * Pass* properties, and after execution call CheckResult, which compares the snapshot with where
 * WaferManager says each wafer ID now sits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Aitex.Core.RT.Equipment;
using Aitex.Core.Common;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Aitex.Sorter.Common;
using Aitex.Sorter.RT.Module;
using MECF.Framework.Common.EquipmentLibrary.ModuleCommon;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using MECF.Framework.Common.Equipment;
using Aitex.Core.RT.Device;
using System.IO;
using System.Linq.Expressions;


namespace EFEM.RT.Modules
{
    /// <summary>
    /// Holds one transfer plan at a time in three pieces of state. moves is the working list that
    /// builders fill and GetTask reads. checks is a separate list copied from moves after each
    /// successful build and read only by CheckResult. TaskLoadPort collects the stations named by
    /// plans. The Scene loaders at the end fill a list passed in by the caller rather than touching
    /// these fields directly.
    /// </summary>
    public class TransferManager
    {
        /// <summary>
        /// True when the working plan holds no moves. Builders return true even when they found no
        /// wafer to move, so this property is how a caller tells an empty plan from a filled one.
        /// After Clear it reads true while checks may still hold the previous snapshot.
        /// </summary>
        public bool empty {
            get
            {
                return moves.Count == 0;
            }
        }

        /// <summary>
        /// 包含Aligner
        /// </summary>
        public bool PassAligner {
            // Scans the moves in order and returns true at the first one whose option carries the
            // NotchAlgin, LaserMarker or LaserMarker2 bit; an empty plan yields false. Each test
            // masks option and compares the result with the full flag value, so a flag made of
            // several bits counts only when all of its bits are set.
            get
            {
                foreach (Move move in moves)
                {
                    if ((move.option & (int)MoveOption.NotchAlgin) == (int)MoveOption.NotchAlgin || (move.option & (int)MoveOption.LaserMarker) == (int)MoveOption.LaserMarker || (move.option & (int)MoveOption.LaserMarker2) == (int)MoveOption.LaserMarker2)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// 包含TurnOver
        /// </summary>
        public bool PassTurnOver
        {
            // Same scan as PassAligner, for the WaferTurnOver bit only. That bit comes from
            // Process.CycleEnableTurnOver in LoadAlignerCycleTask and LoadSameSlot, from the
            // caller's Option in Convert, or from the passThrough flags stored as option by
            // LoadBenchmarkCycleTask; PassThroughCycle never adds it.
            get
            {
                foreach (Move move in moves)
                {
                    if ((move.option & (int)MoveOption.WaferTurnOver) == (int)MoveOption.WaferTurnOver)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// 包含LL
        /// </summary>
        public bool PassLoadLock
        {
            // True when any move's option holds one of the VacuumBuffer bits numbered 1, 2, 3, 4,
            // 7, 8, 9 or 10; the unnumbered VacuumBuffer bit is not tested. Only option bits
            // count, not stations. A builder that routes wafers through these buffers by station,
            // while filling option from configuration, therefore yields false here even though its
            // moves visit them.
            get
            {
                foreach (Move move in moves)
                {
                    if ((move.option & (int)MoveOption.VacuumBuffer1) == (int)MoveOption.VacuumBuffer1 ||
                        (move.option & (int)MoveOption.VacuumBuffer2) == (int)MoveOption.VacuumBuffer2 ||
                        (move.option & (int)MoveOption.VacuumBuffer3) == (int)MoveOption.VacuumBuffer3 ||
                        (move.option & (int)MoveOption.VacuumBuffer4) == (int)MoveOption.VacuumBuffer4 ||
                        (move.option & (int)MoveOption.VacuumBuffer7) == (int)MoveOption.VacuumBuffer7 ||
                        (move.option & (int)MoveOption.VacuumBuffer8) == (int)MoveOption.VacuumBuffer8 ||
                        (move.option & (int)MoveOption.VacuumBuffer9) == (int)MoveOption.VacuumBuffer9 ||
                        (move.option & (int)MoveOption.VacuumBuffer10) == (int)MoveOption.VacuumBuffer10)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True when any move's option carries the Buffer bit. Like PassLoadLock it looks only at
        /// option, so routing a wafer through the Buffer station does not by itself make it true.
        /// </summary>
        public bool PassBuffer
        {
            get
            {
                foreach (Move move in moves)
                {
                    if ((move.option & (int)MoveOption.Buffer) == (int)MoveOption.Buffer)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Distinct stations named as source or destination by the plans built so far, filled by
        /// CheckMoves in first-seen order. CreateTransferTask clears it first. The cycle builders
        /// do not clear it, so after a cycle build it also keeps stations from earlier plans.
        /// Buffers and any other station appearing in a move are added as well, not only load
        /// ports.
        /// </summary>
        public List<ModuleName> TaskLoadPort { get; set; }

        /// <summary>
        /// Working plan, in the order the builders appended the moves. It is passed by ref into the
        /// builders, which fill it in place. CreateTransferTask relies on Convert clearing it; the
        /// other Create methods clear it themselves before building.
        /// </summary>
        private List<Move> moves = new List<Move>();
        private RobotBaseDevice rb = null;
        /// <summary>
        /// Built as a new list from moves.ToArray(), so a later Clear, AddMove or failed rebuild of
        /// moves leaves it unchanged. It is replaced only after a builder succeeds, which is what
        /// lets CheckResult judge the plan that was actually built.
        /// </summary>
        private List<Move> checks = new List<Move>(); //checks：保存moves，用来做结果校验
        /// <summary>
        /// Looks up the device registered under the name Robot and starts with an empty
        /// TaskLoadPort; moves and checks begin empty from their field initializers.
        /// </summary>
        public TransferManager()
        {
            rb = DEVICE.GetDevice<RobotBaseDevice>("Robot");
            this.TaskLoadPort = new List<ModuleName>();
        }

        /// <summary>
        /// Appends to the working plan only. The move does not enter the checks snapshot, so
        /// CheckResult ignores it, and the next Create call discards it together with the rest of
        /// moves because every builder clears the list first.
        /// </summary>
        public void AddMove(Move move)
        {
            moves.Add(move);
        }

        /// <summary>
        /// Creates a fresh MoveTask for each move in plan order. It casts the stored int station
        /// and option values back to ModuleName and MoveOption, and copies Angle into Notch. The
        /// list is rebuilt on every call and moves is left as it is, so changing the returned tasks
        /// does not alter the plan.
        /// </summary>
        public List<MoveTask> GetTask()
        {
            List<MoveTask> task = new List<MoveTask>();
            foreach (var m in moves)
            {
                MoveTask t = new MoveTask();
                {
                    t.WaferID = m.WaferID;
                    t.SourceStaion = (ModuleName)m.SourceStaion;
                    t.SourceSlot = m.SourceSlot;
                    t.DestStaion = (ModuleName)m.DestStaion;
                    t.DestSlot = m.DestSlot;
                    t.swap = m.swap;
                    t.option = (MoveOption)m.option;
                    t.Notch = m.Angle;
                    t.VerifyAny = m.VerifyAny;
                    t.VerifyLaserMaker = m.VerifyLaserMaker;
                    t.LaserMaker = m.LaserMaker;
                    t.VerifyT7Code = m.VerifyT7Code;
                    t.T7Code = m.T7Code;
                    t.DelayTimeBeforePick = m.DelayTimeBeforePick;
                }
                task.Add(t);
            }
            return task;
        }

        /// <summary>
        /// Empties the working plan only. checks and TaskLoadPort keep their contents, so
        /// CheckResult still judges the last built plan and TaskLoadPort still lists its stations.
        /// </summary>
        public void Clear()
        {
            moves.Clear();
        }
        /// <summary>
        /// Builds a plan from explicit wafer-ID targets. TaskLoadPort is cleared first, then
        /// Convert validates the whole array and fills moves. When a check fails, the method
        /// returns false before the snapshot is taken: checks keeps the previous plan and moves
        /// holds whatever Convert added before it stopped. On success the snapshot is copied and
        /// CheckMoves records the stations.
        /// </summary>
        public bool CreateTransferTask(TransferInfo[] transfers)
        {
            this.TaskLoadPort.Clear();
            if (!Convert(transfers, ref moves))
            {
                return false;
            }
            checks = new List<Move>(moves.ToArray());
            return CheckMoves();
        }

        /// <summary>
        /// Plans a round trip for every wafer in source through the buffers selected in option,
        /// with the process steps read from configuration by LoadAlignerCycleTask. The overload
        /// whose second argument is a ModuleName is a different path; the enum type of the argument
        /// picks the overload. TaskLoadPort is not cleared here, so stations from earlier plans
        /// stay listed.
        /// </summary>
        public bool CreateCycleTransferTask(ModuleName source, MoveOption option)
        {
            // Cleared before building because the loaders only append to the list they are given.
            moves.Clear();
            if (!LoadAlignerCycleTask(source, option, ref moves)) return false;
            checks = new List<Move>(moves.ToArray());
            return CheckMoves();
        }

        /// <summary>
        /// Round trip built by LoadBenchmarkCycleTask. There, the passed option is both the route
        /// and the option stored on every move, and some moves get a pick delay read from
        /// configuration. On success the same snapshot and station bookkeeping as the other Create
        /// methods follows.
        /// </summary>
        public bool CreateCycleBenchmarkTask(ModuleName source, MoveOption option)
        {
            moves.Clear();
            if (!LoadBenchmarkCycleTask(source, option, ref moves)) return false;
            checks = new List<Move>(moves.ToArray());
            return CheckMoves();
        }
        /// <summary>
        /// For each occupied slot i of source, appends that wafer's whole route. The first selected
        /// buffer, in the order VacuumBuffer1, VacuumBuffer2, LaserMarkBuffer1, LaserMarkBuffer2,
        /// is reached from source slot i. Each later one is reached from slot 0 of the previous
        /// stop. A final move returns the wafer to source slot i. target carries the last stop from
        /// block to block, so the order of the blocks fixes the route order. All moves of one wafer
        /// are appended before the next slot is scanned.
        /// </summary>
        private bool LoadAlignerCycleTask(ModuleName source, MoveOption passThrough, ref List<Move> moves)
        {
            // Process options shared by every move of this plan, built from configuration flags.
            // The route bits in passThrough are not copied into it, so option says what is done to
            // the wafer, not where it stops.
            int option = 0;
            // ContainsItem guards each read, so a configuration without the item leaves that
            // option off instead of reading a missing key.
            if (SC.ContainsItem("Process.CycleEnableTurnOver") && SC.GetValue<bool>("Process.CycleEnableTurnOver"))
            {
                option |= (int)MoveOption.WaferTurnOver;
            }
            if (SC.ContainsItem("Process.CycleEnableAlign") && SC.GetValue<bool>("Process.CycleEnableAlign"))
            {
                option |= (int)MoveOption.NotchAlgin;
            }
            if (SC.ContainsItem("Process.CycleEnableLaserMarker1") && SC.GetValue<bool>("Process.CycleEnableLaserMarker1"))
            {
                option |= (int)MoveOption.LaserMarker;
            }
            if (SC.ContainsItem("Process.CycleEnableLaserMarker2") && SC.GetValue<bool>("Process.CycleEnableLaserMarker2"))
            {
                option |= (int)MoveOption.LaserMarker2;
            }
            // At most one reader bit is added: when the item exists, a value of 1 selects ReaderA
            // and any other value selects ReaderB; without the item, neither bit is set.
            if (SC.ContainsItem("OcrReader.DefaultReader"))
                option |= SC.GetValue<int>("OcrReader.DefaultReader") == 1 ? (int)MoveOption.ReaderA : (int)MoveOption.ReaderB;

            // Moves are built only when this item is null or its value is 10. Any other pitch
            // skips the loop entirely and the method returns true with no moves, which CheckMoves
            // then accepts.
            SCConfigItem pitch = SC.GetConfigItem("LoadPort.LoadPort2Pitch");
            if (pitch == null || pitch.IntValue == 10)
            {
                // Slots 0 to 24 are scanned in ascending order; empty slots add nothing, so the
                // plan lists wafers from the lowest slot up.
                for (int i = 0; i < 25; i++)
                {
                    // Last stop reached so far by this wafer; null means it is still in source
                    // slot i. It decides whether the next block starts from the cassette or from
                    // buffer slot 0, and which return move is built at the end.
                    ModuleName? target = null;
                    if (WaferManager.Instance.CheckHasWafer(source, i))
                    {
                        // Example: passThrough = VacuumBuffer1 | LaserMarkBuffer2 and a wafer in
                        // slot 3 give source:3 to VacuumBuffer1:0, then VacuumBuffer1:0 to
                        // LaserMarkBuffer2:0, then LaserMarkBuffer2:0 back to source:3. That makes
                        // three moves, all carrying the same option and the same wafer ID.
                        if ((passThrough & MoveOption.VacuumBuffer1) == MoveOption.VacuumBuffer1)
                        {
                            target = ModuleName.VacuumBuffer1;

                            Move a = new Move();
                            a.SourceStaion = (int)source;
                            a.SourceSlot = i;
                            a.DestStaion = (int)target;
                            // Every buffer stop uses slot 0, so all wafers of the plan pass
                            // through the same buffer slot one after another.
                            a.DestSlot = 0;
                            a.option = option;
                            a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                            moves.Add(a);

                            // Each planned hop is logged as it is appended, before anything
                            // physically moves.
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }

                        // When VacuumBuffer1 was already chosen, this hop starts from its slot 0;
                        // otherwise the wafer comes straight from source slot i and VacuumBuffer2
                        // becomes the first stop.
                        if ((passThrough & MoveOption.VacuumBuffer2) == MoveOption.VacuumBuffer2)
                        {
                            if (target.HasValue)
                            {
                                Move a = new Move();
                                // target is read as the hop's source before it is reassigned two
                                // lines below. That order of assignments is what links one stop to
                                // the next; swapping them would make the hop start and end at the
                                // same buffer.
                                a.SourceStaion = (int)target;
                                a.SourceSlot = 0;
                                target = ModuleName.VacuumBuffer2;
                                a.DestStaion = (int)target;
                                a.DestSlot = 0;
                                a.option = option;
                                // A chained stop's buffer slot 0 holds the wafer only once the
                                // earlier moves have run, so the ID is read at the cassette slot.
                                a.WaferID = WaferManager.Instance.GetWaferID(source, i);
                                moves.Add(a);

                                LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                            }
                            else
                            {
                                Move a = new Move();
                                target = ModuleName.VacuumBuffer2;

                                a.SourceStaion = (int)source;
                                a.SourceSlot = i;
                                a.DestStaion = (int)target;
                                a.DestSlot = 0;
                                a.option = option;
                                a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                                moves.Add(a);

                                LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                            }
                        }
                        // Same chaining for LaserMarkBuffer1, and again for LaserMarkBuffer2
                        // below. Whichever selected buffer comes last in this order becomes the
                        // stop the wafer returns from.
                        if ((passThrough & MoveOption.LaserMarkBuffer1) == MoveOption.LaserMarkBuffer1)
                        {
                            if (target.HasValue)
                            {
                                Move a = new Move();
                                a.SourceStaion = (int)target;
                                a.SourceSlot = 0;
                                target = ModuleName.LaserMarkBuffer1;
                                a.DestStaion = (int)target;
                                a.DestSlot = 0;
                                a.option = option;
                                a.WaferID = WaferManager.Instance.GetWaferID(source, i);
                                moves.Add(a);

                                LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                            }
                            else
                            {
                                Move m = new Move();
                                target = ModuleName.LaserMarkBuffer1;
                                m.SourceStaion = (int)source;
                                m.SourceSlot = i;
                                m.DestStaion = (int)target;
                                m.DestSlot = 0;
                                m.option = option;
                                m.WaferID = WaferManager.Instance.GetWaferID((ModuleName)m.SourceStaion, m.SourceSlot);
                                moves.Add(m);

                                LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)m.SourceStaion).ToString(), m.SourceSlot, ((ModuleName)m.DestStaion).ToString(), m.DestSlot));
                            }
                        }
                        if ((passThrough & MoveOption.LaserMarkBuffer2) == MoveOption.LaserMarkBuffer2)
                        {
                            if (target.HasValue)
                            {
                                Move a = new Move();
                                a.SourceStaion = (int)target;
                                a.SourceSlot = 0;
                                target = ModuleName.LaserMarkBuffer2;
                                a.DestStaion = (int)target;
                                a.DestSlot = 0;
                                a.option = option;
                                a.WaferID = WaferManager.Instance.GetWaferID(source, i);
                                moves.Add(a);

                                LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                            }
                            else
                            {
                                Move m = new Move();
                                target = ModuleName.LaserMarkBuffer2;
                                m.SourceStaion = (int)source;
                                m.SourceSlot = i;
                                m.DestStaion = (int)target;
                                m.DestSlot = 0;
                                m.option = option;
                                m.WaferID = WaferManager.Instance.GetWaferID((ModuleName)m.SourceStaion, m.SourceSlot);
                                moves.Add(m);

                                LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)m.SourceStaion).ToString(), m.SourceSlot, ((ModuleName)m.DestStaion).ToString(), m.DestSlot));
                            }
                        }
                        // With no buffer selected, the wafer gets a single move from slot i back
                        // to slot i of source, carrying only the process options in option. target
                        // can equal source only when source is itself the last buffer chosen; then
                        // the same plain slot-to-slot move is used instead of a return hop from
                        // slot 0.
                        if (target == null || target == source) // not pass through
                        {
                            Move aa = new Move();
                            aa.SourceStaion = (int)source;
                            aa.SourceSlot = i;
                            aa.DestStaion = (int)source;
                            aa.DestSlot = i;
                            aa.option = option;
                            aa.WaferID = WaferManager.Instance.GetWaferID((ModuleName)aa.SourceStaion, aa.SourceSlot);
                            moves.Add(aa);

                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)aa.SourceStaion).ToString(), aa.SourceSlot, ((ModuleName)aa.DestStaion).ToString(), aa.DestSlot));
                        }
                        else // pass throug to same slot in source station
                        {
                            // Return hop from slot 0 of the last stop to the wafer's original
                            // slot, so the cassette layout after the cycle matches the one before
                            // it. Its wafer ID is read at source slot i, like the chained hops
                            // above.
                            Move a = new Move();
                            a.SourceStaion = (int)target;
                            a.SourceSlot = 0;
                            a.DestStaion = (int)source;
                            a.DestSlot = i;
                            a.option = option;
                            a.WaferID = WaferManager.Instance.GetWaferID(source, i);
                            moves.Add(a);

                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                    }
                }
            }
            // Returns true on every path, including the non-10 pitch case with no moves; use empty
            // to detect a plan without moves.
            return true;
        }

        /// <summary>
        /// Benchmark round trip. For each occupied slot among 0 to 24 it runs the blocks below in
        /// this order: LaserMarkBuffer1, LaserMarkBuffer2, LaserMarkBuffer3, VacuumBuffer,
        /// VacuumBuffer1, VacuumBuffer2, then LaserMarkBuffer1, LaserMarkBuffer2, LaserMarkBuffer3
        /// and VacuumBuffer again. Each block whose flag is set adds one hop, chained from slot 0
        /// of the current stop. A final move returns the wafer to its cassette slot. Unlike
        /// LoadAlignerCycleTask it has no pitch check and stores passThrough itself as each move's
        /// option.
        /// </summary>
        private bool LoadBenchmarkCycleTask(ModuleName source, MoveOption passThrough, ref List<Move> moves)
        {
            for (int i = 0; i < 25; i++)
            {
                ModuleName? target = null;
                if (WaferManager.Instance.CheckHasWafer(source, i))
                {
                    // target is still null at this point in every iteration, so the first
                    // LaserMarkBuffer1 block needs no chained branch and always starts from the
                    // cassette slot.
                    if ((passThrough & MoveOption.LaserMarkBuffer1) == MoveOption.LaserMarkBuffer1)
                    {
                        target = ModuleName.LaserMarkBuffer1;
                        Move a = new Move();
                        a.SourceStaion = (int)source;
                        a.SourceSlot = i;
                        a.DestStaion = (int)target;
                        a.DestSlot = 0;
                        // The full route flag set is stored as the option, so PassLoadLock,
                        // PassBuffer and the other Pass* properties reflect the requested route
                        // for this plan.
                        a.option = (int)passThrough;
                        a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                        moves.Add(a);
                        LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                    }
                    if ((passThrough & MoveOption.LaserMarkBuffer2) == MoveOption.LaserMarkBuffer2)
                    {
                        if (target.HasValue)
                        {
                            Move a = new Move();
                            a.SourceStaion = (int)target;
                            a.SourceSlot = 0;
                            target = ModuleName.LaserMarkBuffer2;
                            a.DestStaion = (int)target;
                            a.DestSlot = 0;
                            a.option = (int)passThrough;
                            a.WaferID = WaferManager.Instance.GetWaferID(source, i);
                            moves.Add(a);
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                        else
                        {
                            Move a = new Move();
                            target = ModuleName.LaserMarkBuffer2;
                            a.SourceStaion = (int)source;
                            a.SourceSlot = i;
                            a.DestStaion = (int)target;
                            a.DestSlot = 0;
                            a.option = (int)passThrough;
                            a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                            moves.Add(a);
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                    }

                    // This block chains from slot 0 of an earlier stop if one was set, otherwise
                    // starts from the cassette slot i, and moves target to LaserMarkBuffer3.
                    if ((passThrough & MoveOption.LaserMarkBuffer3) == MoveOption.LaserMarkBuffer3)
                    {
                        Move a = new Move();
                        a.SourceStaion = target.HasValue ? (int)target : (int)source;
                        a.SourceSlot = target.HasValue ? 0 : i;
                        target = ModuleName.LaserMarkBuffer3;
                        a.DestStaion = (int)target;
                        a.DestSlot = 0;
                        a.option = (int)passThrough;
                        a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                        moves.Add(a);
                        LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                    }
                    if ((passThrough & MoveOption.VacuumBuffer) == MoveOption.VacuumBuffer)
                    {
                        if (target.HasValue)
                        {
                            Move a = new Move();
                            a.SourceStaion = (int)target;
                            a.SourceSlot = 0;
                            target = ModuleName.VacuumBuffer;
                            a.DestStaion = (int)target;
                            a.DestSlot = 0;
                            a.option = (int)passThrough;
                            a.WaferID = WaferManager.Instance.GetWaferID(source, i);
                            moves.Add(a);
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                        else
                        {
                            Move a = new Move();
                            target = ModuleName.VacuumBuffer;
                            a.SourceStaion = (int)source;
                            a.SourceSlot = i;
                            a.DestStaion = (int)target;
                            a.DestSlot = 0;
                            a.option = (int)passThrough;
                            a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                            moves.Add(a);
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                    }

                    if ((passThrough & MoveOption.VacuumBuffer1) == MoveOption.VacuumBuffer1)
                    {
                        if (target.HasValue)
                        {
                            Move a = new Move();
                            a.SourceStaion = (int)target;
                            a.SourceSlot = 0;
                            target = ModuleName.VacuumBuffer1;
                            a.DestStaion = (int)target;
                            a.DestSlot = 0;
                            a.option = (int)passThrough;
                            // Only a hop chained into VacuumBuffer1 gets a pick delay, taken from
                            // Process.DelayBeforeWaferPutToLL or 7 when that item is missing. A
                            // first hop straight from the cassette, in the else branch, leaves
                            // DelayTimeBeforePick unset.
                            a.DelayTimeBeforePick = SC.ContainsItem("Process.DelayBeforeWaferPutToLL") ? SC.GetValue<double>("Process.DelayBeforeWaferPutToLL") : 7;
                            a.WaferID = WaferManager.Instance.GetWaferID(source, i);
                            moves.Add(a);
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                        else
                        {
                            Move a = new Move();
                            target = ModuleName.VacuumBuffer1;
                            a.SourceStaion = (int)source;
                            a.SourceSlot = i;
                            a.DestStaion = (int)target;
                            a.DestSlot = 0;
                            a.option = (int)passThrough;
                            a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                            moves.Add(a);
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                    }
                    if ((passThrough & MoveOption.VacuumBuffer2) == MoveOption.VacuumBuffer2)
                    {
                        if (target.HasValue)
                        {
                            Move a = new Move();
                            a.SourceStaion = (int)target;
                            a.SourceSlot = 0;
                            target = ModuleName.VacuumBuffer2;
                            a.DestStaion = (int)target;
                            a.DestSlot = 0;
                            a.option = (int)passThrough;
                            // Same delay rule as for VacuumBuffer1: chained hops take
                            // Process.DelayBeforeWaferPutToLL, default 7, and the else branch sets
                            // no delay.
                            a.DelayTimeBeforePick = SC.ContainsItem("Process.DelayBeforeWaferPutToLL") ? SC.GetValue<double>("Process.DelayBeforeWaferPutToLL") : 7;
                            a.WaferID = WaferManager.Instance.GetWaferID(source, i);
                            moves.Add(a);
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                        else
                        {
                            Move a = new Move();
                            target = ModuleName.VacuumBuffer2;
                            a.SourceStaion = (int)source;
                            a.SourceSlot = i;
                            a.DestStaion = (int)target;
                            a.DestSlot = 0;
                            a.option = (int)passThrough;
                            a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                            moves.Add(a);
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                    }

                    // Second pass over the laser-mark and plain vacuum buffers. Each block repeats
                    // the chaining of the first pass, starting from whatever stop the wafer
                    // reached after the VacuumBuffer2 block.
                    if ((passThrough & MoveOption.LaserMarkBuffer1) == MoveOption.LaserMarkBuffer1)
                    {
                        if (target.HasValue)
                        {
                            Move a = new Move();
                            a.SourceStaion = (int)target;
                            a.SourceSlot = 0;
                            target = ModuleName.LaserMarkBuffer1;
                            a.DestStaion = (int)target;
                            a.DestSlot = 0;
                            a.option = (int)passThrough;
                            a.WaferID = WaferManager.Instance.GetWaferID(source, i);
                            moves.Add(a);
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                        else
                        {
                            Move a = new Move();
                            target = ModuleName.LaserMarkBuffer1;
                            a.SourceStaion = (int)source;
                            a.SourceSlot = i;
                            a.DestStaion = (int)target;
                            a.DestSlot = 0;
                            a.option = (int)passThrough;
                            a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                            moves.Add(a);
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                    }
                    if ((passThrough & MoveOption.LaserMarkBuffer2) == MoveOption.LaserMarkBuffer2)
                    {
                        if (target.HasValue)
                        {
                            Move a = new Move();
                            a.SourceStaion = (int)target;
                            a.SourceSlot = 0;
                            target = ModuleName.LaserMarkBuffer2;
                            a.DestStaion = (int)target;
                            a.DestSlot = 0;
                            a.option = (int)passThrough;
                            a.WaferID = WaferManager.Instance.GetWaferID(source, i);
                            moves.Add(a);
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                        else
                        {
                            Move a = new Move();
                            target = ModuleName.LaserMarkBuffer2;
                            a.SourceStaion = (int)source;
                            a.SourceSlot = i;
                            a.DestStaion = (int)target;
                            a.DestSlot = 0;
                            a.option = (int)passThrough;
                            a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                            moves.Add(a);
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                    }
                    if ((passThrough & MoveOption.LaserMarkBuffer3) == MoveOption.LaserMarkBuffer3)
                    {
                        if (target.HasValue)
                        {
                            Move a = new Move();
                            a.SourceStaion = (int)target;
                            a.SourceSlot = 0;
                            target = ModuleName.LaserMarkBuffer3;
                            a.DestStaion = (int)target;
                            a.DestSlot = 0;
                            a.option = (int)passThrough;
                            a.WaferID = WaferManager.Instance.GetWaferID(source, i);
                            moves.Add(a);
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                        else
                        {
                            Move a = new Move();
                            target = ModuleName.LaserMarkBuffer3;
                            a.SourceStaion = (int)source;
                            a.SourceSlot = i;
                            a.DestStaion = (int)target;
                            a.DestSlot = 0;
                            a.option = (int)passThrough;
                            a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                            moves.Add(a);
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                    }
                    if ((passThrough & MoveOption.VacuumBuffer) == MoveOption.VacuumBuffer)
                    {
                        if (target.HasValue)
                        {
                            Move a = new Move();
                            a.SourceStaion = (int)target;
                            a.SourceSlot = 0;
                            target = ModuleName.VacuumBuffer;
                            a.DestStaion = (int)target;
                            a.DestSlot = 0;
                            a.option = (int)passThrough;
                            a.WaferID = WaferManager.Instance.GetWaferID(source, i);
                            moves.Add(a);
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                        else
                        {
                            Move a = new Move();
                            target = ModuleName.VacuumBuffer;
                            a.SourceStaion = (int)source;
                            a.SourceSlot = i;
                            a.DestStaion = (int)target;
                            a.DestSlot = 0;
                            a.option = (int)passThrough;
                            a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                            moves.Add(a);
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                    }

                    // With no stop, the wafer gets one move from slot i back to slot i. Both this
                    // move and the return hop below carry Process.DelayAfterWaferPickFromLL,
                    // default 14, as their pick delay.
                    if (target == null || target == source) // not pass through
                    {
                        Move a = new Move();
                        a.SourceStaion = (int)source;
                        a.SourceSlot = i;
                        a.DestStaion = (int)source;
                        a.DestSlot = i;
                        a.option = (int)passThrough;
                        a.DelayTimeBeforePick = SC.ContainsItem("Process.DelayAfterWaferPickFromLL") ? SC.GetValue<double>("Process.DelayAfterWaferPickFromLL") : 14;
                        a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                        moves.Add(a);

                        LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                    }
                    else // pass through to same slot in source station
                    {
                        // Return hop from slot 0 of the last stop to the original cassette slot,
                        // with the ID read at that cassette slot while the plan is built.
                        Move a = new Move();
                        a.SourceStaion = (int)target;
                        a.SourceSlot = 0;
                        a.DestStaion = (int)source;
                        a.DestSlot = i;
                        a.option = (int)passThrough;
                        a.DelayTimeBeforePick = SC.ContainsItem("Process.DelayAfterWaferPickFromLL") ? SC.GetValue<double>("Process.DelayAfterWaferPickFromLL") : 14;
                        a.WaferID = WaferManager.Instance.GetWaferID(source, i);
                        moves.Add(a);

                        LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Plans a same-slot transfer from source to target through LoadSameSlot, with no
        /// pass-through buffers. The builder's result is not checked. LoadSameSlot returns true on
        /// every path, so this method returns CheckMoves' true even when no move was found. Like
        /// the other cycle builders, it leaves existing TaskLoadPort entries in place.
        /// </summary>
        public bool CreateCycleTransferTask(ModuleName source, ModuleName target)
        {
            moves.Clear();
            LoadSameSlot(source, target, ref moves);
            checks = new List<Move>(moves.ToArray());
            return CheckMoves();
        }

        /// <summary>
        /// Same as above, but PassThroughCycle routes load-port wafers through the buffers flagged
        /// in option. Its result is likewise not checked, and it is true on every path.
        /// </summary>
        public bool CreateCycleTransferTask(ModuleName source, ModuleName target, MoveOption option)
        {
            moves.Clear();
            PassThroughCycle(source, target, option, ref moves);
            checks = new List<Move>(moves.ToArray());
            return CheckMoves();
        }

        /// <summary>
        /// Decides which slots of source go to which slots of dest, based on
        /// LoadPort.LoadPort2Pitch. With that item missing or at 10, it handles load port to load
        /// port (same slot), buffer to anything, and anything to buffer, packing into the first six
        /// buffer slots; any other pairing yields no moves. With another pitch, it uses rules for
        /// LoadPort2 as source and for every other source, based on occupied neighbouring slots.
        /// Occupancy comes from WaferManager at planning time and is not updated as moves are
        /// added.
        /// </summary>
        private bool LoadSameSlot(ModuleName source, ModuleName dest, ref List<Move> moves)
        {
            // Same process-option set as the aligner cycle, built from the same configuration
            // items. No route bits are included because this builder moves wafers directly between
            // the two stations.
            int option = 0;
            if (SC.ContainsItem("Process.CycleEnableAlign") && SC.GetValue<bool>("Process.CycleEnableAlign"))
            {
                option |= (int)MoveOption.NotchAlgin;
            }
            if (SC.ContainsItem("Process.CycleEnableLaserMarker1") && SC.GetValue<bool>("Process.CycleEnableLaserMarker1"))
            {
                option |= (int)MoveOption.LaserMarker;
            }
            if (SC.ContainsItem("Process.CycleEnableLaserMarker2") && SC.GetValue<bool>("Process.CycleEnableLaserMarker2"))
            {
                option |= (int)MoveOption.LaserMarker2;
            }

            if (SC.ContainsItem("Process.CycleEnableTurnOver") && SC.GetValue<bool>("Process.CycleEnableTurnOver"))
            {
                option |= (int)MoveOption.WaferTurnOver;
            }

            if (SC.ContainsItem("OcrReader.DefaultReader"))
                option |= SC.GetValue<int>("OcrReader.DefaultReader") == 1 ? (int)MoveOption.ReaderA : (int)MoveOption.ReaderB;

            // get source, dest slot infomation
            SCConfigItem pitch = SC.ContainsItem("LoadPort.LoadPort2Pitch") ? SC.GetConfigItem("LoadPort.LoadPort2Pitch") : null;
            if (pitch == null || pitch.IntValue == 10)
            {
                // Load port to load port keeps each wafer at its slot number. Slot i moves only
                // when source slot i holds a wafer and dest slot i is empty; otherwise that slot
                // is left out of the plan.
                if (ModuleHelper.IsLoadPort(source) && ModuleHelper.IsLoadPort(dest))
                {
                    // LoadPortA-->LoadPortB
                    for (int i = 0; i < 25; i++)
                    {
                        if (WaferManager.Instance.CheckHasWafer(source, i) && WaferManager.Instance.CheckNoWafer(dest, i))
                        {
                            Move a = new Move();
                            a.SourceStaion = (int)source;
                            a.SourceSlot = i;
                            a.DestStaion = (int)dest;
                            a.DestSlot = i;
                            a.option = option;
                            a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                            moves.Add(a);

                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                    }
                }
                else if (ModuleHelper.IsBuffer(source))
                {
                    // index walks the source buffer's slots while i walks dest slots. An empty
                    // source slot advances index, and the i-- cancels the loop step so i stays on
                    // the same dest slot. An occupied dest slot advances i but keeps index, so the
                    // same wafer tries the next dest slot.
                    int index = 0;
                    for (int i = 0; i < 25; i++)
                    {
                        // Stops once index passes 5, so at most source slots 0 to 5 are read. Each
                        // else branch raises index, so the i-- can hold the loop back at most six
                        // times and the loop always ends.
                        if (index > 5)
                        {
                            break;
                        }

                        // Example: buffer slots 0 and 2 hold wafers and dest is empty. At i=0,
                        // index=0 gives buffer:0 to dest:0. At i=1, index 1 is empty, so index
                        // becomes 2 and i stays 1; then buffer:2 goes to dest:1. Indexes 3 to 5
                        // are empty, and index 6 ends the loop.
                        if (WaferManager.Instance.CheckHasWafer(source, index))
                        {
                            if (WaferManager.Instance.CheckNoWafer(dest, i))
                            {
                                Move a = new Move();
                                a.SourceStaion = (int)source;
                                a.SourceSlot = index;
                                a.DestStaion = (int)dest;
                                a.DestSlot = i;
                                a.option = option;
                                a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                                moves.Add(a);

                                LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));

                                index++;
                            }
                        }
                        else
                        {
                            index++;
                            i--;
                        }
                    }
                }
                else if (ModuleHelper.IsBuffer(dest))
                {
                    // Mirror of the branch above. index walks the destination buffer's slots 0 to
                    // 5 looking for empty ones, and i walks source slots. An occupied buffer slot
                    // advances index and holds i; an empty source slot advances i and keeps the
                    // buffer slot for the next wafer.
                    int index = 0;
                    for (int i = 0; i < 25; i++)
                    {
                        if (index > 5)
                        {
                            break;
                        }

                        if (WaferManager.Instance.CheckNoWafer(dest, index))
                        {
                            if (WaferManager.Instance.CheckHasWafer(source, i))
                            {
                                Move a = new Move();
                                a.SourceStaion = (int)source;
                                a.SourceSlot = i;
                                a.DestStaion = (int)dest;
                                a.DestSlot = index;
                                a.option = option;
                                a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                                moves.Add(a);

                                LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));

                                index++;
                            }
                        }
                        else
                        {
                            index++;
                            i--;
                        }
                    }
                }
            }
            else
            {
                // When the item is present and false, slot 0 is kept out of the plan. When it is
                // absent, slot 0 is allowed in both branches below.
                SCConfigItem enableslot1 = SC.ContainsItem("LoadPort.EnableSlot1OnLP2") ? SC.GetConfigItem("LoadPort.EnableSlot1OnLP2") : null;
                if (source == ModuleName.LoadPort2)
                {
                    // prev is the last move added in this loop and starts as a blank Move. A wafer
                    // whose lower neighbour in source was accepted just before it passes the
                    // neighbour test below.
                    Move prev = new Move();
                    // Set when a wafer is held back. While set, every following occupied source
                    // slot is skipped too, until an empty source slot clears it, so a held-back
                    // wafer also holds back the whole run stacked directly above it.
                    bool barriLowSlot = false;
                    for (int i = 0; i < 25; i++)
                    {
                        if (barriLowSlot && !WaferManager.Instance.CheckHasWafer(source, i))
                            barriLowSlot = false;

                        if (WaferManager.Instance.CheckHasWafer(source, i) && WaferManager.Instance.CheckNoWafer(dest, i))
                        {
                            if (enableslot1 == null)
                            {
                                // A wafer at slot i above an occupied slot i-1 is held back unless
                                // the previous accepted move took exactly that lower wafer.
                                // Example with source slots 0, 1 and 2 full and only dest slot 1
                                // full: slot 0 moves, slot 1 is skipped because dest 1 is taken,
                                // and slot 2 is held back because prev came from slot 0, not slot
                                // 1.
                                if ((prev.SourceStaion != (int)source || prev.SourceSlot != (i - 1) || !moves.Contains(prev)) && i > 0 && !WaferManager.Instance.CheckNoWafer(source, i - 1))
                                {
                                    barriLowSlot = true;
                                    continue;
                                }
                            }
                            else
                            {
                                // With slot 0 disabled, a wafer in slot 0 is held back and,
                                // through the flag, so is every wafer directly above it up to the
                                // next empty source slot.
                                if (enableslot1.BoolValue == false && i == 0)
                                {
                                    barriLowSlot = true;
                                    continue;
                                }
                                else
                                {
                                    if ((prev.SourceStaion != (int)source || prev.SourceSlot != (i - 1) || !moves.Contains(prev)) && i > 0 && !WaferManager.Instance.CheckNoWafer(source, i - 1))
                                    {
                                        barriLowSlot = true;
                                        continue;
                                    }
                                }
                            }

                            if (barriLowSlot)
                                continue;
                            Move a = new Move();
                            a.SourceStaion = (int)source;
                            a.SourceSlot = i;
                            a.DestStaion = (int)dest;
                            a.DestSlot = i;
                            a.option = option;
                            a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                            moves.Add(a);

                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));

                            // Recording the accepted move lets the next slot see that its lower
                            // neighbour is already in the plan.
                            prev = a;
                        }
                    }
                }
                else
                {
                    // cassette to buffer & buffer to cassette
                    for (int i = 24; i >= 0; i--)
                    {
                        // Other sources are scanned from slot 24 down. A wafer moves to the same
                        // slot number only if dest is empty there, slot 0 is allowed, and dest
                        // slot i-1 is empty at planning time. Example: with dest slot 4 occupied,
                        // a wafer in source slot 5 is left out even if dest slot 5 is free.
                        if (WaferManager.Instance.CheckHasWafer(source, i) && WaferManager.Instance.CheckNoWafer(dest, i) &&
                            ((enableslot1 == null || enableslot1.BoolValue || i != 0) && !(i > 0 && WaferManager.Instance.CheckHasWafer(dest, i - 1))))
                        {
                            Move a = new Move();
                            a.SourceStaion = (int)source;
                            a.SourceSlot = i;
                            a.DestStaion = (int)dest;
                            a.DestSlot = i;
                            a.option = option;
                            a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                            moves.Add(a);

                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Same slot selection as LoadSameSlot, with one addition. In the load port to load port
        /// case, each wafer is routed through every buffer flagged in passThrough, in the fixed
        /// order VacuumBuffer1, 2, 3, 4, 7, 8, 9, 10, Buffer, LaserMarkBuffer1, 2, 3 and
        /// VacuumBuffer, before the last hop puts it into dest slot i. The buffer and other-pitch
        /// branches build direct moves only and ignore passThrough. Unlike LoadSameSlot, it never
        /// adds the WaferTurnOver option.
        /// </summary>
        private bool PassThroughCycle(ModuleName source, ModuleName dest, MoveOption passThrough, ref List<Move> moves)
        {
            int option = 0;
            if (SC.ContainsItem("Process.CycleEnableAlign") && SC.GetValue<bool>("Process.CycleEnableAlign"))
            {
                option |= (int)MoveOption.NotchAlgin;
            }
            if (SC.ContainsItem("Process.CycleEnableLaserMarker1") && SC.GetValue<bool>("Process.CycleEnableLaserMarker1"))
            {
                option |= (int)MoveOption.LaserMarker;
            }
            if (SC.ContainsItem("Process.CycleEnableLaserMarker2") && SC.GetValue<bool>("Process.CycleEnableLaserMarker2"))
            {
                option |= (int)MoveOption.LaserMarker2;
            }

            if (SC.ContainsItem("OcrReader.DefaultReader"))
                option |= SC.GetValue<int>("OcrReader.DefaultReader") == 1 ? (int)MoveOption.ReaderA : (int)MoveOption.ReaderB;

            // get source, dest slot infomation
            SCConfigItem pitch = SC.ContainsItem("LoadPort.LoadPort2Pitch") ? SC.GetConfigItem("LoadPort.LoadPort2Pitch") : null;
            if (pitch == null || pitch.IntValue == 10)
            {
                if (ModuleHelper.IsLoadPort(source) && ModuleHelper.IsLoadPort(dest))
                {
                    // LoadPortA-->LoadPortB
                    for (int i = 0; i < 25; i++)
                    {
                        if (WaferManager.Instance.CheckHasWafer(source, i) && WaferManager.Instance.CheckNoWafer(dest, i))
                        {
                            // Last buffer reached by this wafer, null while it is still in source.
                            // Each flagged block below starts from it and then replaces it.
                            ModuleName? target = null;

                            // Example: passThrough = VacuumBuffer2 | LaserMarkBuffer1 and a wafer
                            // in slot 7 with dest slot 7 empty give three moves: source:7 to
                            // VacuumBuffer2:0, VacuumBuffer2:0 to LaserMarkBuffer1:0, and
                            // LaserMarkBuffer1:0 to dest:7.
                            if ((passThrough & MoveOption.VacuumBuffer1) == MoveOption.VacuumBuffer1)
                            {
                                target = ModuleName.VacuumBuffer1;

                                Move l = new Move();
                                l.SourceStaion = (int)source;
                                l.SourceSlot = i;
                                l.DestStaion = (int)target;
                                l.DestSlot = 0;
                                l.option = option;
                                l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                moves.Add(l);

                                LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                            }

                            if ((passThrough & MoveOption.VacuumBuffer2) == MoveOption.VacuumBuffer2)
                            {
                                if (target.HasValue)
                                {
                                    Move l = new Move();
                                    l.SourceStaion = (int)target;
                                    l.SourceSlot = 0;
                                    target = ModuleName.VacuumBuffer2;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                                else
                                {
                                    Move l = new Move();
                                    target = ModuleName.VacuumBuffer2;
                                    l.SourceStaion = (int)source;
                                    l.SourceSlot = i;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                            }

                            if ((passThrough & MoveOption.VacuumBuffer3) == MoveOption.VacuumBuffer3)
                            {
                                if (target.HasValue)
                                {
                                    Move l = new Move();
                                    l.SourceStaion = (int)target;
                                    l.SourceSlot = 0;
                                    target = ModuleName.VacuumBuffer3;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                                else
                                {
                                    Move l = new Move();
                                    target = ModuleName.VacuumBuffer3;
                                    l.SourceStaion = (int)source;
                                    l.SourceSlot = i;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                            }

                            if ((passThrough & MoveOption.VacuumBuffer4) == MoveOption.VacuumBuffer4)
                            {
                                if (target.HasValue)
                                {
                                    Move l = new Move();
                                    l.SourceStaion = (int)target;
                                    l.SourceSlot = 0;
                                    target = ModuleName.VacuumBuffer4;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                                else
                                {
                                    Move l = new Move();
                                    target = ModuleName.VacuumBuffer4;
                                    l.SourceStaion = (int)source;
                                    l.SourceSlot = i;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                            }

                            if ((passThrough & MoveOption.VacuumBuffer7) == MoveOption.VacuumBuffer7)
                            {
                                if (target.HasValue)
                                {
                                    Move l = new Move();
                                    l.SourceStaion = (int)target;
                                    l.SourceSlot = 0;
                                    target = ModuleName.VacuumBuffer7;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                                else
                                {
                                    Move l = new Move();
                                    target = ModuleName.VacuumBuffer7;
                                    l.SourceStaion = (int)source;
                                    l.SourceSlot = i;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                            }

                            if ((passThrough & MoveOption.VacuumBuffer8) == MoveOption.VacuumBuffer8)
                            {
                                if (target.HasValue)
                                {
                                    Move l = new Move();
                                    l.SourceStaion = (int)target;
                                    l.SourceSlot = 0;
                                    target = ModuleName.VacuumBuffer8;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                                else
                                {
                                    Move l = new Move();
                                    target = ModuleName.VacuumBuffer8;
                                    l.SourceStaion = (int)source;
                                    l.SourceSlot = i;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                            }

                            if ((passThrough & MoveOption.VacuumBuffer9) == MoveOption.VacuumBuffer9)
                            {
                                if (target.HasValue)
                                {
                                    Move l = new Move();
                                    l.SourceStaion = (int)target;
                                    l.SourceSlot = 0;
                                    target = ModuleName.VacuumBuffer9;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                                else
                                {
                                    Move l = new Move();
                                    target = ModuleName.VacuumBuffer9;
                                    l.SourceStaion = (int)source;
                                    l.SourceSlot = i;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                            }

                            if ((passThrough & MoveOption.VacuumBuffer10) == MoveOption.VacuumBuffer10)
                            {
                                if (target.HasValue)
                                {
                                    Move l = new Move();
                                    l.SourceStaion = (int)target;
                                    l.SourceSlot = 0;
                                    target = ModuleName.VacuumBuffer10;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                                else
                                {
                                    Move l = new Move();
                                    target = ModuleName.VacuumBuffer10;
                                    l.SourceStaion = (int)source;
                                    l.SourceSlot = i;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                            }

                            if ((passThrough & MoveOption.Buffer) == MoveOption.Buffer)
                            {
                                if (target.HasValue)
                                {
                                    Move l = new Move();
                                    l.SourceStaion = (int)target;
                                    l.SourceSlot = 0;
                                    target = ModuleName.Buffer;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                                else
                                {
                                    Move l = new Move();
                                    target = ModuleName.Buffer;
                                    l.SourceStaion = (int)source;
                                    l.SourceSlot = i;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                            }

                            if ((passThrough & MoveOption.LaserMarkBuffer1) == MoveOption.LaserMarkBuffer1)
                            {
                                if (target.HasValue)
                                {
                                    Move l = new Move();
                                    l.SourceStaion = (int)target;
                                    l.SourceSlot = 0;
                                    target = ModuleName.LaserMarkBuffer1;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                                else
                                {
                                    Move l = new Move();
                                    target = ModuleName.LaserMarkBuffer1;
                                    l.SourceStaion = (int)source;
                                    l.SourceSlot = i;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                            }

                            if ((passThrough & MoveOption.LaserMarkBuffer2) == MoveOption.LaserMarkBuffer2)
                            {
                                if (target.HasValue)
                                {
                                    Move l = new Move();
                                    l.SourceStaion = (int)target;
                                    l.SourceSlot = 0;
                                    target = ModuleName.LaserMarkBuffer2;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                                else
                                {
                                    Move l = new Move();
                                    target = ModuleName.LaserMarkBuffer2;
                                    l.SourceStaion = (int)source;
                                    l.SourceSlot = i;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                            }

                            if ((passThrough & MoveOption.LaserMarkBuffer3) == MoveOption.LaserMarkBuffer3)
                            {
                                if (target.HasValue)
                                {
                                    Move l = new Move();
                                    l.SourceStaion = (int)target;
                                    l.SourceSlot = 0;
                                    target = ModuleName.LaserMarkBuffer3;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                                else
                                {
                                    Move l = new Move();
                                    target = ModuleName.LaserMarkBuffer3;
                                    l.SourceStaion = (int)source;
                                    l.SourceSlot = i;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                            }

                            if ((passThrough & MoveOption.VacuumBuffer) == MoveOption.VacuumBuffer)
                            {
                                if (target.HasValue)
                                {
                                    Move l = new Move();
                                    l.SourceStaion = (int)target;
                                    l.SourceSlot = 0;
                                    target = ModuleName.VacuumBuffer;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                                else
                                {
                                    Move l = new Move();
                                    target = ModuleName.VacuumBuffer;
                                    l.SourceStaion = (int)source;
                                    l.SourceSlot = i;
                                    l.DestStaion = (int)target;
                                    l.DestSlot = 0;
                                    l.option = option;
                                    l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                    moves.Add(l);

                                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                                }
                            }

                            // target equals dest only when dest is itself the last flagged buffer.
                            // In that case, as with no flags, a direct move from source slot i to
                            // dest slot i is added.
                            if (target == null || target == dest) // not pass through
                            {
                                Move l = new Move();
                                l.SourceStaion = (int)source;
                                l.SourceSlot = i;
                                l.DestStaion = (int)dest;
                                l.DestSlot = i;
                                l.option = option;
                                l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                moves.Add(l);

                                LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                            }
                            else // pass through to same slot in dest station
                            {
                                // Final hop from slot 0 of the last buffer into the wafer's own
                                // slot number in dest, so slot order is kept across the two load
                                // ports.
                                Move l = new Move();
                                l.SourceStaion = (int)target;
                                l.SourceSlot = 0;
                                l.DestStaion = (int)dest;
                                l.DestSlot = i;
                                l.option = option;
                                l.WaferID = WaferManager.Instance.GetWaferID((ModuleName)l.SourceStaion, l.SourceSlot);
                                moves.Add(l);

                                LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)l.SourceStaion).ToString(), l.SourceSlot, ((ModuleName)l.DestStaion).ToString(), l.DestSlot));
                            }
                        }
                    }
                }
                else if (ModuleHelper.IsBuffer(source))
                {
                    // Buffer source: the same packing as in LoadSameSlot, reading at most source
                    // slots 0 to 5 and skipping occupied dest slots; no buffer route is added.
                    int index = 0;
                    for (int i = 0; i < 25; i++)
                    {
                        if (index > 5)
                        {
                            break;
                        }

                        if (WaferManager.Instance.CheckHasWafer(source, index))
                        {
                            if (WaferManager.Instance.CheckNoWafer(dest, i))
                            {
                                Move a = new Move();
                                a.SourceStaion = (int)source;
                                a.SourceSlot = index;
                                a.DestStaion = (int)dest;
                                a.DestSlot = i;
                                a.option = option;
                                a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                                moves.Add(a);

                                LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));

                                index++;
                            }
                        }
                        else
                        {
                            index++;
                            i--;
                        }
                    }
                }
                else if (ModuleHelper.IsBuffer(dest))
                {
                    // Buffer destination: fills empty buffer slots 0 to 5 in order from occupied
                    // source slots, again without a route.
                    int index = 0;
                    for (int i = 0; i < 25; i++)
                    {
                        if (index > 5)
                        {
                            break;
                        }

                        if (WaferManager.Instance.CheckNoWafer(dest, index))
                        {
                            if (WaferManager.Instance.CheckHasWafer(source, i))
                            {
                                Move a = new Move();
                                a.SourceStaion = (int)source;
                                a.SourceSlot = i;
                                a.DestStaion = (int)dest;
                                a.DestSlot = index;
                                a.option = option;
                                a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                                moves.Add(a);

                                LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));

                                index++;
                            }
                        }
                        else
                        {
                            index++;
                            i--;
                        }
                    }
                }
            }
            else
            { 
                // The LoadPort2 rule in this other-pitch branch differs from LoadSameSlot. A wafer
                // is held back when the destination slot below it, i-1, is occupied at planning
                // time, instead of when its source neighbour was not accepted first. There is no
                // prev tracking here.
                SCConfigItem enableslot1 = SC.ContainsItem("LoadPort.EnableSlot1OnLP2") ? SC.GetConfigItem("LoadPort.EnableSlot1OnLP2") : null;
                if (source == ModuleName.LoadPort2)
                {
                    bool barriLowSlot = false;
                    for (int i = 0; i < 25; i++)
                    {
                        // Same run blocking as in LoadSameSlot: once a wafer is held back,
                        // occupied source slots above it are skipped until an empty source slot
                        // resets the flag.
                        if (barriLowSlot && !WaferManager.Instance.CheckHasWafer(source, i))
                            barriLowSlot = false;

                        if (WaferManager.Instance.CheckHasWafer(source, i) && WaferManager.Instance.CheckNoWafer(dest, i))
                        {
                            if (enableslot1 == null)
                            {
                                // Example: dest slot 2 occupied and source slots 2 and 3 full.
                                // Slot 2 is skipped because dest 2 is taken. Slot 3 is held back
                                // because dest 2, its lower neighbour, is occupied, and that sets
                                // the flag for any wafers above.
                                if ((i > 0 && !WaferManager.Instance.CheckNoWafer(dest, i - 1)))
                                {
                                    barriLowSlot = true;
                                    continue;
                                }
                            }
                            else
                            {
                                if (!enableslot1.BoolValue && i == 0)
                                {
                                    barriLowSlot = true;
                                    continue;
                                }
                                else
                                {
                                    if (i > 0 && !WaferManager.Instance.CheckNoWafer(dest, i - 1))
                                    {
                                        barriLowSlot = true;
                                        continue;
                                    }
                                }
                            }

                            if (barriLowSlot)
                                continue;
                            Move a = new Move();
                            a.SourceStaion = (int)source;
                            a.SourceSlot = i;
                            a.DestStaion = (int)dest;
                            a.DestSlot = i;
                            a.option = option;
                            a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                            moves.Add(a);

                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                    }
                }
                else
                {
                    // cassette to buffer & buffer to cassette
                    for (int i = 24; i >= 0; i--)
                    {
                        // Same descending scan and neighbour rule as the matching branch in
                        // LoadSameSlot.
                        if (WaferManager.Instance.CheckHasWafer(source, i) && WaferManager.Instance.CheckNoWafer(dest, i) &&
                            ((enableslot1 == null || enableslot1.BoolValue || i != 0) && !(i > 0 && WaferManager.Instance.CheckHasWafer(dest, i - 1))))
                        {
                            Move a = new Move();
                            a.SourceStaion = (int)source;
                            a.SourceSlot = i;
                            a.DestStaion = (int)dest;
                            a.DestSlot = i;
                            a.option = option;
                            a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                            moves.Add(a);

                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks that each move in the snapshot ended with its recorded wafer ID at its
        /// destination. Every failure is logged, and the result is false if any one failed. Chained
        /// moves carry the cassette wafer's ID read when the plan was built.
        /// </summary>
        public bool CheckResult()
        {
            // ret starts true and is only ever cleared, so an empty snapshot, such as one taken
            // before any plan was built, returns true.
            bool ret = true;
            foreach (Move move in checks)
            {
                string str = WaferManager.Instance.GetWaferID((ModuleName)move.DestStaion, move.DestSlot);
                // String == compares contents, so a match needs the same text; two null values
                // also compare equal.
                if (str == move.WaferID)
                {
                    LOG.Info(string.Format("Transfer Task Ok. {0}:{1} ---> {2}:{3}.", ((ModuleName)move.SourceStaion).ToString(), move.SourceSlot, ((ModuleName)move.DestStaion).ToString(), move.DestSlot));
                }
                else
                {
                    LOG.Info(string.Format("Transfer Task Failed. {0}:{1} ---> {2}:{3}.", ((ModuleName)move.SourceStaion).ToString(), move.SourceSlot, ((ModuleName)move.DestStaion).ToString(), move.DestSlot));
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads a plan from a text file, one move per line as comma-separated integers: source
        /// station, source slot, dest station, dest slot and option; fields after the fifth are
        /// ignored. The wafer ID is read at the source location when each line is parsed. Any
        /// exception, including a missing file, a short line or a non-numeric field, is logged as a
        /// warning and returns false, with the list holding the lines parsed before the failure.
        /// </summary>
        public bool LoadSence(string file, ref List<Move> moves)
        {
            try
            {
                // The list is emptied before reading, so it only ever holds lines from this file,
                // never from an earlier call.
                moves.Clear();
                string strLine;
                using (StreamReader sr = new StreamReader(file))
                {
                    while ((strLine = sr.ReadLine()) != null)
                    {
                        string[] values = strLine.Split(',');
                        Move t = new Move();
                        // int.Parse throws on blank or non-numeric text, and values[4] throws when
                        // a line has fewer than five fields; both end in the catch below.
                        t.SourceStaion = int.Parse(values[0]);
                        t.SourceSlot = int.Parse(values[1]);
                        t.DestStaion = int.Parse(values[2]);
                        t.DestSlot = int.Parse(values[3]);
                        t.option = int.Parse(values[4]);
                        t.WaferID = WaferManager.Instance.GetWaferID((ModuleName)t.SourceStaion, t.SourceSlot);
                        moves.Add(t);
                    }
                }
            }
            catch (Exception ex)
            {
                // The warning names the file and the exception message, and the exception is not
                // rethrown.
                LOG.Warning(string.Format("读取文件失败:{0},{1}", file, ex.Message));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Validates the requested transfers and turns each one into a Move. A duplicate wafer-ID
        /// check and a duplicate-destination check run over the whole array before anything is
        /// added. The per-entry lookup then stops at the first wafer ID that WaferManager finds
        /// zero times or more than once, leaving the earlier entries in dest. Every failure posts a
        /// DefaultAlarm event under the System module name and returns false.
        /// </summary>
        public bool Convert(TransferInfo[] Source, ref List<Move> dest)
        {
            dest.Clear();
            // Entries are grouped by WaferID; any ID used twice, including two null IDs, fails as
            // a duplicated source.
            bool hasError = Source.GroupBy(x => x.WaferID).Any(g => g.Count() > 1);
            if (hasError)
            {
                EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultAlarm, "Check transfer task failed:duplicated source");
                return false; 
            }

            // Grouping by the anonymous Station and Slot pair compares both values, so two entries
            // aimed at one slot fail while different slots of one station pass.
            hasError = Source.GroupBy(x => new { Station = x.Station, Slot = x.Slot }).Any(g => g.Count() > 1);
            if (hasError)
            {
                EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultAlarm, "Check transfer task failed:duplicated destination");
                return false; 
            }

            foreach (TransferInfo task in Source)
            {
                // The source is found by looking the wafer up by ID, so the caller names only the
                // wafer and its destination.
                WaferInfo[] state = WaferManager.Instance.GetWafer(task.WaferID);
                // Zero matches means no tracked wafer has this ID; more than one means the ID is
                // ambiguous, so no single source slot can be chosen.
                if (state.Length == 0)
                {
                    EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultAlarm, "Check transfer task failed:wafer id not exist");
                    return false; 
                }
                if (state.Length > 1)
                {
                    EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultAlarm, "Check transfer task failed:wafer id duplicated in the system");
                    return false; 
                }
                Move m = new Move();
                m.WaferID = task.WaferID;
                m.SourceStaion = state[0].Station;
                m.SourceSlot = state[0].Slot;
                m.DestStaion = (int)task.Station;
                m.DestSlot = task.Slot;
                m.option = (int)task.Option;
                m.Angle = task.Angle;
                // WaferID is overwritten with the ID read back at the located source slot, so the
                // stored ID is what the tracker reports there rather than the caller's string.
                m.WaferID = WaferManager.Instance.GetWaferID((ModuleName)m.SourceStaion, m.SourceSlot);
                m.VerifyAny = task.VerifyAny;
                m.VerifyLaserMaker = task.VerifyLaserMaker;
                m.LaserMaker = task.LaserMaker;
                m.VerifyT7Code = task.VerifyT7Code;
                m.T7Code = task.T7Code;

                dest.Add(m);
            }
            return true;
        }
        /// <summary>
        /// Logs each move and gathers the distinct source and destination stations into
        /// TaskLoadPort, in first-seen order. It accepts any plan, including an empty one, and
        /// returns true on every path, so the Create methods' results reflect only the builder
        /// step.
        /// </summary>
        private bool CheckMoves()
        {
            foreach (Move move in moves)
            {
                LOG.Info(string.Format("Transfer Task. {0}:{1} ---> {2}:{3}.", ((ModuleName)move.SourceStaion).ToString(), move.SourceSlot, ((ModuleName)move.DestStaion).ToString(), move.DestSlot));
                if (!TaskLoadPort.Contains((ModuleName)move.SourceStaion)) TaskLoadPort.Add((ModuleName)move.SourceStaion);
                if (!TaskLoadPort.Contains((ModuleName)move.DestStaion)) TaskLoadPort.Add((ModuleName)move.DestStaion);
            }
            return true;
        }

        /// <summary>
        /// Draws four bytes from the cryptographic generator and reads them as one Int32, so the
        /// seed can be any int, negative values included.
        /// </summary>
        private int GetRandomSeed()
        {
            byte[] bytes = new byte[4];
            System.Security.Cryptography.RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            rng.GetBytes(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Returns a shuffled copy of arr and leaves arr unchanged. Working from the last position
        /// down, it picks a random remaining value for position i-1 and removes it from the pool.
        /// Example with {0,1,2}: at i=3 it picks from three values, at i=2 from the two left, and
        /// at i=1 it takes the last, so each value appears once.
        /// </summary>
        private int[] RandArray(int[] arr)
        {
            int[] ret = new int[arr.Length];//待返回的数组
            Random rd = new Random();
            List<int> list = new List<int>();//存储数据源
            foreach (var item in arr)
            {
                list.Add(item);
            }
            for (int i = arr.Length; i > 0; i--)
            {
                int index = rd.Next(0, i);
                ret[i - 1] = list[index];
                // Remove takes the first element equal to the picked value. With distinct inputs
                // that is the picked element itself; with repeats it is an equal one. Either way
                // the result holds the same values as the input.
                list.Remove(list[index]);
            }
            return ret;
        }

        /// <summary>
        /// Builds a shuffle within one load port. Slots 0 to 23 are paired with a random
        /// permutation of the same numbers, and each occupied source slot gets a move to its paired
        /// slot on the same port with the NotchAlgin option. bLoadportA picks LoadPort1, otherwise
        /// LoadPort2. Slot 24 is not in the array, so a wafer there gets no move.
        /// </summary>
        private bool LoadSortedSence(bool bLoadportA, ref List<Move> moves)
        {
            ModuleName port = ModuleName.LoadPort1;
            if (!bLoadportA)
                port = ModuleName.LoadPort2;

            int[] arrSrc = new int[24];
            for (int i = 0; i < arrSrc.Length; i++)
            {
                arrSrc[i] = i;
            }
            int[] arrDesc = RandArray(arrSrc);

            for (int i = 0; i < arrSrc.Length; i++)
            {
                if (WaferManager.Instance.CheckHasWafer(port, arrSrc[i]))
                {
                    Move a = new Move();
                    a.SourceStaion = (int)port;
                    a.SourceSlot = arrSrc[i];
                    a.DestStaion = (int)port;
                    a.DestSlot = arrDesc[i];
                    a.option = (int)MoveOption.NotchAlgin;
                    a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                    moves.Add(a);

                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                }
            }
            return true;
        }

        /// <summary>
        /// Like the sorted scene, but each wafer's destination port is drawn at random between
        /// LoadPort1 and LoadPort2. The destination slot comes from the shared permutation, so no
        /// two wafers get the same slot number.
        /// </summary>
        private bool LoadOneToMultiSence(bool bLoadportA, ref List<Move> moves)
        {
            int[] arrSrc = new int[24];
            for (int i = 0; i < arrSrc.Length; i++)
            {
                arrSrc[i] = i;
            }
            int[] arrDesc = RandArray(arrSrc);
            for (int i = 0; i < arrSrc.Length; i++)
            {
                ModuleName port;
                if (bLoadportA)
                    port = ModuleName.LoadPort1;
                else
                    port = ModuleName.LoadPort2;                

                if (WaferManager.Instance.CheckHasWafer(port, arrSrc[i]))
                {
                    Move a = new Move();
                    a.SourceStaion = (int)port;
                    a.SourceSlot = arrSrc[i];
                    // Each occupied slot gets its own generator seeded from GetRandomSeed, and the
                    // thread then sleeps 100 ms. With all 24 scanned slots full, planning blocks
                    // for about 2.4 seconds.
                    Random ran = new Random(GetRandomSeed());
                    System.Threading.Thread.Sleep(100);
                    // An even draw sends the wafer to LoadPort1 and an odd one to LoadPort2.
                    if (ran.Next() % 2 == 0)
                    {
                        a.DestStaion = (int)ModuleName.LoadPort1;
                    }
                    else
                    {
                        a.DestStaion = (int)ModuleName.LoadPort2;
                    }
                    a.DestSlot = arrDesc[i];
                    a.option = (int)MoveOption.NotchAlgin;
                    a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                    moves.Add(a);

                    LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                }
            }

            return true;
        }

        /// <summary>
        /// Packs the wafers of one port into the free slots of the other, in slot order. bLoadportA
        /// true moves LoadPort1 to LoadPort2; otherwise LoadPort2 moves to LoadPort1. Every move
        /// carries the NotchAlgin option.
        /// </summary>
        private bool LoadMultiToOneSence(bool bLoadportA, ref List<Move> moves)
        {
            ModuleName srcPort, destPort;
            srcPort = ModuleName.LoadPort2;
            destPort = ModuleName.LoadPort1;
            if (bLoadportA)
            {
                srcPort = ModuleName.LoadPort1;
                destPort = ModuleName.LoadPort2;
            }

            // nDestSeed is the first destination slot not yet considered, so each free slot is
            // given out at most once. Example: source wafers at 2 and 5, destination slot 0 free,
            // 1 full, 2 free: wafer 2 goes to 0 and wafer 5 to 2. When no free slot remains, later
            // wafers get no move.
            int nDestSeed = 0;       
            for (int i = 0; i < 25; i++)
            {
                if (WaferManager.Instance.CheckHasWafer(srcPort, i))
                {
                    for (int j = nDestSeed; j < 25; j++)
                    {
                        if (WaferManager.Instance.CheckNoWafer(destPort,j))
                        {
                            Move a = new Move();
                            a.SourceStaion = (int)srcPort;
                            a.SourceSlot = i;
                            a.DestStaion = (int)destPort;
                            a.DestSlot = j;
                            a.option = (int)MoveOption.NotchAlgin;
                            a.WaferID = WaferManager.Instance.GetWaferID((ModuleName)a.SourceStaion, a.SourceSlot);
                            moves.Add(a);
                            // Advancing past the chosen slot keeps the next wafer out of it, since
                            // planned moves do not change the occupancy WaferManager reports.
                            nDestSeed = j + 1;
                            LOG.Info(string.Format("Wafer Moved.{0},{1:D2} --->{2}{3:D2}", ((ModuleName)a.SourceStaion).ToString(), a.SourceSlot, ((ModuleName)a.DestStaion).ToString(), a.DestSlot));
                            break;
                        }
                    }                    
                }
            }

            return true;
        }

    }
}
