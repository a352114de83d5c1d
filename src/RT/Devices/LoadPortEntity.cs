/*
 * Runs a load port as a state machine. HOME, Load, Unload, ReadRFID and ReadAndLoad move it from
 * IDLE into a busy state; HOME is also accepted from ERROR. Timer messages then poll that busy
 * state until its work ends. Each routine-based operation pairs a start handler, which clears
 * Running and starts the routine, with a monitor handler, which posts ERROR on failure and sets
 * Running again on success. ERROR and ALARM lead to ERROR from any state and forward an error to
 * the route manager, while RESET returns to IDLE from any state.
 */
using EFEM.RT.Modules;
using EFEM.RT.Routines.LP;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Fsm;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.Routine;
using Aitex.Core.Util;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using System;

namespace EFEM.RT.Devices
{
    class LoadPortEntity : Entity, IEntity
    {
        public enum MSG
        {
            HOME = 0,
            ReadRFID,
            WriteRFID,
            Load,
            Unload,
            ReadAndLoad,
            RESET,
            ABORT,
            ERROR,
        }

        public enum STATE
        {
            INIT = 0,
            IDLE,
            HOME,
            LOAD,
            UNLOAD,
            READ,
            WRITE,
            ReadAndLoad,
            ERROR,
            Reset,
        }

        private ModuleName _chamber;
        public string Name { get; set; }

        public bool IsIdle { get { return fsm.State == (long)STATE.IDLE; } }
        /// <summary>
        /// Running means any busy state: HOME, LOAD, UNLOAD, READ or ReadAndLoad.
        /// </summary>
        public bool IsRunning { get { return fsm.State != (long)STATE.INIT && fsm.State != (long)STATE.IDLE && fsm.State != (long)STATE.ERROR; } }
        public int FsmState => fsm.State;

        /// <summary>
        /// IsAlarm and IsWarning both return false unconditionally.
        /// </summary>
        public bool IsAlarm
        {
            get
            {
                return false;
            }
        }

        public bool IsWarning
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Created in Init rather than in the constructor, so they are null until Init has run.
        /// </summary>
        private HomeRoutine homeRoutine = null;
        private LoadFoupRoutine loadRoutine = null;
        private UnloadFoupRoutine unloadRoutine = null;
        private ReadAndLoadRoutine readAndLoadRoutine = null;
        public LoadPortEntity(string name)
        {
            Name = name;

            // Name must match a ModuleName member exactly. Enum.Parse is case-sensitive here and
            // throws otherwise, for example for a name with different casing.
            _chamber = (ModuleName)Enum.Parse(typeof(ModuleName), Name);
            fsm = new StateMachine<LoadPortEntity>(Name, (int)STATE.INIT, 50);
            // These any-state rules apply even in busy states. For example, RESET during LOAD goes
            // straight to IDLE, because fInit only returns true and does nothing to the running
            // routine.
            AnyStateTransition(MSG.ERROR, fError, STATE.ERROR);
            AnyStateTransition((int)FSM_MSG.ALARM, fError, (int)STATE.ERROR);
            AnyStateTransition(MSG.RESET, fInit, STATE.IDLE);

            // INIT moves to IDLE on the first timer message, since fInit always returns true.
            Transition(STATE.INIT, FSM_MSG.TIMER, fInit, STATE.IDLE);
            Transition(STATE.INIT, MSG.ERROR, fError, STATE.ERROR);

            // HOME is the only operation accepted in ERROR, so homing is a way out of ERROR
            // besides RESET.
            Transition(STATE.ERROR, MSG.HOME, fStartHome, STATE.HOME);
            Transition(STATE.IDLE, MSG.HOME, fStartHome, STATE.HOME);
            Transition(STATE.HOME, FSM_MSG.TIMER, fHome, STATE.IDLE);

            Transition(STATE.IDLE, MSG.Load, fStartLoad, STATE.LOAD);
            Transition(STATE.LOAD, FSM_MSG.TIMER, fLoad, STATE.IDLE);

            Transition(STATE.IDLE, MSG.Unload, fStartUnload, STATE.UNLOAD);
            Transition(STATE.UNLOAD, FSM_MSG.TIMER, fUnload, STATE.IDLE);

            Transition(STATE.IDLE, MSG.ReadRFID, fStartRead, STATE.READ);
            Transition(STATE.READ, FSM_MSG.TIMER, fRead, STATE.IDLE);

            Transition(STATE.IDLE, MSG.ReadAndLoad, fStartReadAndLoad, STATE.ReadAndLoad);
            Transition(STATE.ReadAndLoad, FSM_MSG.TIMER, fReadAndLoad, STATE.IDLE);

            Running = true;
        }

