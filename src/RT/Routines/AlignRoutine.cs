/*
 * Runs one wafer alignment pass on the aligner as a step-based routine, optionally reading the
 * wafer's laser-marked and second IDs along the way. Initalize binds three configuration items;
 * Start copies their current values, calls Reset and posts a begin event, so Initalize must run
 * first. Monitor is then polled repeatedly: each numbered step is issued through the CommonRoutine
 * Execute helpers, and a RoutineBreakException from an unfinished step makes Monitor return
 * RUNNING until the next poll. After all steps finish, the wafer record gets the measured notch
 * and any read IDs, the IDs are compared with host values, and the routine returns DONE.
 */
using System;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Aitex.Sorter.Common;
using MECF.Framework.Common.CommonData;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using EFEM.RT.Assistant;
using EFEM.RT.Modules;
using MECF.Framework.RT.Core.SC;
using Aitex.Core.WCF;
using MECF.Framework.RT.EquipmentLibrary.EFEM.Services;
using EFEM.RT.Services;

namespace EFEM.RT.Routines
{
    class AlignRoutine : CommonRoutine, IRoutine
    {
        /// <summary>
        /// Step ids passed to the Execute helpers; the first group drives the rotation for reading
        /// and the group ending in 2 drives the final alignment, so each motion in one pass has its
        /// own id.
        /// </summary>
        private enum Align
        {
            AlignForReader,
            WaitAlignForReader,
            AlignerRelease,
            WaitAlignerRelease,
            AlignerMoveUp,
            WaitAlignerMoveUp,
            ReaderWaferID,
            ReaderWaferID2,
            Align,
            WaitAlign,
            AlignerRelease2,
            WaitAlignerRelease2,
            AlignerMoveUp2,
            WaitAlignerMoveUp2
        }

        /// <summary>
        /// Config handles bound in Initalize and read again on each Start, so config changes apply
        /// from the next run.
        /// </summary>
        private SCConfigItem _scAlignTimeout = null;
        private SCConfigItem _scReaderTimeout = null;
        private SCConfigItem _scReadLaserNotch = null;
        /// <summary>
        /// Limit passed to every aligner motion wait.
        /// </summary>
        private int _timeoutAlign = 0;
        /// <summary>
        /// Wafer ID read limit in seconds; ReadWaferID multiplies it by 1000 for ExecuteAndWait and
        /// reports it in seconds on timeout.
        /// </summary>
        private int _timeoutReadID = 0;
        /// <summary>
        /// Angle the aligner turns to before reading IDs; Monitor also compares it with Notch to
        /// decide whether a second alignment is needed.
        /// </summary>
        private double _fReadLaserNotch = 0;
        public AlignRoutine(string module, string name)
        {
        }

        
        /// <summary>
        /// Must run before Start, which dereferences these items and would throw
        /// NullReferenceException while they are still null.
        /// </summary>
        public bool Initalize()
        {
            _scAlignTimeout = SC.GetConfigItem("Aligner.TimeLimitForAlignWafer");
            _scReaderTimeout = SC.GetConfigItem("OcrReader.TimeLimitForWID");
            _scReadLaserNotch = SC.GetConfigItem("Aligner.AlignerReadAngle");
            return true;
        }

        /// <summary>
        /// Target notch angle for the final alignment; also shown, formatted to two decimals, in
        /// the begin event.
        /// </summary>
        public double Notch { get; set; }
        /// <summary>
        /// ReadLaser and ReadUVID each add a read step, and either one adds the rotate, ungrip and
        /// lift sequence before reading.
        /// </summary>
        public MoveOption Option { get; set; }

        /// <summary>
        /// When true, verification passes if either ID matches instead of requiring both.
        /// </summary>
        public bool VerifyAny { get; set; }

        public bool VerifyLaserMaker { get; set; }
        public string LaserMaker { get; set; }

        public bool VerifyT7Code { get; set; }
        public string T7Code { get; set; }
        /// <summary>
        /// Returns RUNNING without moving anything; motion is driven by the following Monitor
        /// calls.
        /// </summary>
        public Result Start(params object[] objs)
        {
            _timeoutAlign = _scAlignTimeout.IntValue;
            _timeoutReadID = _scReaderTimeout.IntValue;
            _fReadLaserNotch = _scReadLaserNotch.DoubleValue;
            Reset();
            EV.PostMessage(ModuleName.RouteEngine.ToString(), EventEnum.RouteAlignBeginEvent, string.Format("{0:F2}",Notch));
            return Result.RUNNING;
        }

