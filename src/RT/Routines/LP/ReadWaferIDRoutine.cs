/*
 * Reads a wafer ID with the wafer ID reader in five polled steps: a first read, switching the
 * reader offline, loading the job named by JobName, switching it back online, and a second read.
 * Start reads the timeout, resets step state and posts FoupAlign to the pre-aligner with Notch.
 * Monitor then calls the five helpers in order on every pass, and the first to throw ends that
 * pass as RUN or FAIL. Each helper sends one reader command, then waits for the reader's Busy flag
 * to clear within the shared configured timeout. The routine finishes by posting
 * FoupAlignComplete.
 */
using System;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using Aitex.Sorter.Common;
using MECF.Framework.Common.Equipment;

namespace EFEM.RT.Routines.LP
{
    /// <summary>
    /// 0 读取  waferID 30s
    /// 1 Offline   3s
    /// 2 加载job文件 3s
    /// 3 online     3s
    /// 4 尝试读取   1s
    /// </summary>
    internal class ReadWaferIDRoutine : CommonRoutine, IRoutine
    {
        /// <summary>
        /// Job name handed to the reader by the LoadJob step; it must be set before Monitor reaches
        /// that step.
        /// </summary>
        public string JobName { get; set; }
        private enum Step
        {
            ReaderWaferID,
            Offline,
            LoadJob,
            Online,
            TryRead
        }

        /// <summary>
        /// Filled only by Initalize; Start reads IntValue from it, so Initalize must run first.
        /// </summary>
        private SCConfigItem _scReaderTimeout = null;
        private int _timeoutReadID = 0;

        public ReadWaferIDRoutine(string module, string name)
        {
        }

        public bool Initalize()
        {
            _scReaderTimeout = SC.GetConfigItem("OcrReader.TimeLimitForWID");
            return true;
        }

        /// <summary>
        /// Formatted with D into the FoupAlign event text, so 90 becomes "90" and -5 becomes "-5".
        /// </summary>
        public int Notch { get; set; }

        public MoveOption Option { get; set; }
        public Result Start(params object[] objs)
        {
            // One value bounds all five steps. Each helper multiplies it by 1000 for
            // ExecuteAndWait.
            _timeoutReadID = _scReaderTimeout.IntValue;
            Reset();

            // 放到pre-aligner
            EV.PostMessage(ModuleName.preAligner.ToString(), EventEnum.FoupAlign, string.Format("{0:D}", Notch));

            return Result.RUN;
        }

        public Result Monitor()
        {
            try
            {
                // If a helper throws, the helpers after it are not reached on this pass.
                ReadWaferID((int)Step.ReaderWaferID, "Read wafer ID", _timeoutReadID, Notify, Stop);

                Offline((int)Step.Offline, "WIDReader Offline", _timeoutReadID, Notify, Stop);

                LoadJob((int)Step.LoadJob, "WIDReader Load option job", JobName, _timeoutReadID, Notify, Stop);

                // Uses its own Online step id, separate from the earlier Offline
                // call.
                Online((int)Step.Online, "WIDReader Online", _timeoutReadID, Notify, Stop);

                // Uses the TryRead step id; it runs under a different id from the first read.
                ReadWaferID((int)Step.TryRead, "Read wafer ID", _timeoutReadID, Notify, Stop);
            }
            catch (RoutineBreakException)
            {
                return Result.RUN;
            }
            catch (RoutineFaildException)
            {
                return Result.FAIL;
            }

            // Reached only when all five helpers return without throwing on the same pass.
            EV.PostMessage(ModuleName.preAligner.ToString(), EventEnum.FoupAlignComplete);
            return Result.DONE;
        }

        public void Abort()
        {

        }

