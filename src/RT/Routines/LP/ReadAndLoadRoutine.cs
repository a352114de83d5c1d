/*
 * Runs LoadFoupRoutine as one nested step. Start reads the timeout, resets step state, hands
 * Chamber to the inner routine and fetches the port device. Each Monitor call then drives the
 * inner routine through ExecuteRoutine until it finishes or fails. The inner routine is created in
 * the constructor and is set up by Initalize, so Initalize must run before Start.
 */
using System;
using System.Security.Policy;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.SCCore;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;

namespace EFEM.RT.Routines.LP
{
    /// <summary>
    /// 0    读取ID    20s
    /// 1    Load foup   
    /// </summary>
    internal class ReadAndLoadRoutine : CommonRoutine, IRoutine
    {
        public ModuleName Chamber { get; set; }

        public enum LoadFoup
        {
            ReadID,
            LoadFoup        
        }

        private SCConfigItem _scLoadTimeout = null;
        private int _timeoutLoad = 0;

        /// <summary>
        /// Created once and reused for every run, so its IsStopped flag carries over from one run
        /// to the next.
        /// </summary>
        private LoadFoupRoutine _loadFoupRoutine = null;
        LoadPortBaseDevice _device = null;
        public ReadAndLoadRoutine(string module,string name)
        {
            _loadFoupRoutine = new LoadFoupRoutine(module, "Load FOUP");
        }

        public bool Initalize()
        {
            _scLoadTimeout = SC.GetConfigItem("LoadPort.TimeLimitLoadportLoad");
            // Sets the inner routine's IsStopped, so it reports DONE until it is started.
            _loadFoupRoutine.Initalize();
            return true;
        }

        public void Terminate()
        {

        }

        public Result Start(params object[] objs)
        {
            _timeoutLoad = _scLoadTimeout.IntValue;
            Reset();

            // Needed before the inner routine is started, because its Start fetches its device by
            // Chamber.
            _loadFoupRoutine.Chamber = Chamber;

            // 设备实体
            _device = DEVICE.GetDevice<LoadPortBaseDevice>(Chamber.ToString());

            EV.PostMessage(Chamber.ToString(), EventEnum.LoadFoupStart, Chamber.ToString());
            return Result.RUN;
        }

        public Result Monitor()
        {
            try
            {
                // Any exception from the nested step skips the LoadFoupEnd post below for that
                // pass.
                ExecuteRoutine((int)LoadFoup.LoadFoup, "Load Foup", _loadFoupRoutine, Notify, Stop);
            }
            catch (RoutineBreakException)
            {
                return Result.RUN;
            }
            catch (RoutineFaildException)
            {
                return Result.FAIL;
            }

            EV.PostMessage(Chamber.ToString(), EventEnum.LoadFoupEnd, Chamber.ToString());
            return Result.DONE;
        }

        public void Abort()
        {

        }

        /// <summary>
        /// Maps the nested routine's outcome. With Item1 true, FAIL reports the step name through
        /// error and throws a failure, and RUN throws a break so Monitor returns RUN. Any other
        /// result, such as DONE, returns normally, and Monitor then posts LoadFoupEnd.
        /// </summary>
        protected void ExecuteRoutine(int id, string name, IRoutine routines, Action<string> notify, Action<string> error)
        {
            var preResult = ExecuteAndWait(id, routines);

            if (preResult.Item1)
            {
                if (preResult.Item2 == Result.FAIL)
                {
                    error(name);
                    throw new RoutineFaildException();
                }
                else if (preResult.Item2 == Result.RUN)
                {
                    throw new RoutineBreakException();
                }
            }
        }

        protected override void Notify(string message)
        {
            EV.PostMessage(Module, EventEnum.GeneralInfo, string.Format("Load Foup:{0}", message));
        }

        /// <summary>
        /// Failures are posted as LoadFoupFailed under Module.
        /// </summary>
        protected override void Stop(string failReason)
        {
            string reason = string.Empty;
            EV.PostMessage(Module, EventEnum.LoadFoupFailed, failReason);
        }
    }
}