        /// <summary>
        /// Only Load is validated, and only against the IDLE state; every other message passes with
        /// an empty reason. The reason text comes from State2String and Msg2String, which map only
        /// a few values. For example, Load in state HOME gives empty text for both the state and
        /// the message.
        /// </summary>
        public bool Check(int msg, out string reason, params object[] objs)
        {
            bool res = true;
            reason = "";

            switch (msg)
            {
                case (int)MSG.Load:
                    if (fsm.State != (int)STATE.IDLE)
                    {
                        reason = string.Format("{0} is busy {1}，can't excute {2}", Name, State2String(fsm.State), Msg2String(msg));
                        return false;
                    }
                    break;
            }

            return res;
        }

        /// <summary>
        /// Returns a label only for RESET and ABORT, and an empty string for any other message.
        /// </summary>
        private string Msg2String(int msg)
        {
            string ret = "";
            switch (msg)
            {
                case (int)MSG.RESET:
                    ret = "复位";
                    break;
                case (int)MSG.ABORT:
                    ret = "终止";
                    break;
            }

            return ret;
        }

        /// <summary>
        /// INIT and Reset share one label, and IDLE and ERROR each have their own. Any other state
        /// maps to an empty string.
        /// </summary>
        private string State2String(int state)
        {
            string ret = "";
            switch (state)
            {
                case (int)STATE.INIT:
                case (int)STATE.Reset:
                    ret = "初始化";
                    break;
                case (int)STATE.IDLE:
                    ret = "就绪";
                    break;
                case (int)STATE.ERROR:
                    ret = "错误";
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Builds the four routines, binds each to this port's chamber, and then registers the
        /// {chamber}.LPReset operation. That operation returns true without posting anything unless
        /// the port is in ERROR. In ERROR it posts RESET through CheckToPostMsg, so a missing
        /// transition is reported as a warning.
        /// </summary>
        protected override bool Init()
        {
            loadRoutine = new LoadFoupRoutine(Name, "Load");
            loadRoutine.Chamber = _chamber;
            loadRoutine.Initalize();

            unloadRoutine = new UnloadFoupRoutine();
            unloadRoutine.Initalize();
            unloadRoutine.Chamber = _chamber;

            homeRoutine = new HomeRoutine(Name, "Home");
            homeRoutine.Initalize();
            homeRoutine.Chamber = _chamber;

            readAndLoadRoutine = new ReadAndLoadRoutine($"{Name}", "Read And Load");
            readAndLoadRoutine.Initalize();
            readAndLoadRoutine.Chamber = _chamber;
            OP.Subscribe($"{_chamber}.LPReset", (string cmd, object[] args) =>
            {
                if (this.FsmState != (int)STATE.ERROR)
                    return true;

                return CheckToPostMsg(MSG.RESET);
            });
            return true;
        }

        protected override void Term()
        {

        }

        /// <summary>
        /// Clears Running and starts the routine with the message arguments. It returns true only
        /// while the routine reports neither DONE nor FAIL. A routine that finishes or fails inside
        /// Start makes this return false and leaves Running false.
        /// </summary>
        private bool fStartHome(params object[] objs)
        {
            Running = false;
            var res = homeRoutine.Start(objs);
            if (Result.DONE == res)
            {
                return false;
            }
            else if (Result.FAIL == res)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// A failed home moves the state to IDLE, and the posted ERROR then moves it to ERROR; Running stays false.
        /// </summary>
        private bool fHome(params object[] objs)
        {
            // Returns false while the routine is still running and true once it ends; DONE also
            // restores Running.
            var res = homeRoutine.Monitor();
            if (Result.DONE == res)
            {
                Running = true;
                return true;
            }
            else if (Result.FAIL == res)
            {
                PostMsg(MSG.ERROR);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same start pattern as fStartHome, applied to the load routine.
        /// </summary>
        private bool fStartLoad(params object[] objs)
        {
            Running = false;
            var res = loadRoutine.Start(objs);
            if (Result.DONE == res)
            {
                return false;
            }
            else if (Result.FAIL == res)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Polled while in LOAD: false keeps polling, DONE restores Running, and FAIL posts ERROR
        /// so that the any-state rule moves the port to ERROR.
        /// </summary>
        private bool fLoad(params object[] objs)
        {
            var res = loadRoutine.Monitor();
            if (Result.DONE == res)
            {
                Running = true;
                return true;
            }
            else if (Result.FAIL == res)
            {
                PostMsg(MSG.ERROR);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Same start pattern as fStartHome, applied to the unload routine.
        /// </summary>
        private bool fStartUnload(params object[] objs)
        {
            Running = false;
            var res = unloadRoutine.Start(objs);
            if (Result.DONE == res)
            {
                return false;
            }
            else if (Result.FAIL == res)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Same polling rules as fLoad, applied to the unload routine.
        /// </summary>
        private bool fUnload(params object[] objs)
        {
            var res = unloadRoutine.Monitor();
            if (Result.DONE == res)
            {
                Running = true;
                return true;
            }
            else if (Result.FAIL == res)
            {
                PostMsg(MSG.ERROR);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same start pattern as fStartHome, applied to the read-and-load routine.
        /// </summary>
        private bool fStartReadAndLoad(params object[] objs)
        {
            Running = false;
            var res = readAndLoadRoutine.Start(objs);
            if (Result.DONE == res)
            {
                return false;
            }
            else if (Result.FAIL == res)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Unlike the other monitors, this one returns false on FAIL as well, so only DONE returns
        /// true. After a FAIL, the posted ERROR is what takes the port out of ReadAndLoad.
        /// </summary>
        private bool fReadAndLoad(params object[] objs)
        {
            var res = readAndLoadRoutine.Monitor();
            if (Result.DONE == res)
            {
                Running = true;
                return true;
            }
            else if (Result.FAIL == res)
            {
                PostMsg(MSG.ERROR);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Hands off to the ReadCarrierId operation for this chamber and returns its result. No
        /// routine or Running flag is involved.
        /// </summary>
        private bool fStartRead(params object[] objs)
        {
            return OP.DoOperation("ReadCarrierId", _chamber.ToString());
        }
        /// <summary>
        /// READ ends once the load port device registered under the chamber name stops reporting
        /// busy.
        /// </summary>
        private bool fRead(params object[] objs)
        {
            return !DEVICE.GetDevice<LoadPortBaseDevice>(_chamber.ToString()).IsBusy;
        }

        private bool fInit(params object[] objs)
        {
            return true;
        }

        /// <summary>
        /// Forwards the error to the route manager through that manager's own CheckToPostMsg, so a
        /// load port failure also raises ERROR there.
        /// </summary>
        private bool fError(params object[] objs)
        {
            Singleton<RouteManager>.Instance.CheckToPostMsg(RouteManager.MSG.ERROR);
            return true;
        }
        /// <summary>
        /// Posts the message only when the state machine has a transition for it from the current
        /// state. Otherwise it posts a warning naming the state and the message and returns false.
        /// For example, Load has a transition only from IDLE, so Load in HOME is refused.
        /// </summary>
        public bool CheckToPostMsg(MSG msg)
        {
            if (!fsm.FindTransition(fsm.State, (int)msg))
            {
                EV.PostMessage("System", EventEnum.DefaultWarning, $"{Name} is in {(STATE)(fsm.State)} state，can not do {msg}");
                return false;
            }

            PostMsg(msg);
            return true;
        }
    }
}