        public Result Monitor()
        {
            try
            {
                bool bReadOnly = false;
                // bReadOnly marks that the pre-read rotation ran, which later allows the final
                // alignment to be skipped.
                if ((Option & MoveOption.ReadLaser) == MoveOption.ReadLaser || (Option & MoveOption.ReadUVID) == MoveOption.ReadUVID)
                {
                    bReadOnly = true;
                    // Rotate to the read angle, then ungrip and lift the wafer, waiting for each
                    // aligner motion before issuing the next.
                    AlignWafer((int)Align.AlignForReader, "Aligning to read wafer ID", _fReadLaserNotch, Notify, Stop);
                    WaitAlignerMotion((int)Align.WaitAlignForReader, aligner, "Wait to finish reading wafer ID", _timeoutAlign, Notify, Stop);

                    ReleaseAligner((int)Align.AlignerRelease, "Aligner ungrip", Notify, Stop);
                    WaitAlignerMotion((int)Align.WaitAlignerRelease, aligner, "Wait aligner ungrip", _timeoutAlign, Notify, Stop);

                    AlignerMoveUp((int)Align.AlignerMoveUp, "Aligner move up", Notify, Stop);
                    WaitAlignerMotion((int)Align.WaitAlignerMoveUp, aligner, "Wait aligner moved up", _timeoutAlign, Notify, Stop);
                }

                if ((Option & MoveOption.ReadLaser) == MoveOption.ReadLaser)
                {                    
                    // The true argument selects the laser marker read; the UVID read below passes
                    // false.
                    ReadWaferID((int)Align.ReaderWaferID, "Read wafer ID", _timeoutReadID,true, Notify, Stop);
                }
                if ((Option & MoveOption.ReadUVID) == MoveOption.ReadUVID)
                {
                    ReadWaferID((int)Align.ReaderWaferID2, "Read wafer ID2", _timeoutReadID, false, Notify, Stop);
                }

                // Example: with a read angle of 90 and Notch 90.005 the difference 0.005 is within
                // 0.01, so the wafer stays where the read left it; with Notch 180 the align,
                // ungrip and lift sequence runs again. With no read option it always runs.
                if( !bReadOnly || Math.Abs(Notch - _fReadLaserNotch) > 0.01 )
                {
                    AlignWafer((int)Align.Align, "Align wafer", Notch, Notify, Stop);
                    WaitAlignerMotion((int)Align.WaitAlign, aligner, "Wait to finish aligning", _timeoutAlign, Notify, Stop);

                    ReleaseAligner((int)Align.AlignerRelease2, "Aligner ungrip", Notify, Stop);
                    WaitAlignerMotion((int)Align.WaitAlignerRelease2, aligner, "Wait aligner ungrip", _timeoutAlign, Notify, Stop);

                    AlignerMoveUp((int)Align.AlignerMoveUp2, "Aligner move up", Notify, Stop);
                    WaitAlignerMotion((int)Align.WaitAlignerMoveUp2, aligner, "Wait aligner moved up", _timeoutAlign, Notify, Stop);
                }
                
            }
            catch (RoutineBreakException)
            {
                // A step still in progress breaks out here; RUNNING makes the caller poll Monitor
                // again.
                return Result.RUNNING;
            }
            catch (RoutineFaildException)
            {
                // A failed or timed-out step ends the routine as FAIL and skips the wafer data
                // updates below.
                return Result.FAIL;
            }
            // Reached only after every step has finished; slot 0 of the aligner gets the notch the
            // aligner reports.
            Singleton<WaferManager>.Instance.UpdateWaferNotch(ModuleName.Aligner, 0, aligner.Notch);
            bool bVerifyOk01 = true;
            if ((Option & MoveOption.ReadLaser) == MoveOption.ReadLaser)
            {
                // The reader's value is stored in the wafer record even when verification is off
                // or fails.
                Singleton<WaferManager>.Instance.UpdateWaferLaser(ModuleName.Aligner, 0, widreader.LaserMaker);

                if (VerifyLaserMaker)
                {
                    if (LaserMaker != widreader.LaserMaker)
                    {
                        bVerifyOk01 = false;
                        string reason = string.Format("LaserMaker1 unmatch. Host:{0};Reader:{1}.", LaserMaker, widreader.LaserMaker);
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultWarning, reason);
                    }
                }
            }

