/*
 * Runs a list of wafer move tasks on a two-blade robot as a queue of pick and place routines that
 * a caller drives by polling. Start marks each source wafer as in process, queues the tasks, plans
 * the first batch and starts its first step. Each Monitor call then advances the running routine
 * and, once it is done, starts the next queued step or plans the next batch. Planning takes up to
 * two tasks at a time: a pair whose sources and destinations both sit in consecutive slots becomes
 * a two-blade transfer. Otherwise one task moves with whichever blade is empty, and the preferred
 * blade alternates between calls. A routine failure or two loaded blades raises OnMoveError and
 * ends the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

using Aitex.Sorter.RT.Module;
using Aitex.Sorter.Common;
using Aitex.Core.RT.Routine;
using Aitex.Core.Common;
using Aitex.Core.Util;
using Aitex.Core.RT.IOCore;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.Log;

using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.Berths;
using MECF.Framework.RT.EquipmentLibrary.LoadPorts;
using MECF.Framework.RT.EquipmentLibrary.Robots;

using EFEM.RT.Routines;
using EFEM.RT.Recovery;
using MECF.Framework.Common.SubstrateTrackings;

namespace EFEM.RT.Modules
{
    public class DualArmMoveManager : IMoveManager
    {
        /// <summary>
        /// Number of tasks newTask looks ahead at; a batch covers at most this many tasks, one per
        /// blade.
        /// </summary>
        private const int MaxBlades = 2;
        /// <summary>
        /// Width of the slot window, counted from a task's source and destination slot, that
        /// CanUsedBlade2, the _CanUsedBlade2 overloads and CheckEmptySlot inspect.
        /// </summary>
        private const int DPMaxSlot = 4;

        /// <summary>
        /// Set by Pause and cleared by Resume, Stop and Start. Monitor reads it only after the
        /// running step is done, so a step in progress always runs to its end.
        /// </summary>
        private bool _pause;

        /// <summary>
        /// Tasks not yet planned. newTask dequeues tasks as soon as it turns them into steps, so a
        /// task leaves this queue before its robot motion finishes.
        /// </summary>
        private Queue<MoveTask> tasks = new Queue<MoveTask>();
        private Queue<MoveTask> curtasks = new Queue<MoveTask>();

        /// <summary>
        /// Routines planned for the current batch, run in order; curStep is the one being
        /// monitored, and is null when no step is active.
        /// </summary>
        private Queue<IRoutine> steps = new Queue<IRoutine>();
        private IRoutine curStep = null;

        /// <summary>
        /// Read once at construction from the device definition; a missing value counts as false.
        /// </summary>
        private readonly bool _isInterferencePrevent = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("InterferencePrevent") ?? false;

        /// <summary>
        /// Each routine instance reads its Source/Station, Slot and Blade when it runs, so one
        /// instance can stand in the steps queue only once per batch. A dual transfer therefore
        /// uses the 1 and 2 instances for its two picks and two places.
        /// </summary>
        private Routines.IEfemPickRoutine pickRoutine1 = null;
        private Routines.IEfemPlaceRoutine placeRoutine1 = null;

        private Routines.IEfemPickRoutine pickRoutine2 = null;
        private Routines.IEfemPlaceRoutine placeRoutine2 = null;

        private SwapRoutine swaproutine1 = null;

        /// <summary>
        /// Raised by NotifyError with the module name and message; with no subscriber the error
        /// goes nowhere.
        /// </summary>
        public event Action<MoveErrorArgument> OnMoveError;

        public int TaskCount { get { return tasks.Count; } }

        public bool IsPaused { get { return _pause; } }

        private int lastTaskCount = 0;
        /// <summary>
        /// Returns how many tasks left the queue since the previous read and resets the baseline.
        /// Example: Start with 5 tasks sets the baseline to 5; if the first batch is a dual pair
        /// the queue holds 3, so the first read returns 2 and an immediate second read returns 0.
        /// Tasks leave at planning time, so the count runs ahead of finished motions.
        /// </summary>
        public int WaferCompleted
        {
            get
            {
                var count = tasks.Count;
                var leftWaferCount = lastTaskCount - count;
               
                lastTaskCount = count;
                return leftWaferCount;
            }
        }
        /// <summary>
        /// Its parity selects which blade newTask tries first for a single transfer: even prefers
        /// Blade1, odd prefers Blade2.
        /// </summary>
        private int handChangeCount = 0;

        /// <summary>
        /// Both routine pairs and the swap routine are built and initialized once here and reused
        /// by every batch.
        /// </summary>
        public DualArmMoveManager()
        {
            pickRoutine1 = new PickRoutine("System", "Pick");
            pickRoutine1.Initalize();
            placeRoutine1 = new PlaceRoutine("System", "Place");
            placeRoutine1.Initalize();

            pickRoutine2 = new PickRoutine("System", "Pick");
            pickRoutine2.Initalize();
            placeRoutine2 = new PlaceRoutine("System", "Place");
            placeRoutine2.Initalize();

            swaproutine1 = new SwapRoutine("System", "Swap");
            swaproutine1.Initalize();
        }

        public bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// Nothing stops here; Monitor holds off starting the next step while the flag is set.
        /// </summary>
        public bool Pause()
        {
            _pause = true;

            return true;
        }

        public bool Resume()
        {
            _pause = false;

            return true;
        }

        /// <summary>
        /// Only unplanned tasks are dropped. Steps already queued and the current step remain, so
        /// Monitor keeps running them until the steps queue is empty.
        /// </summary>
        public bool Stop()
        {
            tasks.Clear();
            _pause = false;

            return true;
        }

        /// <summary>
        /// Order matters: the wafer status and ID are taken from each source slot before any step
        /// moves the wafer. Returns false if the first batch cannot be planned or its first step
        /// fails to start.
        /// </summary>
        public bool Start(List<MoveTask> tasks)
        {
            _pause = false;

            //set wafer status to in process automatically when the wafer is started to process
            foreach (var task in tasks)
            {
                Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(task.SourceStaion, task.SourceSlot, EnumWaferProcessStatus.INPROCESS);

                //update wafer id 
                task.WaferID = Singleton<WaferManager>.Instance.GetWaferID(task.SourceStaion, task.SourceSlot);
            }

            // The parameter shadows the field, so this.tasks is the queue and plain tasks is the
            // caller's list, whose MoveTask objects were just given their wafer IDs in place.
            this.tasks.Clear();
            for (int i = 0; i < tasks.Count; i++)
                this.tasks.Enqueue(tasks[i]);

            // newTask dequeues the first one or two tasks and fills steps. With an empty list it
            // returns true and leaves no step, so Start still succeeds with nothing running.
            if (!newTask()) return false;

            if (steps.Count > 0)
                curStep = steps.Dequeue();

            if (curStep != null)
            {
                var ret = curStep.Start();

                if (ret == Result.FAIL) return false;
            }

            // Here tasks is the caller's list, so the baseline is the full count before planning
            // removed anything; the first WaferCompleted read therefore includes the first batch.
            lastTaskCount = tasks.Count;
            return true;
        }

        /// <summary>
        /// Plans the next batch into steps from the head of the task queue and removes the planned
        /// tasks. Returns true with no steps when the queue is empty, and false, without dequeuing,
        /// when the blade chosen for a single transfer already holds a wafer. Wafers are marked
        /// Processed here, when their steps are queued, not when the robot finishes.
        /// </summary>
        private bool newTask()
        {
            MoveTask[] currentTasks = new MoveTask[MaxBlades];

            steps.Clear();
            curStep = null;

            if (tasks.Count == 0) return true;
            

            // Copies up to two head tasks without removing them; with one task left,
            // currentTasks[1] stays null.
            for (int i = 0; i < currentTasks.Length && i < tasks.Count; i++)
                currentTasks[i] = tasks.ElementAt(i);

            // A dual transfer needs both conditions: task2's source is the next slot after task1's
            // at the same station, and likewise for destinations. Example: source slots 3 and 4
            // going to destination slots 7 and 8 qualifies; destinations 7 and 9 do not, and the
            // pair goes single.
            if(currentTasks[1] != null && IsNeighbors(currentTasks[0], currentTasks[1], true) && IsNeighbors(currentTasks[0], currentTasks[1], false))
            {
                DPDP(currentTasks[0], currentTasks[1]);
               
                Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(currentTasks[0].SourceStaion, currentTasks[0].SourceSlot, EnumWaferProcessStatus.Processed);
                Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(currentTasks[1].SourceStaion, currentTasks[1].SourceSlot, EnumWaferProcessStatus.Processed);
                tasks.Dequeue();
                tasks.Dequeue();

                // Dual transfer logs slots one-based (slot + 1).
                LOG.Info(string.Format("Dual transfer step 1, wafer move from {0}{1:D2} to {2}{3:D2}.", currentTasks[0].SourceStaion.ToString(), currentTasks[0].SourceSlot + 1, currentTasks[0].DestStaion.ToString(), currentTasks[0].DestSlot + 1));
                LOG.Info(string.Format("Dual transfer step 2, wafer move from {0}{1:D2} to {2}{3:D2}.", currentTasks[1].SourceStaion.ToString(), currentTasks[1].SourceSlot + 1, currentTasks[1].DestStaion.ToString(), currentTasks[1].DestSlot + 1));
            }

            else
            {
                // Tries the preferred blade and falls back to the other if the preferred one holds
                // a wafer. Example: handChangeCount 3 (odd) prefers Blade2; if Blade2 is loaded
                // and Blade1 is empty, Blade1 is used.
                var hand = handChangeCount % 2 == 0 ? (Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.Robot, (int)Hand.Blade1) ? Hand.Blade1 : Hand.Blade2) : (Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.Robot, (int)Hand.Blade2) ? (Hand.Blade2) : Hand.Blade1);
      
                handChangeCount += 1;
                // Resets before the counter can overflow; the parity alternation continues from 0.
                if (handChangeCount == int.MaxValue)
                    handChangeCount = 0;
                // Reached only when both blades are loaded, since the fallback already chose the
                // other blade. The counter has already advanced, and the task stays queued.
                if (!Singleton<WaferManager>.Instance.CheckNoWafer(ModuleName.Robot, (int)hand))
                {
                    return false;
                }

                Move(currentTasks[0], hand);

                Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(currentTasks[0].SourceStaion, currentTasks[0].SourceSlot, EnumWaferProcessStatus.Processed);
                tasks.Dequeue();

                LOG.Info(string.Format("Single transfer wafer move from {0}{1:D2} to {2}{3:D2}.", currentTasks[0].SourceStaion.ToString(), currentTasks[0].SourceSlot, currentTasks[0].DestStaion.ToString(), currentTasks[0].DestSlot));
            }

            return true;
        }

        /// <summary>
        /// True when the destination differs from the source and already holds a wafer. A null task
        /// or a move onto its own slot gives false.
        /// </summary>
        private bool IsSwap(MoveTask task)
        {
            if (task == null) return false;
            if (task.DestStaion == task.SourceStaion && task.DestSlot == task.SourceSlot) return false;

            return Singleton<WaferManager>.Instance.CheckHasWafer(task.DestStaion, task.DestSlot);
        }

        /// <summary>
        /// With pick true this compares source station and slot, otherwise destination. task2's
        /// slot must be exactly one above task1's at the same station, so a pair in descending
        /// order is not neighbors.
        /// </summary>
        private bool IsNeighbors(MoveTask task1, MoveTask task2, bool pick)
        {
            if (pick)
            {
                return task1.SourceStaion == task2.SourceStaion && task1.SourceSlot + 1 == task2.SourceSlot;
            }

            return task1.DestStaion == task2.DestStaion && task1.DestSlot + 1 == task2.DestSlot;
        }

        /// <summary>
        /// A source of Robot means the wafer is already on a blade, so no pick is queued. A
        /// destination of Robot leaves the wafer there, so no place is queued.
        /// </summary>
        private void Move(MoveTask task, Hand hand)
        {
         
            if (task.SourceStaion != ModuleName.Robot)
            {
                pickRoutine1.Source = task.SourceStaion;
                pickRoutine1.Slot = task.SourceSlot;
                pickRoutine1.Blade = hand;

                steps.Enqueue(pickRoutine1);
            }
           
            if (task.DestStaion != ModuleName.Robot)
            {
                placeRoutine1.Station = task.DestStaion;
                placeRoutine1.Slot = task.DestSlot;
                placeRoutine1.Blade = hand;

                steps.Enqueue(placeRoutine1);
            }
        }

        /// <summary>
        /// Queues up to four steps in the order pick Blade1, pick Blade2, place Blade1, place
        /// Blade2, so both wafers are on the robot before either is placed. task1 always rides
        /// Blade1 and task2 Blade2.
        /// </summary>
        private void DPDP(MoveTask task1, MoveTask task2)
        {
            if (task1.SourceStaion != ModuleName.Robot)
            {
                pickRoutine1.Source = task1.SourceStaion;
                pickRoutine1.Slot = task1.SourceSlot;
                pickRoutine1.Blade = Hand.Blade1;

                steps.Enqueue(pickRoutine1);
            }

            if (task2.SourceStaion != ModuleName.Robot)
            {
                pickRoutine2.Source = task2.SourceStaion;
                pickRoutine2.Slot = task2.SourceSlot;
                pickRoutine2.Blade = Hand.Blade2;

                steps.Enqueue(pickRoutine2);
            }

            if (task1.DestStaion != ModuleName.Robot)
            {
                placeRoutine1.Station = task1.DestStaion;
                placeRoutine1.Slot = task1.DestSlot;
                placeRoutine1.Blade = Hand.Blade1;

                steps.Enqueue(placeRoutine1);
            }
            if (task2.DestStaion != ModuleName.Robot)
            {
                placeRoutine2.Station = task2.DestStaion;
                placeRoutine2.Slot = task2.DestSlot;
                placeRoutine2.Blade = Hand.Blade2;

                steps.Enqueue(placeRoutine2);
            }
        }

        /// <summary>
        /// Two picks on separate blades, followed by one place at task1's destination with
        /// Hand.SWAP; task2's destination is not used.
        /// </summary>
        private void DPSP(MoveTask task1, MoveTask task2)
        {
            if (task1.SourceStaion != ModuleName.Robot)
            {
                pickRoutine1.Source = task1.SourceStaion;
                pickRoutine1.Slot = task1.SourceSlot;
                pickRoutine1.Blade = Hand.Blade1;

                steps.Enqueue(pickRoutine1);
            }

            if (task2.SourceStaion != ModuleName.Robot)
            {
                pickRoutine2.Source = task2.SourceStaion;
                pickRoutine2.Slot = task2.SourceSlot;
                pickRoutine2.Blade = Hand.Blade2;

                steps.Enqueue(pickRoutine2);
            }
            if (task1.DestStaion != ModuleName.Robot)
            {
                placeRoutine1.Station = task1.DestStaion;
                placeRoutine1.Slot = task1.DestSlot;
                placeRoutine1.Blade = Hand.SWAP;

                steps.Enqueue(placeRoutine1);
            }
        }

        /// <summary>
        /// One pick at task1's source with Hand.SWAP, then separate places to task1's and task2's
        /// destinations with Blade1 and Blade2; task2's source is not used.
        /// </summary>
        private void SPDP(MoveTask task1, MoveTask task2)
        {
            if (task1.SourceStaion != ModuleName.Robot)
            {
                pickRoutine1.Source = task1.SourceStaion;
                pickRoutine1.Slot = task1.SourceSlot;
                pickRoutine1.Blade = Hand.SWAP;

                steps.Enqueue(pickRoutine1);
            }

            if (task1.DestStaion != ModuleName.Robot)
            {
                placeRoutine1.Station = task1.DestStaion;
                placeRoutine1.Slot = task1.DestSlot;
                placeRoutine1.Blade = Hand.Blade1;

                steps.Enqueue(placeRoutine1);
            }

            if (task2.DestStaion != ModuleName.Robot)
            {
                placeRoutine2.Station = task2.DestStaion;
                placeRoutine2.Slot = task2.DestSlot;
                placeRoutine2.Blade = Hand.Blade2;

                steps.Enqueue(placeRoutine2);
            }
        }

        /// <summary>
        /// Same shape as Move, but both the pick and the place use Hand.SWAP.
        /// </summary>
        private void SPSP(MoveTask task)
        {
            if (task.SourceStaion != ModuleName.Robot)
            {
                pickRoutine1.Source = task.SourceStaion;
                pickRoutine1.Slot = task.SourceSlot;
                pickRoutine1.Blade = Hand.SWAP;

                steps.Enqueue(pickRoutine1);
            }

            if (task.DestStaion != ModuleName.Robot)
            {
                placeRoutine1.Station = task.DestStaion;
                placeRoutine1.Slot = task.DestSlot;
                placeRoutine1.Blade = Hand.SWAP;

                steps.Enqueue(placeRoutine1);
            }
        }

        /// <summary>
        /// Accepts only four tasks whose sources and destinations both run in consecutive slots,
        /// with all four source slots holding a wafer and all four destination slots empty; it then
        /// reports 4 handled tasks. Stations are not compared. Example: source slots 10–13 to
        /// destination slots 2–5 qualifies if the slots are in that state.
        /// </summary>
        private bool CanUsedBlade2(MoveTask task1, MoveTask task2, MoveTask task3, MoveTask task4, out int handledTask)
        {
            handledTask = 0;

            // The four-slot window must end at slot 24 or lower: SourceSlot 21 gives 24 and
            // passes, 22 gives 25 and fails.
            if (task1 == null || task1.SourceSlot + DPMaxSlot - 1 > 24)
            {
                return false;
            }

            if (task1 != null&& task2 != null && task3 != null && task4 != null)
            { 
                if (task2.SourceSlot == task1.SourceSlot + 1 && task2.DestSlot == task1.DestSlot + 1 &&
                task3.SourceSlot == task2.SourceSlot + 1 && task3.DestSlot == task2.DestSlot + 1 &&
                task4.SourceSlot == task3.SourceSlot + 1 && task4.DestSlot == task3.DestSlot + 1)
                {
                    if (CheckEmptySlot(task1))
                    {
                        handledTask = 4;
                        return true;
                    } 
                }
            }

            return false;
        }

        /// <summary>
        /// Single-task window: offset 0 is the task's own wafer, so the three source slots above it
        /// must be empty and all four destination slots must be empty. On success one task is
        /// handled.
        /// </summary>
        private bool _CanUsedBlade2(MoveTask task1, out int handledTask)
        {
            handledTask = 0;
            // Marks which of the four offsets from task1's source slot belong to the batch; offset
            // 0 is task1 itself.
            bool[] existed = new bool[DPMaxSlot] { true, false, false, false };

            if (task1.SourceSlot + DPMaxSlot - 1 > 24)
            {
                return false;
            }

            if (CheckEmptySlot(task1, existed))
            {
                handledTask = 1;
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Includes task2 only if it lies within the four-slot window and keeps the same spacing at
        /// source and destination. Example: task1 5→10 and task2 7→12 share offset 2, so existed
        /// becomes {true,false,true,false}; source slots 6 and 8 and destination slots 10–13 must
        /// then be empty.
        /// </summary>
        private bool _CanUsedBlade2(MoveTask task1, MoveTask task2, out int handledTask)
        {
            handledTask = 0;
            bool[] existed = new bool[DPMaxSlot] { true, false, false, false };

            var diffSlots = task2.SourceSlot - task1.SourceSlot;
            // task2 is too far away for one window, so it is dropped and only task1 is considered.
            if (diffSlots >= DPMaxSlot)
            {
                return _CanUsedBlade2(task1, out handledTask);
            }

            if (task2.SourceSlot - task1.SourceSlot == task2.DestSlot - task1.DestSlot)
            {
                existed[task2.SourceSlot - task1.SourceSlot] = true;
                if (CheckEmptySlot(task1, existed))
                {
                    handledTask = 2;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Three-task form: if task3 lies outside the window it falls back to the two-task check.
        /// Otherwise task2 and task3 must each keep equal source and destination offsets from
        /// task1.
        /// </summary>
        private bool _CanUsedBlade2(MoveTask task1, MoveTask task2, MoveTask task3, out int handledTask)
        {
            handledTask = 0;
            bool[] existed = new bool[DPMaxSlot] { true, false, false, false };

            var diffSlots = task3.SourceSlot - task1.SourceSlot;
            if (diffSlots >= DPMaxSlot)
            {
                return _CanUsedBlade2(task1, task2, out handledTask);
            }

            if (task2.SourceSlot - task1.SourceSlot == task2.DestSlot - task1.DestSlot && task3.SourceSlot - task1.SourceSlot == task3.DestSlot - task1.DestSlot)
            {
                existed[task2.SourceSlot - task1.SourceSlot] = true;
                existed[task3.SourceSlot - task1.SourceSlot] = true;
                if (CheckEmptySlot(task1, existed))
                {
                    handledTask = 3;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Four-task form, falling back to three tasks when task4 is four or more slots past task1.
        /// With all four inside the window and matching offsets, every offset 0–3 is marked.
        /// </summary>
        private bool _CanUsedBlade2(MoveTask task1, MoveTask task2, MoveTask task3, MoveTask task4, out int handledTask)
        {
            handledTask = 0;
            bool[] existed = new bool[DPMaxSlot] { true, false, false, false };

            var diffSlots = task4.SourceSlot - task1.SourceSlot;
            if (diffSlots >= DPMaxSlot)
            {
                return _CanUsedBlade2(task1, task2, task3, out handledTask);
            }

            if (task2.SourceSlot - task1.SourceSlot == task2.DestSlot - task1.DestSlot && task3.SourceSlot - task1.SourceSlot == task3.DestSlot - task1.DestSlot && task4.SourceSlot - task1.SourceSlot == task4.DestSlot - task1.DestSlot)
            {
                existed[task2.SourceSlot - task1.SourceSlot] = true;
                existed[task3.SourceSlot - task1.SourceSlot] = true;
                existed[task4.SourceSlot - task1.SourceSlot] = true;
                if (CheckEmptySlot(task1, existed))
                {
                    handledTask = 4;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Bool form of the polling loop: true means the run has ended, by completion or by an
        /// error already reported through OnMoveError; false means keep polling. Otherwise it
        /// mirrors Monitor().
        /// </summary>
        public bool Monitor(object[] objs)
        {
            var ret = Result.RUN;

            if (tasks.Count == 0 && steps.Count == 0 && curStep == null) return true;

            // Polls the active routine; with no active routine, the branch below plans or starts
            // the next step.
            if (curStep != null) ret = curStep.Monitor();

            if (ret == Result.DONE || curStep == null)
            {
                // Pause holds the run between steps: the completed step stays as curStep and
                // nothing new starts.
                if (_pause) return false;

                if (steps.Count > 0)
                    curStep = steps.Dequeue();
                else
                {
                    // A refused batch yields no steps and is reported as an error.
                    if (!newTask())
                    {
                        NotifyError("Robot", "Robot blade not empty");
                        return true;
                    }

                    if (steps.Count > 0)
                        curStep = steps.Dequeue();
                    else
                        curStep = null;
                }

                if (curStep != null)
                {
                    ret = curStep.Start();

                    if (ret == Result.FAIL)
                    {
                        // When the next step fails to start, robot slots 0 through 4 are reset to
                        // NotProcess before the error is raised.
                        Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 0,EnumWaferProcessStatus.NotProcess);
                        Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 1, EnumWaferProcessStatus.NotProcess);
                        Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 2, EnumWaferProcessStatus.NotProcess);
                        Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 3, EnumWaferProcessStatus.NotProcess);
                        Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 4, EnumWaferProcessStatus.NotProcess);

                        
                        NotifyError("Robot", "Robot Error");
                        return true;
                    }
                }
                else
                {
                    // newTask found no tasks, so the run is complete.
                    return true;
                }

                return false;
            }
            else if (ret == Result.FAIL)
            {
                Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 0, EnumWaferProcessStatus.NotProcess);
                Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 1, EnumWaferProcessStatus.NotProcess);
                Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 2, EnumWaferProcessStatus.NotProcess);
                Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 3, EnumWaferProcessStatus.NotProcess);
                Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 4, EnumWaferProcessStatus.NotProcess);
                NotifyError("Robot", "Robot Error");
                return true;
            }

            return false;
        }
        /// <summary>
        /// Polling loop returning Result: DONE when all tasks and steps are finished, RUN while a
        /// step is active or the run is paused between steps, and FAIL after reporting an error.
        /// Each call advances at most one step: it polls the current routine and, once that is
        /// done, starts the next queued routine, planning a new batch when the steps queue is
        /// empty.
        /// </summary>
        public Result Monitor()
        {
            var ret = Result.RUN;

            if (tasks.Count == 0 && steps.Count == 0 && curStep == null) return Result.DONE;

            if (curStep != null) ret = curStep.Monitor();

            if (ret == Result.DONE || curStep == null)
            {
                if (_pause) return Result.RUN;

                if (steps.Count > 0)
                    curStep = steps.Dequeue();
                else
                {
                    // False here means both blades hold a wafer, so no single transfer can start.
                    if (!newTask())
                    {
                        NotifyError("Robot", "Robot blade not empty");
                        return Result.FAIL;
                    }

                    if (steps.Count > 0)
                        curStep = steps.Dequeue();
                    else
                        curStep = null;
                }

                if (curStep != null)
                {
                    ret = curStep.Start();

                    if (ret == Result.FAIL)
                    {
                        Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 0, EnumWaferProcessStatus.NotProcess);
                        Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 1, EnumWaferProcessStatus.NotProcess);
                        Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 2, EnumWaferProcessStatus.NotProcess);
                        Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 3, EnumWaferProcessStatus.NotProcess);
                        Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 4, EnumWaferProcessStatus.NotProcess);

                        NotifyError("Robot", "Robot Error");
                        return Result.FAIL;
                    }
                }
                else
                {
                    return Result.DONE;
                }

                return Result.RUN;
            }
            else if (ret == Result.FAIL)
            {
                // A routine that fails mid-run resets robot slots 0 through 4 to NotProcess,
                // reports the error and ends the run; the failed task has already left the task
                // queue.
                Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 0, EnumWaferProcessStatus.NotProcess);
                Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 1, EnumWaferProcessStatus.NotProcess);
                Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 2, EnumWaferProcessStatus.NotProcess);
                Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 3, EnumWaferProcessStatus.NotProcess);
                Singleton<WaferManager>.Instance.UpdateWaferProcessStatus(MECF.Framework.Common.Equipment.ModuleName.Robot, 4, EnumWaferProcessStatus.NotProcess);
                NotifyError("Robot", "Robot Error");
                return Result.FAIL;
            }

            return Result.RUN;
        }

        /// <summary>
        /// Strict window check used by CanUsedBlade2: each of the four source slots from
        /// task.SourceSlot must report WaferStatus.Exist, and each of the four destination slots
        /// from task.DestSlot must be empty. The first slot that fails returns false.
        /// </summary>
        private bool CheckEmptySlot(MoveTask task)
        {
            for (int i = 0; i < DPMaxSlot; i++)
            {
                if (!Singleton<WaferManager>.Instance.CheckWafer(task.SourceStaion, task.SourceSlot + i, WaferStatus.Exist)) return false;
                if (!Singleton<WaferManager>.Instance.CheckNoWafer(task.DestStaion, task.DestSlot + i)) return false;
            }

            return true;
        }

        /// <summary>
        /// Window check for the _CanUsedBlade2 overloads: source slots not marked in exist must be
        /// empty, marked ones are not examined, and all four destination slots must be empty.
        /// Example: exist {true,false,false,false} with source slot 3 requires source slots 4–6 to
        /// be empty.
        /// </summary>
        private bool CheckEmptySlot(MoveTask task, bool[] exist)
        {
            for (int i = 0; i < DPMaxSlot; i++)
            {
                if (!exist[i])
                {
                    if (!Singleton<WaferManager>.Instance.CheckNoWafer(task.SourceStaion, task.SourceSlot + i))
                            return false;
                }
                if (!Singleton<WaferManager>.Instance.CheckNoWafer(task.DestStaion, task.DestSlot + i))
                        return false;
            }

            return true;
        }

        /// <summary>
        /// Raises OnMoveError only if a handler is attached.
        /// </summary>
        private void NotifyError(string module, string message)
        {
            if (OnMoveError != null)
            {
                OnMoveError(new MoveErrorArgument(module, message));
            }
        }
    }
}