        /// <summary>
        /// The first lambda calls Read, ignores the reason it returns and returns true. Success is
        /// therefore judged only by Busy clearing within time * 1000, so a limit of 30 waits up to
        /// 30000.
        /// </summary>
        protected void ReadWaferID(int id, string name, int time, Action<string> notify, Action<string> error)
        {
            var preResult = ExecuteAndWait(id
                , () =>
                {
                    notify(name);
                    string reason = string.Empty;
                    widreader.Read(out reason);
                    return true;
                }
                , () =>
                {
                    if (!widreader.Busy)
                    {
                        return true;
                    }
                    return false;
                }
                , time * 1000
                );

            // With Item1 true, FAIL and TIMEOUT both end the routine through
            // RoutineFaildException, and a timeout first reports through error. Any other result
            // throws a break, which stops this pass. With Item1 false the helper returns and the
            // next step runs.
            if (preResult.Item1)
            {
                if (preResult.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (preResult.Item2 == Result.TIMEOUT)
                {
                    error(string.Format("read wafer id timeout, than {0} seconds", time));
                    throw new RoutineFaildException();
                }

                throw new RoutineBreakException();
            }

        }

        /// <summary>
        /// Same send-then-wait shape as ReadWaferID, but the command is LoadJob with jobName, and
        /// the notice text is fixed.
        /// </summary>
        protected void LoadJob(int id, string name, string jobName, int time, Action<string> notify, Action<string> error)
        {
            var preResult = ExecuteAndWait(id
                , () =>
                {
                    notify(string.Format("Load Job"));
                    string reason = string.Empty;
                    widreader.LoadJob(jobName, out reason);
                    return true;
                }
                , () =>
                {
                    if (!widreader.Busy)
                    {
                        return true;
                    }
                    return false;
                }
                , time * 1000
                );

            if (preResult.Item1)
            {
                if (preResult.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (preResult.Item2 == Result.TIMEOUT)
                {
                    error(string.Format("Load Job timeout, than {0} seconds", time));
                    throw new RoutineFaildException();
                }

                throw new RoutineBreakException();
            }
        }

        /// <summary>
        /// Online(true) brings the reader back online after the job load; completion again means
        /// Busy has cleared.
        /// </summary>
        protected void Online(int id, string name, int time, Action<string> notify, Action<string> error)
        {
            var preResult = ExecuteAndWait(id
                , () =>
                {
                    notify(string.Format("Online"));
                    string reason = string.Empty;
                    widreader.Online(true, out reason);
                    return true;
                }
                , () =>
                {
                    if (!widreader.Busy)
                    {
                        return true;
                    }
                    return false;
                }
                , time * 1000
                );

            if (preResult.Item1)
            {
                if (preResult.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (preResult.Item2 == Result.TIMEOUT)
                {
                    error(string.Format("Online timeout, than {0} seconds", time));
                    throw new RoutineFaildException();
                }

                throw new RoutineBreakException();
            }
        }

        /// <summary>
        /// Calls the reader's Online method with false. Monitor runs this before LoadJob, so the
        /// job is loaded while the reader is offline.
        /// </summary>
        protected void Offline(int id, string name, int time, Action<string> notify, Action<string> error)
        {
            var preResult = ExecuteAndWait(id
                , () =>
                {
                    notify(string.Format("Offline"));
                    string reason = string.Empty;
                    widreader.Online(false, out reason);
                    return true;
                }
                , () =>
                {
                    if (!widreader.Busy)
                    {
                        return true;
                    }
                    return false;
                }
                , time * 1000
                );

            // The same outcome mapping as the read step: FAIL or TIMEOUT fail the routine, and
            // other results with Item1 true break the pass.
            if (preResult.Item1)
            {
                if (preResult.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
                else if (preResult.Item2 == Result.TIMEOUT)
                {
                    error(string.Format("Offline timeout, than {0} seconds", time));
                    throw new RoutineFaildException();
                }

                throw new RoutineBreakException();
            }
        }

        protected override void Notify(string message)
        {
            EV.PostMessage(Module, EventEnum.GeneralInfo, string.Format("Read wafer ID:{0}", message));
        }

        /// <summary>
        /// Failures from any of the five steps are posted as Read1stSNFail under Module.
        /// </summary>
        protected override void Stop(string failReason)
        {
            string reason = string.Empty;
            EV.PostMessage(Module, EventEnum.Read1stSNFail, failReason);
        }
    }
}