            // Each flag stays true when its read was not requested or not verified, so it then
            // never blocks the result.
            bool bVerifyOk02 = true;
            if ((Option & MoveOption.ReadUVID) == MoveOption.ReadUVID)
            {
                Singleton<WaferManager>.Instance.UpdateWaferT7Code(ModuleName.Aligner, 0, widreader.T7Code);
                if (VerifyT7Code)
                {
                    if (T7Code != widreader.T7Code)
                    {
                        bVerifyOk02 = false;
                        string reason = string.Format("LaserMaker2 unmatch. Host:{0};Reader:{1}.", T7Code, widreader.T7Code);
                        EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultWarning, reason);
                    }
                }
            }

            // Both must pass by default; with VerifyAny one is enough. Example: laser mismatch
            // with T7 match gives false normally and true with VerifyAny. When only one read was
            // requested the other flag is true, so VerifyAny always passes.
            bool bVerifyOk = bVerifyOk01 && bVerifyOk02;
            if (VerifyAny)
                bVerifyOk = bVerifyOk01 || bVerifyOk02;

            if(!bVerifyOk)
            {
                // A verification failure pauses the route only if this config switch is on; either
                // way the routine still ends as DONE.
                if (SC.GetValue<bool>("OcrReader.EnablePauseOnWaferIdVerifyFailed"))
                {
                    Singleton<RouteManager>.Instance.PostMsg(RouteManager.MSG.Pause);
                }
            }

            EV.PostMessage(ModuleName.RouteEngine.ToString(), EventEnum.RouteAlignCompletedEvent);
            return Result.DONE;
        }

        public void Abort()
        {
            base.Abort();
        }

        public void AlignWafer(int id, string name, double notch, Action<string> notify, Action<string> error)
        {
            // When Item1 is true and Item2 is FAIL, RoutineFaildException is thrown, which Monitor
            // turns into a FAIL result.
            var v = Execute<int>(id, () =>
            {
                notify(string.Format(name));
                string err = string.Empty;
                return aligner.Align(notch, out err);
            });

            if (v.Item1)
            {
                if (v.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }

        public void AlignerMoveUp(int id, string name, Action<string> notify, Action<string> error)
        {
            // Same Execute pattern; the notify text is built from the aligner name rather than the
            // name argument.
            var v = Execute<int>(id, () =>
            {
                notify(string.Format("{0} Lift up", aligner.Name));
                string err = string.Empty;
                return aligner.LiftUp(out err);
            });

            if (v.Item1)
            {
                if (v.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }

        public void ReleaseAligner(int id, string name, Action<string> notify, Action<string> error)
        {
            // Ungrips with Hand.Both, with the same failure handling as AlignWafer.
            var v = Execute<int>(id, () =>
            {
                notify(string.Format("{0} Ungrip", aligner.Name));
                string err = string.Empty;
                return aligner.Release(Hand.Both, out err);
            });

            if (v.Item1)
            {
                if (v.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }
            }
        }

        protected void ReadWaferID(int id, string name, int time, bool bLaserMarker,Action<string> notify, Action<string> error)
        {
            // Starts a read, then waits until the reader is no longer busy, with the limit
            // converted from seconds to milliseconds.
            var v = ExecuteAndWait<int>(id, () =>
            {
                notify(name);
                string err = string.Empty;
                // A failed Read start is reported through error, but the lambda still returns
                // true, so the step goes on to wait for the reader to go idle.
                if (!widreader.Read(bLaserMarker,out err))
                {
                    error(string.Format("Read Wafer ID failed，{0}", err));
                }
                return true;
            }, () =>
            {
                if (!widreader.Busy)
                {
                    return true;
                }
                return false;
            }, time * 1000);

            if (v.Item1)
            {
                if (v.Item2 == Result.FAIL)
                {
                    throw new RoutineFaildException();
                }

                // Example: with a 10 second limit the message says after 10 seconds and the
                // routine fails.
                if (v.Item2 == Result.TIMEOUT)
                {
                    error(string.Format(" read WaferID timeout after {0} seconds", time));
                    throw new RoutineFaildException();
                }
                // Any other result with Item1 true breaks out, so Monitor returns RUNNING and
                // re-checks on the next poll.
                throw new RoutineBreakException();

            }
        }
    }
}
