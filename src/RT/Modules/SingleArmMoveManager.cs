/*
 * Runs a queue of wafer move tasks with one robot blade, one task at a time, taking each through a
 * pick, an optional aligner visit and a place while a caller keeps polling Monitor. Start checks
 * the list, marks the source wafers in process and makes the head of the list the current task.
 * Each Monitor call polls whichever routine is active. When the robot is idle, it asks NextRoutine
 * for the current task's next step. NextRoutine advances the task's Step before the routine it
 * returns has run, so Step names the work that follows the current routine. The current task stays
 * in the list until its MoveOver step removes it, and that removal is what TaskCount and
 * WaferCompleted count.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Aitex.Core.Common;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Routine;
using Aitex.Core.Util;

using EFEM.RT.Routines;

using MECF.Framework.Common.CommonData;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;

using Aitex.Sorter.Common;
using Aitex.Sorter.RT.Module;

namespace EFEM.RT.Modules
{
    public class SingleArmMoveManager : IMoveManager
    {
        /// <summary>
        /// Holds the running align routine, which runs apart from the robot; NextRoutine also waits
        /// for it to be null before picking from the aligner.
        /// </summary>
        private IRoutine _alignerRoutine;
        /// <summary>
        /// Holds the running pick or place routine; null means the robot is idle and Monitor may
        /// start the next step.
        /// </summary>
        private IRoutine _robotRoutine;
        /// <summary>
        /// Starts true, so nothing runs until Start or Resume clears it.
        /// </summary>
        private bool _pause = true;

        private readonly AlignRoutine alignRoutine;
        /// <summary>
        /// Task count at the last WaferCompleted read or at Start; it is the baseline for the
        /// completed-wafer delta.
        /// </summary>
        private int lastTaskCount;
        private readonly PickRoutine pickRoutine;
        private readonly PlaceRoutine placeRoutine;
        /// <summary>
        /// Start assigns the caller's list itself here, so the removals in NextRoutine change that
        /// same list object.
        /// </summary>
        private List<MoveTask> tasks = new List<MoveTask>();
        /// <summary>
        /// The current task, always taken from the head of the list.
        /// </summary>
        private MoveTask task1;

        /// <summary>
        /// Creates the three routines once; NextRoutine resets their parameters and reuses the same
        /// instances for every task.
        /// </summary>
        public SingleArmMoveManager()
        {
            pickRoutine = new PickRoutine("System", "PickWafer");
            pickRoutine.Initalize();
            placeRoutine = new PlaceRoutine("System", "PlaceWafer");
            placeRoutine.Initalize();
            alignRoutine = new AlignRoutine("System", "Alignment");
            alignRoutine.Initalize();
        }

        /// <summary>
        /// GetEmptyHand returns this blade for every pick, and the later steps reuse the blade
        /// stored on the task.
        /// </summary>
        public Hand Blade { get; set; }
        public event Action<MoveErrorArgument> OnMoveError;

        public int TaskCount
        {
            get
            {
                return tasks.Count;
            }
        }

        public bool IsPaused
        {
            get
            {
                return _pause;
            }
        }

        /// <summary>
        /// Getter with a side effect: it returns how many tasks finished since the previous read
        /// and resets the baseline. Example: baseline 5 and a list of 3 return 2, and an immediate
        /// second read returns 0.
        /// </summary>
        public int WaferCompleted
        {
            get
            {
                int count = tasks.Count;
                int delta = lastTaskCount - count;
                lastTaskCount = count;
                return delta;
            }
        }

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
        /// Drops the queued tasks but puts the current one back, so it runs to completion. Then it
        /// unpauses so Monitor keeps driving it.
        /// </summary>
        public bool Stop()
        {
            tasks.Clear();
            if (task1 != null) tasks.Add(task1);
            _pause = false;
            return true;
        }

        /// <summary>
        /// Expects a non-empty list, because tasks[0] throws on an empty one. The list and the
        /// pause flag are assigned before the swap check, so a false return leaves them in place.
        /// </summary>
        public bool Start(List<MoveTask> tasks)
        {
            _robotRoutine = null;
            _alignerRoutine = null;

            this.tasks = tasks;
            _pause = false;

            bool bRtn = true;
            // True when the run ends where it began. Example: the first task leaves station A and
            // the last task goes into A. Tasks into that final station then skip the swap check.
            // Only stations are compared, not slots.
            bool totool = tasks[0].SourceStaion == tasks[tasks.Count - 1].DestStaion;
            for (int i = 0; i < tasks.Count; i++)
            {
                if (tasks[i].DestStaion == tasks[tasks.Count - 1].DestStaion && totool) continue;
                // Every task is checked and each swap found is reported before the method fails.
                if (IsSwap(tasks[i]))
                {
                    var strErr = string.Format("single arm can't support swap operation. {0}:{1} ---> {2}:{3}.",
                        tasks[i].SourceStaion.ToString(), tasks[i].SourceSlot, tasks[i].DestStaion.ToString(), tasks[i].DestSlot);
                    EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultWarning, new object[] { strErr });
                    bRtn = false;
                }
            }

            if (!bRtn) return false;

            // Marks every source wafer in process and copies its wafer ID onto the task before any
            // motion.
            foreach (MoveTask task in tasks)
            {
                WaferManager.Instance.UpdateWaferProcessStatus(task.SourceStaion, task.SourceSlot, EnumWaferProcessStatus.INPROCESS);
                task.WaferID = WaferManager.Instance.GetWaferID(task.SourceStaion, task.SourceSlot);
            }

            newTask();

            if (task1 == null) return true;
            _robotRoutine = null;
            _alignerRoutine = null;

            // Baseline for WaferCompleted, set only when a current task exists.
            lastTaskCount = tasks.Count;
            return true;
        }

        /// <summary>
        /// Returns true when the work is finished or has failed and false while it should be polled
        /// again. Each call starts at most one new routine.
        /// </summary>
        public bool Monitor(object[] objs)
        {
            Result result = Result.RUN;
            if (tasks.Count == 0 && task1 == null) return true;

            // With no current task, takes the head of the list, unless paused.
            if (task1 == null)
                if (!_pause) newTask();

            // While the aligner runs, the task sits in WaitAlignerCompleted, and NextRoutine
            // returns no robot routine for that step.
            if (_alignerRoutine != null)
            {
                result = _alignerRoutine.Monitor();
                if (result == Result.DONE)
                {
                    _alignerRoutine = null;
                    // Moves the task to AlignerCompleted, so a later call picks the wafer back off
                    // the aligner.
                    AlignCompleted();
                    return false;
                }
                if (result == Result.FAIL)
                {
                    // Marks both robot slots and aligner slot 0 FAILED, wherever the wafer is.
                    WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Robot, 0, ProcessStatus.FAILED);
                    WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Robot, 1, ProcessStatus.FAILED);
                    WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Aligner, 0, ProcessStatus.FAILED);
                    NotifyError("Aligner", "Aligner Error");
                    return true;
                }
            }

            if (_robotRoutine != null)
            {
                result = _robotRoutine.Monitor();
                if (result == Result.DONE)
                {
                    _robotRoutine = null;
                    // The robot stays idle for this call; the next step starts on the following
                    // call.
                    return false;
                }
                if (result == Result.FAIL)
                {
                    WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Robot, 0, ProcessStatus.FAILED);
                    WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Robot, 1, ProcessStatus.FAILED);
                    WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Aligner, 0, ProcessStatus.FAILED);
                    NotifyError("Robot", "Robot Error");
                    return true;
                }
            }
            else
            {
                if (!_pause)
                {
                    // NextRoutine has already advanced Step, so if the start fails the task has
                    // moved past the step that failed.
                    IRoutine nextRoutine = NextRoutine();
                    if (nextRoutine != null)
                    {
                        result = nextRoutine.Start();
                        if (result == Result.FAIL)
                        {
                            // Unlike the other failure paths, this one marks only the two robot
                            // slots.
                            WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Robot, 0, ProcessStatus.FAILED);
                            WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Robot, 1, ProcessStatus.FAILED);
                            NotifyError("Robot", "Robot Error");
                            return true;
                        }
                        _robotRoutine = nextRoutine;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns DONE when no task remains, FAIL after a failure and RUN otherwise. Failures here
        /// mark wafers DIFFERENT_CRID rather than FAILED.
        /// </summary>
        public Result Monitor()
        {
            Result result = Result.RUN;
            if (tasks.Count == 0 && task1 == null) return Result.DONE;

            if (task1 == null)
                if (!_pause) newTask();

            if (_alignerRoutine != null)
            {
                result = _alignerRoutine.Monitor();
                if (result == Result.DONE)
                {
                    _alignerRoutine = null;
                    AlignCompleted();
                    return Result.RUN;
                }
                if (result == Result.FAIL)
                {
                    WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Robot, 0, EnumWaferProcessStatus.DIFFERENT_CRID);
                    WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Robot, 1, EnumWaferProcessStatus.DIFFERENT_CRID);
                    WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Aligner, 0, EnumWaferProcessStatus.DIFFERENT_CRID);
                    NotifyError("Aligner", "Aligner Error");
                    return Result.FAIL;
                }
            }

            if (_robotRoutine != null)
            {
                result = _robotRoutine.Monitor();
                if (result == Result.DONE)
                {
                    _robotRoutine = null;
                    // Chains the next step in the same call without checking the pause flag. A
                    // pause therefore takes effect only once NextRoutine yields no robot routine.
                    IRoutine nextRoutine = NextRoutine();
                    if (nextRoutine != null)
                    {
                        if (nextRoutine.Start() == Result.FAIL)
                        {
                            WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Robot, 0, EnumWaferProcessStatus.DIFFERENT_CRID);
                            WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Robot, 1, EnumWaferProcessStatus.DIFFERENT_CRID);
                            WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Aligner, 0, EnumWaferProcessStatus.DIFFERENT_CRID);
                            NotifyError("Robot", "Robot Error");
                            return Result.FAIL;
                        }
                        _robotRoutine = nextRoutine;
                        return Result.RUN;
                    }
                    // No robot routine, because the aligner was started, is still busy, or the
                    // task has finished; polling continues.
                    return Result.RUN;
                }
                if (result == Result.FAIL)
                {
                    WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Robot, 0, EnumWaferProcessStatus.DIFFERENT_CRID);
                    WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Robot, 1, EnumWaferProcessStatus.DIFFERENT_CRID);
                    WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Aligner, 0, EnumWaferProcessStatus.DIFFERENT_CRID);
                    NotifyError("Robot", "Robot Error");
                    return Result.FAIL;
                }
            }
            else
            {
                if (!_pause)
                {
                    IRoutine nextRoutine = NextRoutine();
                    if (nextRoutine != null)
                    {
                        if (nextRoutine.Start() == Result.FAIL)
                        {
                            WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Robot, 0, EnumWaferProcessStatus.DIFFERENT_CRID);
                            WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Robot, 1, EnumWaferProcessStatus.DIFFERENT_CRID);
                            WaferManager.Instance.UpdateWaferProcessStatus(ModuleName.Aligner, 0, EnumWaferProcessStatus.DIFFERENT_CRID);
                            NotifyError("Robot", "Robot Error");
                            return Result.FAIL;
                        }
                        _robotRoutine = nextRoutine;
                        return Result.RUN;
                    }
                    return Result.RUN;
                }
                else
                {
                    return Result.RUN;
                }
            }

            return Result.RUN;
        }

        public bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// If the list is empty, the previous task1 is kept, unlike GetNextTask.
        /// </summary>
        private void newTask()
        {
            if (tasks.Count > 0) task1 = tasks[0];
            if (task1 != null) WaferManager.Instance.UpdateWaferProcessStatus(task1.SourceStaion, task1.SourceSlot, EnumWaferProcessStatus.INPROCESS);
        }

        /// <summary>
        /// Staying in the same slot is never a swap; any other move onto an occupied destination is
        /// one.
        /// </summary>
        private bool IsSwap(MoveTask task)
        {
            if (task.DestStaion == task.SourceStaion && task.DestSlot == task.SourceSlot) return false;
            return WaferManager.Instance.CheckHasWafer(task.DestStaion, task.DestSlot);
        }

        /// <summary>
        /// Only a task waiting on the aligner is advanced, so a completion at any other step
        /// changes nothing.
        /// </summary>
        private void AlignCompleted()
        {
            if (task1 != null)
                if (task1.Step == MoveStep.WaitAlignerCompleted)
                    task1.Step = MoveStep.AlignerCompleted;
        }

        /// <summary>
        /// Works as a state machine on task1.Step, so it needs a current task. Each branch sets up
        /// a shared routine, sets the following step and returns that routine, or returns null when
        /// no robot motion is needed.
        /// </summary>
        private IRoutine NextRoutine()
        {
            IRoutine routine = null;
            if (task1.Step == MoveStep.Pick)
            {
                pickRoutine.Source = task1.SourceStaion;
                pickRoutine.Slot = task1.SourceSlot;
                pickRoutine.Blade = GetEmptyHand();
                pickRoutine.WaitForPickTime = task1.DelayTimeBeforePick;
                // The later aligner and destination steps use this stored blade.
                task1.Blade = pickRoutine.Blade; // set the blade into task
                routine = pickRoutine;
                // The route is fixed at pick time: the next step is either the aligner or the
                // destination.
                if (PassAligner(task1.option))
                    task1.Step = MoveStep.PlaceAligner;
                else
                    task1.Step = MoveStep.PlaceDest;
            }
            else if (task1.Step == MoveStep.PlaceAligner)
            {
                placeRoutine.Station = ModuleName.Aligner;
                placeRoutine.Slot = 0;
                placeRoutine.Blade = task1.Blade;
                task1.Step = MoveStep.Align;
                routine = placeRoutine;
            }
            else if (task1.Step == MoveStep.Align)
            {
                alignRoutine.Option = task1.option;
                alignRoutine.Notch = task1.Notch;
                alignRoutine.VerifyAny = task1.VerifyAny;
                alignRoutine.VerifyLaserMaker = task1.VerifyLaserMaker;
                alignRoutine.LaserMaker = task1.LaserMaker;
                alignRoutine.VerifyT7Code = task1.VerifyT7Code;
                alignRoutine.T7Code = task1.T7Code;
                // Starts the aligner here and returns no robot routine; Monitor then polls it
                // through _alignerRoutine.
                _alignerRoutine = alignRoutine;
                _alignerRoutine.Start();
                task1.Step = MoveStep.WaitAlignerCompleted;
            }
            else if (task1.Step == MoveStep.AlignerCompleted)
            {
                // Waits until Monitor has cleared the finished align routine.
                if (_alignerRoutine == null)
                {
                    pickRoutine.Source = ModuleName.Aligner;
                    pickRoutine.Slot = 0;
                    pickRoutine.Blade = task1.Blade;
                    task1.Step = MoveStep.PlaceDest;
                    routine = pickRoutine;
                }
            }
            else if (task1.Step == MoveStep.PlaceDest)
            {
                placeRoutine.Station = task1.DestStaion;
                placeRoutine.Slot = task1.DestSlot;
                placeRoutine.Blade = task1.Blade;
                task1.Step = MoveStep.MoveOver;
                routine = placeRoutine;
            }
            else if (task1.Step == MoveStep.MoveOver)
            {
                // Marks the destination wafer processed, removes the task and loads the next one.
                // No routine is returned, so this step costs one idle call.
                WaferManager.Instance.UpdateWaferProcessStatus(task1.DestStaion, task1.DestSlot, ProcessStatus.PROCESSED);
                tasks.Remove(task1);
                task1 = GetNextTask();
            }

            return routine;
        }

        private bool PassAligner(MoveOption option)
        {
            // Example: Center alone gives true. No flags give false unless PassAligner is set.
            return !((option & MoveOption.Notch) != MoveOption.Notch && (option & MoveOption.Center) != MoveOption.Center)
                   || (option & MoveOption.PassAligner) == MoveOption.PassAligner;
        }

        private Hand GetEmptyHand()
        {
            return Blade;
        }

        /// <summary>
        /// Returns null on an empty list, which lets Monitor report that the run has finished.
        /// </summary>
        private MoveTask GetNextTask()
        {
            MoveTask task = null;
            if (tasks.Count > 0)
                task = tasks[0];
            if (task != null) WaferManager.Instance.UpdateWaferProcessStatus(task.SourceStaion, task.SourceSlot, EnumWaferProcessStatus.INPROCESS);
            return task;
        }

        private void NotifyError(string module, string message)
        {
            // Raised only when a handler is attached.
            if (OnMoveError != null)
                OnMoveError(new MoveErrorArgument(module, message));
        }
    }
}
