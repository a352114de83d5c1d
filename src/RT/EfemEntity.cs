/*
 * Runs the host-facing EFEM text protocol. A state machine owns a socket server, turns its
 * connect, disconnect and receive callbacks into posted messages, and handles them as transitions
 * between Init, Listening and Connected. Received lines are split into type, command and
 * parameters. Each line is then answered with NAK or handed to a task from a TaskFactory, which
 * stays in an active list until it reports completion. On each timer tick while connected, the
 * entity repeats the INF:READY/COMM handshake until the host acknowledges it. After that it ends
 * finished tasks, forwards queued alarms and sends EVT:SIGSTAT when a status word changes. All
 * outgoing text goes through SendMessage, which posts SendData so the socket is written from a
 * Connected transition.
 */
using Aitex.Core.RT.Fsm;
using Aitex.Core.Util;
using EFEM.RT.Devices;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.SCCore;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Recipe;
using EFEM.RT.Servers;
using EFEM.RT.Devices.LoadPorts;
using Aitex.Core.RT.Alarm;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using Efem.Protocol;
using EFEM.RT.Tasks;
using Aitex.Core.Common;
using Aitex.Sorter.Common;
using MECF.Framework.Common;
using MECF.Framework.Common.Device.Bases;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.MFCs;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Pmps;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.IOs;
using MECF.Framework.RT.EquipmentLibrary.Modules.EFEMs.RecipeData;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots;
using EFEM.RT.Modules;

namespace EFEM.RT
{
    /// <summary>
    /// FSM level 1 : server state
    ///  a) INIT
    ///  b) LISTENNING
    ///  c) CONNECTED
    /// 
    /// in INT state
    ///     [ -> LISTENNNG] [ new socket created and listening]
    ///     [ -> INIT] [ on message RESET. restart socket]
    ///     
    /// in LINSTENNING state
    ///     [ -> CONNECTED ] [ a remote client install a socket to host ]
    ///     [ -> INIT     ] [ ERROR]
    ///    
    /// in Connected state
    ///     [->LISTENNING] [on message disconnect. on the condition, disconnect occurs]
    ///     [->CONNECTED] [on message new session connected]
    ///     [->CONNECTED] [on message received]
    ///     [-> INIT] [on message ERROR]
    /// </summary>
    public class EfemEntity : Aitex.Core.RT.Fsm.Entity, IServerCallback
    {

        /// <summary>
        /// Numeric values are the state ids the state machine stores; the constructor starts it in
        /// Init (0), and DATA publishes the name of the current one.
        /// </summary>
        public enum ServerState
        {
            Init = 0,
            Listening = 1,
            Connected = 2
        }

        /// <summary>
        /// Messages posted into the state machine; Online and Offline are accepted in every state,
        /// the rest only where BuildTransitionTable gives the current state a transition for them.
        /// </summary>
        public enum MSG
        {
            Online,
            Offline,
            NewSessionConnected,
            Listening,
            Reset,
            Error,
            Disconnect,
            ReceiveData,
            SendData
        }

        public string Name { get; set; }
        /// <summary>
        /// Becomes true only when the host answers ACK:READY/COMM and is cleared on each new
        /// session; until then SendMessage drops everything except the ready message, and
        /// FsmMonitor only repeats that message.
        /// </summary>
        public bool IsCommunicationOk { get; set; }
        /// <summary>
        /// Starts true and is changed only by the Online and Offline transitions; it also gates bit
        /// 13 of the system status word and whether a new session takes over the signal tower.
        /// </summary>
        public bool IsOnlineMode { get; private set; }
        /// <summary>
        /// Toggled only by SetSystemHold and SetSystemUnHold and published as System.IsHold.
        /// </summary>
        private bool IsSystemHold { get; set; }

        private SocketServer _socket = null;
        /// <summary>
        /// Tasks whose Execute succeeded and that MonitorRunningTask has not yet ended; ACK
        /// messages are routed to them, and a new command identical to one here is ignored.
        /// </summary>
        private List<ITaskT> _activeTaskList = new List<ITaskT>();
        /// <summary>
        /// Id of the current client session; FsmDisconnect refuses a Disconnect carrying any other
        /// id.
        /// </summary>
        private string _sessionId;
        private TaskFactory _factory = new TaskFactory();
        /// <summary>
        /// Measures time since the last INF:READY/COMM was sent; it is restarted when the socket is
        /// started and after each resend.
        /// </summary>
        private DeviceTimer _sendReadyTimer = new DeviceTimer();

        /// <summary>
        /// Per-module state filled by SetEfemData; MonitorSigStatEvent indexes it directly for
        /// System, LP1 and LP2, so it must be filled before the first monitored tick.
        /// </summary>
        private Dictionary<ModuleName, EfemModuleStatus> _efemModuleStatus = new Dictionary<ModuleName, EfemModuleStatus>();

        private List<ModuleName> LPs = new List<ModuleName>();
        private List<string> LLs = new List<string>();
        private Dictionary<ModuleName, RD_TRIG> _trigLpPresent = new Dictionary<ModuleName, RD_TRIG>();
        /// <summary>
        /// Last word pair sent per protocol key (System, P1, P2), so that EVT:SIGSTAT goes out only
        /// when a word changes.
        /// </summary>
        private Dictionary<string, Tuple<uint, uint>> _sigData = new Dictionary<string, Tuple<uint, uint>>();

        //存储值
        private FixSizeQueue<EventItem> _eventError;
        /// <summary>
        /// Read once at construction, and a missing entry defaults to false; when true, the
        /// maintenance sensor is inverted before it sets bit 13 of the system word, and
        /// _EfemDoorOpen inverts the side door sensor for bit 6 the same way.
        /// </summary>
        private readonly bool _MaintenanceMode = DeviceDefineManager.Instance.GetValue<bool>("MaintenanceSignal").GetValueOrDefault();
        private readonly bool _EfemDoorOpen = DeviceDefineManager.Instance.GetValue<bool>("EfemDoorOpenSignal").GetValueOrDefault();

        /// <summary>
        /// Raw text of the last received message; MonitorSigStatEvent checks it for INIT/SYSTEM to
        /// hold back port events. Monitoring starts only after a received ACK completes the
        /// handshake, so by then it is not null.
        /// </summary>
        public string commandrecive = null;

        /// <summary>
        /// Order matters here: the state machine must exist before BuildTransitionTable and
        /// Subscribe run, because both register against fsm and the published lambdas read
        /// fsm.State.
        /// </summary>
        public EfemEntity()
        {
            Name = "Efem";
            IsOnlineMode = true;

            // Copies the load port and load lock names from DeviceManager and makes one edge
            // trigger per load port.
            LPs = new List<ModuleName>(Singleton<DeviceManager>.Instance.LpNames);
            foreach (var lp in LPs)
            {
                _trigLpPresent[lp] = new RD_TRIG();
            }
            LLs = new List<string>(Singleton<DeviceManager>.Instance.LLNames);

            // The value 13000 is used only when System.EfemPortNumber is absent, and only to
            // construct the socket; FsmEnterInit and Reset read the setting again when they start
            // listening.
            int port = 13000;
            if (!SC.ContainsItem("System.EfemPortNumber"))
            {
                LOG.Write("Not define System.EfemPortNumber");
            }
            else
            {
                port = SC.GetValue<int>("System.EfemPortNumber");
            }

            _socket = new SocketServer(this, port, ";\r");
            fsm = new StateMachine<EfemEntity>(Name, (int)ServerState.Init, 50);
            // From here on, alarm events from anywhere in the system are captured into the error
            // queue, even before a client connects.
            Singleton<EventManager>.Instance.OnEvent += Instance_OnEvent;
            // Holds up to 100 alarm events waiting for MonitorErrorEvent.
            _eventError = new FixSizeQueue<EventItem>(100);
            BuildTransitionTable();
            Subscribe();
        }

        public FixSizeQueue<EventItem> EventError
        {
            get
            {
                return _eventError;
            }
        }

        /// <summary>
        /// Missing setting means false, so alarms are queued but never sent as INF:ERROR.
        /// </summary>
        private bool IsErrorReportEnable => SC.ContainsItem("System.IsErrorReportEnable") ? SC.GetValue<bool>("System.IsErrorReportEnable") : false;

        /// <summary>
        /// Returns 001 when System.EFEMNUM is not configured.
        /// </summary>
        public string EFemNum => SC.ContainsItem("System.EFEMNUM") ? SC.GetStringValue("System.EFEMNUM") : "001";

        /// <summary>
        /// When false (including when unconfigured), GetLpData1 encodes every load port as WS6
        /// instead of asking the port for its current wafer size.
        /// </summary>
        public bool IsEnableMultiWaferSize => SC.ContainsItem("System.IsEnableMultiWaferSize") ? SC.GetValue<bool>("System.IsEnableMultiWaferSize") : false;

        /// <summary>
        /// Only Alarm-level events are queued; MonitorErrorEvent later sends them one per timer
        /// tick.
        /// </summary>
        private void Instance_OnEvent(EventItem obj)
        {
            if (obj.Level == EventLevel.Alarm)
            {
                _eventError.Enqueue(obj);
            }
        }


        /// <summary>
        /// Creates a fresh status record for each module from GetInstallModules, replacing any
        /// earlier records and their initialized flags.
        /// </summary>
        public void SetEfemData()
        {
            foreach (var item in GetInstallModules())
            {
                _efemModuleStatus[item] = new EfemModuleStatus(item);
            }
        }

        /// <summary>
        /// Returns the same nine modules every time, whatever load ports or load locks
        /// DeviceManager lists.
        /// </summary>
        public IEnumerable<ModuleName> GetInstallModules()
        {
            List<ModuleName> installModules = new List<ModuleName>
            {
                ModuleName.System, ModuleName.Robot, ModuleName.Aligner1, ModuleName.LP1, ModuleName.LP2, ModuleName.LP3,  ModuleName.LP4, ModuleName.LLA, ModuleName.LLB
            };
            return installModules;
        }

        /// <summary>
        /// Modules without a record, for example before SetEfemData has run, are ignored.
        /// </summary>
        public void SetInitialize(ModuleName module, bool initialized)
        {
            if (_efemModuleStatus.ContainsKey(module))
            {
                _efemModuleStatus[module].IsInitialized = initialized;
            }
        }

        /// <summary>
        /// Publishes live status values and registers the Online and Offline operations; the
        /// lambdas are evaluated on each read or call, not here.
        /// </summary>
        private void Subscribe()
        {
            // Reports the socket state, not the handshake: it is true as soon as a client is
            // connected, even before ACK:READY/COMM.
            DATA.Subscribe($"Efem.IsCommunicationReady", () => fsm.State == (int)ServerState.Connected);
            DATA.Subscribe($"System.IsHold", () => IsSystemHold);
            DATA.Subscribe($"System.IsOnlineMode", () => IsOnlineMode);
            DATA.Subscribe($"System.ServerStatus", () => ((ServerState)fsm.State).ToString());

            // Returns true without switching when already online, and also when a route is
            // running, after only a warning; otherwise it returns whether the Online message could
            // be posted.
            OP.Subscribe("Online", (cmd, param) =>
            {
                if (IsOnlineMode)
                {
                    return true;
                }

                if (Singleton<RouteManager>.Instance.IsRunning)
                {
                    EV.PostWarningLog("Server", "System is busy, can not switch to online");
                    return true;
                }

                return CheckToPostMsg(MSG.Online);
            });

            // Returns true when already offline; otherwise it posts Offline, which every state
            // accepts.
            OP.Subscribe("Offline", (cmd, param) =>
            {
                if (!IsOnlineMode)
                {
                    return true;
                }

                return CheckToPostMsg(MSG.Offline);
            });
        }

        private void BuildTransitionTable()
        {
            // Online and Offline apply in every state and keep it, so switching mode never
            // disturbs the connection state.
            AnyStateTransition<Aitex.Core.RT.Fsm.FSM_STATE, MSG>(MSG.Offline, FsmSetOffline, FSM_STATE.SAME);
            AnyStateTransition<Aitex.Core.RT.Fsm.FSM_STATE, MSG>(MSG.Online, FsmSetOnline, FSM_STATE.SAME);

            // Entering Init starts the socket; the same handler runs for Reset while in Init, so a
            // failed start can be retried.
            EnterExitTransition<ServerState, Aitex.Core.RT.Fsm.FSM_MSG>(ServerState.Init, FsmEnterInit, FSM_MSG.NONE, null);
            Transition<ServerState, MSG>(ServerState.Init, MSG.Listening, null, ServerState.Listening);
            Transition<ServerState, MSG>(ServerState.Init, MSG.Reset, FsmEnterInit, ServerState.Init);

            // An Error while listening or connected returns to Init, whose enter action starts the
            // socket again.
            Transition<ServerState, MSG>(ServerState.Listening, MSG.Error, null, ServerState.Init);
            Transition<ServerState, MSG>(ServerState.Listening, MSG.NewSessionConnected, FsmNewSessionConnected, ServerState.Connected);

            Transition<ServerState, MSG>(ServerState.Connected, MSG.Disconnect, FsmDisconnect, ServerState.Listening);
            Transition<ServerState, MSG>(ServerState.Connected, MSG.Error, null, ServerState.Init);
            // A second connection while already connected replaces the session id and restarts the
            // handshake.
            Transition<ServerState, MSG>(ServerState.Connected, MSG.NewSessionConnected, FsmNewSessionConnected, ServerState.Connected);
            Transition<ServerState, MSG>(ServerState.Connected, MSG.ReceiveData, FsmReceiveData, ServerState.Connected);
            Transition<ServerState, MSG>(ServerState.Connected, MSG.SendData, FsmSendData, ServerState.Connected);
            // The periodic timer message drives FsmMonitor only while connected; nothing is polled
            // in the other states.
            Transition<ServerState, FSM_MSG>(ServerState.Connected, FSM_MSG.TIMER, FsmMonitor, ServerState.Connected);

        }

        /// <summary>
        /// Stops the socket if the entity is collected without Term having been called.
        /// </summary>
        ~EfemEntity()
        {
            _socket?.Stop();
        }

        /// <summary>
        /// Returns false when already held, so a caller can tell whether this call set the hold.
        /// </summary>
        public bool SetSystemHold()
        {
            if (IsSystemHold)
            {
                return false;
            }

            IsSystemHold = true;
            return true;
        }

        /// <summary>
        /// Always returns true; clearing a hold that is already clear is not treated as an error.
        /// </summary>
        public bool SetSystemUnHold()
        {
            if (!IsSystemHold)
            {
                return true;
            }

            IsSystemHold = false;
            return true;
        }

        /// <summary>
        /// Posts msg only when the current state has a transition for it; otherwise it logs a
        /// warning and returns false. SendMessage and the socket callbacks rely on this, so data
        /// arriving outside Connected is dropped with a warning rather than kept.
        /// </summary>
        public bool CheckToPostMsg(MSG msg)
        {
            if (!fsm.FindTransition(fsm.State, (int)msg))
            {
                EV.PostWarningLog("System", $"{Name} is in {(ServerState)fsm.State} state，can not do {msg}");
                return false;
            }

            PostMsg(msg);
            return true;
        }

        /// <summary>
        /// Same check as the overload above, with one parameter handed on to the transition handler
        /// as param[0].
        /// </summary>
        public bool CheckToPostMsg(MSG msg, object param1)
        {
            if (!fsm.FindTransition(fsm.State, (int)msg))
            {
                EV.PostWarningLog("System", $"{Name} is in {(ServerState)fsm.State} state，can not do {msg}");
                return false;
            }

            PostMsg(msg, param1);
            return true;
        }

        /// <summary>
        /// Starts a new session: it remembers the id, forgets the old session's tasks and clears
        /// IsCommunicationOk, so FsmMonitor begins resending INF:READY/COMM.
        /// </summary>
        private bool FsmNewSessionConnected(object[] param)
        {
            _sessionId = (string)param[0];
            _activeTaskList.Clear();
            IsCommunicationOk = false;
            if (IsOnlineMode)
            {
                var tower = DEVICE.GetDevice<IoSignalTower>("SignalTower");
                // 通信连接上后才能控制灯塔，确保通信重连后灯塔状态的正确性 
                tower.HostControl = true;
            }
            return true;
        }

        /// <summary>
        /// Returns false when the disconnect belongs to a session other than the current one, as
        /// after a newer client has connected.
        /// </summary>
        private bool FsmDisconnect(object[] param)
        {
            string sessionId = (string)param[0];
            if (sessionId != _sessionId)
            {
                return false;
            }

            return true;
        }

        private bool FsmEnterInit(object[] param)
        {
            string host = SC.GetStringValue("System.EfemServerLocalIp");
            int port = SC.GetValue<int>("System.EfemPortNumber");

            // Restarting the timer here makes the ready-message interval count from the socket
            // start.
            _sendReadyTimer.Start(0);

            if (string.IsNullOrEmpty(host))
                host = "127.0.0.1";

            if (_socket.Start(host, port))
            {
                PostMsg(MSG.Listening);
                return true;
            }

            return false;
        }

        private bool FsmSendData(object[] param)
        {
            // Reached only in Connected, through the SendData messages that SendMessage posts.
            _socket.Send((string)param[0]);
            return true;
        }

        /// <summary>
        /// Parses one received line, then handles it as an ACK, rejects it with NAK, ignores it as
        /// a duplicate, or starts a task and sends its reply. Any exception is logged and the
        /// method still returns true, so the machine stays Connected.
        /// </summary>
        private bool FsmReceiveData(object[] param)
        {
            try
            {
                commandrecive = (string)param[0];
                string msg = (string)param[0];

                // Splitting on all separators turns ACK:READY/COMM into [ACK, READY, COMM]:
                // element 0 is the command type, element 1 the command name, and the rest are
                // parameters.
                string[] commands = msg.Split(new[] { ':', '/', '>', '|', ';' }, StringSplitOptions.RemoveEmptyEntries);

                // A cassette id may itself contain separators, so the fourth element is replaced
                // by everything after the first 13 characters. For SET:CSTID/P1/AB:C, whose prefix
                // SET:CSTID/P1/ is 13 characters, this gives [SET, CSTID, P1, AB:C].
                if (msg.Contains("SET:CSTID"))
                {
                    commands = new[] { commands[0], commands[1], commands[2], msg.Remove(0, 13) };
                }

                EfemCommandType commandType;
                // An unknown type or command name is answered with NAK plus the text between the
                // first and second colon; for example, FOO:BAR/P1 gives NAK:BAR/P1.
                if (!Enum.TryParse(commands[0], out commandType))
                {
                    LOG.Write($"{msg} is not a valid EFEM message format");
                    SendMessage("NAK:" + msg.Split(new[] { ':' })[1]);
                    return true;
                }

                EfemCommand commandName;
                if (!Enum.TryParse(commands[1], out commandName))
                {
                    LOG.Write($"{msg} is not a valid EFEM message format");
                    SendMessage("NAK:" + msg.Split(new[] { ':' })[1]);
                    return true;
                }

                // Everything from the first colon on, e.g. :READY/COMM. Together with type and
                // name it identifies a command, both for matching ACKs and for spotting
                // duplicates.
                var commandData = msg.Substring(msg.IndexOf(':'));

                // special for comm ready
                if (commandType == EfemCommandType.ACK)
                {
                    // Only the first ACK:READY/COMM of a session completes the handshake; later
                    // ones fall through to the task matching below.
                    if (!IsCommunicationOk && msg == "ACK:READY/COMM")
                    {
                        IsCommunicationOk = true;
                        return true;
                    }
                    // Each active task whose data, type and name equal those of this ACK receives
                    // the parameters after the first two elements; tasks stay in the list until
                    // MonitorRunningTask ends them.
                    foreach (var task in _activeTaskList)
                    {
                        if (task.CommandData == commandData && task.CommandType == commandType && task.CommandName == commandName)
                        {
                            // remove first two command
                            task.Ack(commandType, commandName, commands.Skip(2).Take(commands.Length).ToArray());
                        }
                    }

                    return true;
                }

                // A known type and name that the factory cannot build are also answered with NAK.
                if (_factory.UnSupport(commandType, commandName))
                {
                    LOG.Write($"{msg} is not a valid EFEM message format");
                    SendMessage("NAK:" + msg.Split(new[] { ':' })[1]);
                    return true;
                }

                // The task is created before the duplicate check; when a matching task is already
                // active, the new one is discarded and no reply is sent.
                ITaskT newTask = _factory.Create(commandType, commandName);
                newTask.CommandData = commandData;


                foreach (var runningTask in _activeTaskList)
                {
                    if (runningTask.CommandData == commandData && runningTask.CommandType == commandType && runningTask.CommandName == commandName)
                    {
                        EV.PostWarningLog("EFEM", $"ignored {msg}, already active");
                        return true;
                    }
                }

                string reply;
                // Parameters are the elements after type and name. The reply is sent whether or
                // not Execute succeeds, but only a successful task is kept for ACK routing and
                // monitoring.
                if (newTask.Execute(out reply, msg, commands.Skip(2).Take(commands.Length).ToArray()))
                {
                    _activeTaskList.Add(newTask);
                }

                SendMessage(reply);

            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }
            return true;
        }

        /// <summary>
        /// Leaves the server state unchanged; it marks online mode, hands the signal tower to the
        /// host and resets the tower.
        /// </summary>
        private bool FsmSetOnline(object[] param)
        {
            IsOnlineMode = true;

            var tower = DEVICE.GetDevice<IoSignalTower>("SignalTower");
            tower.HostControl = true;           //进入Online锁定灯塔
            tower.Reset();

            return true;
        }

        /// <summary>
        /// Leaves the server state unchanged; while offline, bit 13 of the system word is always 0
        /// and new sessions no longer take the tower.
        /// </summary>
        private bool FsmSetOffline(object[] param)
        {
            IsOnlineMode = false;

            var tower = DEVICE.GetDevice<IoSignalTower>("SignalTower");
            tower.HostControl = false; //进入INTERACTIVE时需要灯塔响应界面，退出Online解锁灯塔
            tower.Reset();

            return true;
        }

        /// <summary>
        /// The socket callbacks only post messages, and the work happens in the matching
        /// transitions; a callback arriving in a state without that transition is logged and
        /// dropped.
        /// </summary>
        public void OnConnected(string sessionId)
        {
            CheckToPostMsg(MSG.NewSessionConnected, sessionId);
        }

        public void OnDisconnected(string sessionId)
        {
            CheckToPostMsg(MSG.Disconnect, sessionId);
        }

        public void OnReceived(string msg)
        {
            CheckToPostMsg(MSG.ReceiveData, msg);
        }

        /// <summary>
        /// Before the handshake, any message other than the ready message is dropped silently. The
        /// posted SendData is then checked against the state, so outside Connected it is dropped
        /// with a warning.
        /// </summary>
        public void SendMessage(string msg)
        {
            // ready sending should be post immediately, do not wait for COMM ACK
            if (IsCommunicationOk || msg == "INF:READY/COMM")
            {
                CheckToPostMsg(MSG.SendData, msg);
            }
        }

        /// <summary>
        /// Runs on each timer tick while connected. Before the handshake, it resends INF:READY/COMM
        /// once Server.SendReadyInterval has elapsed and returns. After the handshake, it ends
        /// finished tasks and then sends queued alarms and changed status words.
        /// </summary>
        private bool FsmMonitor(object[] objs)
        {
            if (!IsCommunicationOk)
            {
                if (_sendReadyTimer.GetElapseTime() > SC.GetValue<int>("Server.SendReadyInterval"))
                {
                    _sendReadyTimer.Start(0);
                    SendMessage("INF:READY/COMM");
                }
                return true;
            }

            MonitorRunningTask();
            MonitorEvent();

            return true;
        }

        /// <summary>
        /// Tasks without info messages are ended on the next tick. For the others, a value from
        /// Monitor means the task is done, so its message is sent and the loop stops. At most one
        /// such task finishes per tick, and later tasks wait for the next tick. Removal happens
        /// after the loop because a List cannot be changed while it is enumerated.
        /// </summary>
        private void MonitorRunningTask()
        {
            var endTasks = new List<ITaskT>();
            foreach (var task in _activeTaskList)
            {
                if (!task.HasInfoMessage)
                {
                    endTasks.Add(task);
                }
                else
                {
                    string msg = string.Empty;
                    if (task.Monitor(out msg).HasValue)
                    {
                        SendMessage(msg);
                        endTasks.Add(task);
                        break;
                    }
                }
            }

            if (endTasks.Any())
            {
                foreach (var ac in endTasks)
                {
                    _activeTaskList.Remove(ac);
                }
            }
        }

        private void MonitorEvent()
        {
            MonitorSigStatEvent();
            MonitorErrorEvent();
        }

        /// <summary>
        /// Sends at most one queued alarm per tick, and only when System.IsErrorReportEnable is
        /// set; while reporting is off, alarms stay queued.
        /// </summary>
        private void MonitorErrorEvent()
        {
            if (IsErrorReportEnable && _eventError != null && _eventError.Count > 0)
            {
                EventItem eve;
                if (_eventError.TryDequeue(out eve))
                {
                    // A source containing Robot becomes ROB, and a source containing LP has every
                    // L removed, so LP1 becomes P1. The LP rule wins when both match, and anything
                    // else stays System, giving e.g. INF:ERROR/description/P1.
                    string source = "System";
                    if (eve.Source.Contains("Robot")) source = "ROB";

                    if (eve.Source.Contains("LP"))
                        source = eve.Source.Replace("L", "");

                    string msg = $"INF:ERROR/{eve.Description}/{source}";
                    SendMessage(msg);
                }
            }
        }

        /// <summary>
        /// Sends EVT:SIGSTAT for System, P1 and P2 when their words change, filtered by which event
        /// groups the System entity has enabled.
        /// </summary>
        private void MonitorSigStatEvent()
        {
            // Nothing is reported unless the ALL group is enabled. PORT then gates keys starting
            // with P, and SYSTEM gates the System key, which matches the case-insensitive SYS
            // prefix.
            var checkSystemEvent = ((SystemServerModule)Singleton<EntityFactory>.Instance.GetEntity("System")).IsEventEnabled(EfemEventType.ALL);
            if (!checkSystemEvent) return;
            var checkSigStat = ((SystemServerModule)Singleton<EntityFactory>.Instance.GetEntity("System")).IsEventEnabled(EfemEventType.PORT);
            var checkSys = ((SystemServerModule)Singleton<EntityFactory>.Instance.GetEntity("System")).IsEventEnabled(EfemEventType.SYSTEM);

            var sigStatData = GetSigStatData();
            if (sigStatData == null) return;
            foreach (var item in sigStatData)
            {
                if (item.Key.StartsWith("P") && !checkSigStat)
                {
                    continue;
                }
                if (item.Key.StartsWith("SYS", StringComparison.OrdinalIgnoreCase) && !checkSys)
                {
                    continue;
                }

                // The System key maps to ModuleName.System through the fallback, since the
                // converter knows only SYS.
                var port = ProtocolName2ModuleName(item.Key);

                // Modules not yet initialized report nothing; the indexer throws if SetEfemData
                // has not created the record.
                if (!_efemModuleStatus[port].IsInitialized)
                {
                    continue;
                }

                // While the initialized trigger reports Q, its CLK is driven and the cached words
                // are dropped, so the next reading is treated as a change.
                if (_efemModuleStatus[port].TrigInitialized.Q)
                {
                    _efemModuleStatus[port].TrigInitialized.CLK = true;
                    _sigData.Remove(item.Key);
                    continue;
                }

                // Unchanged pairs are skipped. A changed pair is cached even when the condition
                // below keeps it from being sent, so it is not sent later unless it changes again.
                if (_sigData.ContainsKey(item.Key) && _sigData[item.Key].Item1 == item.Value.Item1
                    && _sigData[item.Key].Item2 == item.Value.Item2)
                {
                    continue;
                }
                else
                {
                    _sigData[item.Key] = item.Value;
                }
                // P1 and P2 are held back while the last received message contains INIT/SYSTEM,
                // and the System key is always sent. For example, words 0x2C9 and 0 on P1 give
                // EVT:SIGSTAT/P1/000002C9/00000000.
                if ((!commandrecive.Contains("INIT/SYSTEM") && (item.Key.Equals("P1") || item.Key.Equals("P2"))) || item.Key.Equals("System"))
                    SendMessage($"EVT:SIGSTAT/{item.Key}/{_sigData[item.Key].Item1:X8}/{_sigData[item.Key].Item2:X8}");
            }
        }

        /// <summary>
        /// Builds the word pairs keyed System, P1 and P2; with LoadPortQuantity 1, the P2 entry is
        /// left out.
        /// </summary>
        public Dictionary<string, Tuple<uint, uint>> GetSigStatData()
        {
            Dictionary<string, Tuple<uint, uint>> sigstatData = new Dictionary<string, Tuple<uint, uint>>();
            var modules = new[]
            {
                    ModuleName.System,
                    ModuleName.LP1,
                    ModuleName.LP2
                };

            foreach (var item in modules)
            {
                // A missing LoadPortQuantity counts as 0, which keeps P2 in the result.
                if (DeviceDefineManager.Instance.GetValue<int>("LoadPortQuantity").GetValueOrDefault() == 1)
                {
                    if (item != ModuleName.LP2)
                        sigstatData[ModuleName2ProtocolName(item)] =
                        Tuple.Create(GetSigStatData1(item), GetSigStatData2(item));
                }
                else
                {
                    sigstatData[ModuleName2ProtocolName(item)] =
                    Tuple.Create(GetSigStatData1(item), GetSigStatData2(item));
                }

            }

            return sigstatData;
        }

        /// <summary>
        /// Maps P1, P2 and SYS; any other text, including System, gives ModuleName.System.
        /// </summary>
        private ModuleName ProtocolName2ModuleName(string protocol)
        {
            ModuleName module = ModuleName.System;

            var converter = new Dictionary<string, ModuleName>
            {
                 { "P1", ModuleName.LP1 },
                 { "P2", ModuleName.LP2 },
                 { "SYS", ModuleName.System }
            };

            if (converter.ContainsKey(protocol))
                module = converter[protocol];

            return module;
        }

        /// <summary>
        /// Nothing to prepare here; the socket is started by the Init enter action.
        /// </summary>
        protected override bool Init()
        {
            return true;
        }

        /// <summary>
        /// Stops the socket when the entity terminates.
        /// </summary>
        protected override void Term()
        {
            if (_socket != null)
                _socket.Stop();
        }

        /// <summary>
        /// Every msg value takes the default branch: it succeeds with an empty reason when the
        /// current state has a transition for msg, and otherwise returns false with a reason naming
        /// the state and message.
        /// </summary>
        public bool Check(int msg, out string reason, params object[] args)
        {
            switch (msg)
            {
                default:

                    if (!fsm.FindTransition(fsm.State, msg))
                    {
                        reason = $"{Name} is in {(ServerState)fsm.State} state，can not do {(MSG)msg}";
                        return false;
                    }

                    reason = "";
                    return true;
            }
        }
        public void Reset()
        {
            if (fsm.State == (int)ServerState.Init)
            {
                string host = SC.GetStringValue("System.EfemServerLocalIp");
                int port = SC.GetValue<int>("System.EfemPortNumber");

                _sendReadyTimer.Start(0);

                if (_socket.Start(host, port))
                {
                    PostMsg(MSG.Listening);
                }
            }
        }

        /// <summary>
        /// False when System.IsSlotShowOpposite is not configured.
        /// </summary>
        public bool IsSlotShowOpposite => SC.ContainsItem("System.IsSlotShowOpposite") ? SC.GetValue<bool>("System.IsSlotShowOpposite") : false;

        /// <summary>
        /// Sends EVT:MAPDT with one digit per valid slot, from slot index 0 upwards: Empty 0,
        /// Normal 1, DoubleInserted 3, Bypass 4, Processed 7, Reserved 8. A status not listed adds
        /// no digit, which shortens the string. The wafer array must have at least ValidSlotsNumber
        /// entries.
        /// </summary>
        public void SendMapEvent(LoadPortBaseDevice lp)
        {
          
           
            var wafers = Singleton<WaferManager>.Instance.GetWafers(lp.Name.Converter());
            string lits = "";
            for (int i = 0; i < lp.ValidSlotsNumber; i++)
            {
                switch (wafers[i].Status)
                {
                    case WaferStatus.Empty:
                        lits += "0";
                        break;
                    case WaferStatus.Normal:
                        lits += "1";
                        break;
                    case WaferStatus.DoubleInserted:
                        lits += "3";
                        break;
                    case WaferStatus.Processed:
                        lits += "7";//7代表晶圆已处理（镜子光盘那种情况）
                        break;
                    case WaferStatus.Reserved:
                        lits += "8";//8代表预留状态（有晶圆但是未进行对中）
                        break;
                    case WaferStatus.Bypass:
                        lits += "4";
                        break;
                }

            }
            // A load port in error sends an empty map, EVT:MAPDT/P1/; otherwise three slots
            // Normal, Empty and DoubleInserted give EVT:MAPDT/P1/103.
            var master = lits;
            if (lp.IsError)
            {
                master = string.Empty;
            }
            var msg = $"EVT:MAPDT/{ModuleName2ProtocolName(lp.Name.Converter())}/{master}";
            SendMessage(msg);

        }
        /// <summary>
        /// Same slot encoding for a buffer station, but with no error check, so the map is always
        /// sent. The name comes from ModuleName2ProtocolName, which returns System for any module
        /// outside LP1–LP10 and LLA–LLH.
        /// </summary>
        public void SendMapEvent(BufferStation lp)
        {
            
            var wafers = Singleton<WaferManager>.Instance.GetWafers(lp.Name.Converter());
            string lits = "";
            for (int i = 0; i < lp.ValidSlotsNumber; i++)
            {
                switch (wafers[i].Status)
                {
                    case WaferStatus.Empty:
                        lits += "0";
                        break;
                    case WaferStatus.Normal:
                        lits += "1";
                        break;
                    case WaferStatus.DoubleInserted:
                        lits += "3";
                        break;
                    case WaferStatus.Processed:
                        lits += "7";//7代表晶圆已处理（镜子光盘那种情况）
                        break;
                    case WaferStatus.Reserved:
                        lits += "8";//8代表预留状态（有晶圆但是未进行对中）
                        break;
                    case WaferStatus.Bypass:
                        lits += "4";
                        break;
                }

            }
            var msg = $"EVT:MAPDT/{ModuleName2ProtocolName(lp.Name.Converter())}/{lits}";
                SendMessage(msg);
           
        }

        /// <summary>
        /// send either when event or inquiry
        /// </summary>
        public void SendSigStatEvent(ModuleName module)
        {
            // Sends the current words unconditionally; it neither reads nor updates the change
            // cache used by MonitorSigStatEvent.
            uint data1 = GetSigStatData1(module);
            uint data2 = GetSigStatData2(module);
            string result = string.Empty;
            result = $"EVT:SIGSTAT/{ModuleName2ProtocolName(module)}/{data1:X8}/{data2:X8}";// data1 : 8b, data2 : 8b
            SendMessage(result);
        }


        /// <summary>
        /// Word 1 by device name. For a load port name (P1–P4 or LP1–LP4), it combines the port
        /// bits in the low bits with the E84 input bits in 24–31, and a missing device contributes
        /// 0. A load lock name gives the load lock bits, and any other name gives the system bits.
        /// </summary>
        public uint GetSigStatData1(string device)
        {
            uint data1 = 0;
            if (IsLoadPort(device))
            {
                var lp = DEVICE.GetDevice<LoadPortBaseDevice>(device);
                if (lp != null)
                {
                    data1 |= GetLpData1(lp);
                }
                var e84Lp = DEVICE.GetDevice<E84Passiver>(GetE84LpName(device));
                if (e84Lp != null)
                {
                    data1 |= GetE84Data1(e84Lp);
                }
            }
            else if (device.Converter().IsLoadLock())
            {
                data1 = GetLlData1();
            }
            else
            {
                data1 = GetSystemData1();
            }

            return data1;
        }

        /// <summary>
        /// Same as the string overload but keyed by ModuleName; the enum's IsLoadPort decides the
        /// load port branch here.
        /// </summary>
        public uint GetSigStatData1(ModuleName module)
        {
            uint data1 = 0;
            if (module.IsLoadPort())
            {
                var lp = DEVICE.GetDevice<LoadPortBaseDevice>(module.ToString());
                if (lp != null)
                {
                    data1 |= GetLpData1(lp);
                }
                var e84Lp = DEVICE.GetDevice<E84Passiver>(GetE84LpName(module.ToString()));
                if (e84Lp != null)
                {
                    data1 |= GetE84Data1(e84Lp);
                }
            }
            else if (module.IsLoadLock())
            {
                data1 = GetLlData1();
            }
            else
            {
                data1 = GetSystemData1();
            }

            return data1;
        }

        /// <summary>
        /// Word 2 by device name: port indicator bits plus E84 output bits for load ports, 0 for
        /// load locks, and signal tower bits otherwise.
        /// </summary>
        public uint GetSigStatData2(string device)
        {
            uint data2 = 0;
            if (IsLoadPort(device))
            {
                var lp = DEVICE.GetDevice<LoadPortBaseDevice>(device);
                if (lp != null)
                {
                    data2 |= GetLpData2(lp);
                }
                var e84Lp = DEVICE.GetDevice<E84Passiver>(GetE84LpName(device));
                if (e84Lp != null)
                {
                    data2 |= GetE84Data2(e84Lp);
                }
            }
            else if (device.Converter().IsLoadLock())
            {
                data2 = GetLlData2();
            }
            else
            {
                data2 = GetSystemData2();
            }

            return data2;
        }

        /// <summary>
        /// ModuleName form of the word 2 lookup, with the same branches as the string overload.
        /// </summary>
        public uint GetSigStatData2(ModuleName module)
        {
            uint data2 = 0;
            if(module.IsLoadPort())
            {
                var lp = DEVICE.GetDevice<LoadPortBaseDevice>(module.ToString());
                if (lp != null)
                {
                    data2 |= GetLpData2(lp);
                }
                var e84Lp = DEVICE.GetDevice<E84Passiver>(GetE84LpName(module.ToString()));
                if (e84Lp != null)
                {
                    data2 |= GetE84Data2(e84Lp);
                }
            }
            else if (module.IsLoadLock())
            {
                data2 = GetLlData2();
            }
            else
            {
                data2 = GetSystemData2();
            }

            return data2;
        }

        /// <summary>
        /// Port word 1. Example: placed, present, clamped, WS6, not protruding, no error and SMIF
        /// sensors off gives 0x1 | 0x8 | 0xC0 | 0x200 = 0x2C9.
        /// </summary>
        private uint GetLpData1(LoadPortBaseDevice lp)
        {
            uint data = 0;
            if (lp != null)
            {
                data |= (uint)(lp.IsPlacement ? 1 : 0);             // 1b : Carrier Exist
                data |= (uint)(!lp.IsPresent ? 1 << 1 : 0);                 // 1b : Carrier Open
                data |= (uint)((lp.ClampState == FoupClampState.Clamp) ? 1 << 3 : 0);              // 1b : Carrier Clamp
                #region size
                // Size code in bits 6–8: WS3 0x180, WS4 0x140, WS6 0xC0, WS8 0x1C0; any other size
                // sets none of them.
                switch (IsEnableMultiWaferSize ? lp.GetCurrentWaferSize() : WaferSize.WS6)
                {
                    case WaferSize.WS3:
                        data |= 1 << 7;
                        data |= 1 << 8; break;
                    case WaferSize.WS4:
                        data |= 1 << 6;
                        data |= 1 << 8; break;
                    case WaferSize.WS6:
                        data |= 1 << 6;
                        data |= 1 << 7; break;
                    case WaferSize.WS8:
                        data |= 1 << 6;
                        data |= 1 << 7;
                        data |= 1 << 8; break;
                }
                #endregion

                // Bit 9 is set when the wafer is not protruding.
                data |= (uint)((!lp.IsWaferProtrude) ? 1 << 9 : 0);                             // 1b : Transfer Blocked


            
                data |= (uint)((lp.IsError || lp.CurrentState == LoadPortStateEnum.Error) ? 1 << 10 : 0);                              // 1b : Load Port Error
                // Only a port named LP1 reads the first pair of SMIF sensors, and every other port
                // name reads the second pair; a missing sensor leaves the bit at 0.
                data |= (uint)(lp.Name == "LP1" ? DeviceModel.SensorSMIF1PODOPEN!=null ?(DeviceModel.SensorSMIF1PODOPEN.Value?1<<11:0):0 :  DeviceModel.SensorSMIF2PODOPEN != null ?(DeviceModel.SensorSMIF2PODOPEN.Value ? 1 << 11 : 0):0);                              // 1b : SMIF Pod Open
                data |= (uint)(lp.Name == "LP1" ? DeviceModel.SensorSMIF1READY != null ?(DeviceModel.SensorSMIF1READY.Value ? 1 << 12 : 0):0  : DeviceModel.SensorSMIF2READY != null ?(DeviceModel.SensorSMIF2READY.Value ? 1 << 12 : 0):0);                              // 1b : SMIF Ready
 

            }
            return data;
        }

        /// <summary>
        /// Port word 2: one bit per indicator in bits 0–8, each set only when that indicator is On.
        /// </summary>
        private uint GetLpData2(LoadPortBaseDevice lp)
        {
            uint data = 0;
            if (lp != null)
            {
                #region 新TOWER取消了部分

                data |= (uint)(lp.IndicatiorPresence == IndicatorState.On ? 1 : 0);                            // 1b : Indicator Present
                data |= (uint)(lp.IndicatiorPlacement == IndicatorState.On ? 1 << 1 : 0);                            // 1b : Indicator Placement
                data |= (uint)(lp.IndicatiorLoad == IndicatorState.On ? 1 << 2 : 0);                            // 1b : Indicator Load
                data |= (uint)(lp.IndicatiorUnload == IndicatorState.On ? 1 << 3 : 0);                            // 1b : Indicator Unload
                data |= (uint)(lp.IndicatiorManualMode == IndicatorState.On ? 1 << 4 : 0);                            // 1b : Indicator Manual Mode
                data |= (uint)(lp.IndicatorAlarm == IndicatorState.On ? 1 << 5 : 0);                            // 1b : Indicator Alarm
                data |= (uint)(lp.IndicatiorClampUnclamp == IndicatorState.On ? 1 << 6 : 0);                            // 1b : Indicator Clamp/Unclamp
                data |= (uint)(lp.IndicatiorDockUndock == IndicatorState.On ? 1 << 7 : 0);                            // 1b : Indicator Dock/Undock
                data |= (uint)(lp.IndicatiorOpAccess == IndicatorState.On ? 1 << 8 : 0);                            // 1b : N/A  -- Operator Access
                #endregion
            }
            return data;
        }

        /// <summary>
        /// E84 input bits occupy 24–31, with bit 27 unused, so OR-ing them into word 1 cannot
        /// collide with the port bits. 1 &lt;&lt; 31 is a negative int, and the unchecked cast to
        /// uint gives 0x80000000.
        /// </summary>
        private uint GetE84Data1(E84Passiver e84Lp)
        {
            uint data = 0;
            if (e84Lp != null)
            {
                data |= (uint)(e84Lp.DiValid ? 1 << 24 : 0);                            // 1b : DI_VALID
                data |= (uint)(e84Lp.DiCS0 ? 1 << 25 : 0);                              // 1b : DI_CS_0
                data |= (uint)(e84Lp.DiCS1 ? 1 << 26 : 0);                              // 1b : DI_CS_1
                data |= (uint)(e84Lp.DiTrReq ? 1 << 28 : 0);                            // 1b : DI_TR_REQ
                data |= (uint)(e84Lp.DiBusy ? 1 << 29 : 0);                             // 1b : DI_BUSY
                data |= (uint)(e84Lp.DiCompt ? 1 << 30 : 0);                            // 1b : DI_COMPT
                data |= (uint)(e84Lp.DiCont ? 1 << 31 : 0);                             // 1b : DI_CONT
            }
            return data;
        }

        /// <summary>
        /// E84 output bits in word 2 are 24, 25, 27, 30 and 31, above the indicator bits 0–8.
        /// </summary>
        private uint GetE84Data2(E84Passiver e84Lp)
        {
            uint data = 0;
            if (e84Lp != null)
            {
                data |= (uint)(e84Lp.DoLoadReq ? 1 << 24 : 0);                          // 1b : DO_LD_REQ
                data |= (uint)(e84Lp.DoUnloadReq ? 1 << 25 : 0);                        // 1b : DO_ULD_REQ
                data |= (uint)(e84Lp.DoReady ? 1 << 27 : 0);                            // 1b : DO_READY
                data |= (uint)(e84Lp.DoHOAvbl ? 1 << 30 : 0);                            // 1b : DO HOAVBL
                data |= (uint)(e84Lp.DoES ? 1 << 31 : 0);                               // 1b : N/A  -- DO ES
            }
            return data;
        }

        /// <summary>
        /// System word 1, built from I/O sensors, the robot and the buffer stations. Most sensors
        /// that are not configured leave their bit at 0. Water flow, water leak and the CST door
        /// instead report 1, and bits 12 and 14 are always 1.
        /// </summary>
        private uint GetSystemData1()
        {
            uint data = 0;

            if (DeviceModel.SensorVACPressureSW != null)
                data |= (uint)(DeviceModel.SensorVACPressureSW.Value ? 1 : 0);                            // 1b : VAC Pressure Switch
            if (DeviceModel.SensorIONCDAPressureSW != null)
                data |= (uint)(DeviceModel.SensorIONCDAPressureSW.Value ? 1 << 1 : 0);                    // 1b : ION CDA Pressure Switch
            if (DeviceModel.SensorCDAPressureSW != null)
                data |= (uint)(DeviceModel.SensorCDAPressureSW.Value ? 1 << 2 : 0);                       // 1b : CDA Pressure Switch
            // A missing water flow or water leak sensor sets its bit as if the sensor read true.
            data |= (uint)(DeviceModel.SensorWaterFlowSW != null ? (DeviceModel.SensorWaterFlowSW.Value ? 1 << 4 : 0) : 1 << 4);                              // 1b : Water Flow
            data |= (uint)(DeviceModel.SensorWaterLeakSW != null ? (DeviceModel.SensorWaterLeakSW.Value ? 1 << 5 : 0) : 1 << 5);                              // 1b : Water Leak Switch 正逻辑接点为假，手段解除时的状态呀，为0表示漏水
            // The side door sensor value is inverted when EfemDoorOpenSignal is set.
            if (DeviceModel.SensorEFEMSideDoorClosed != null)
                data |= (uint)((_EfemDoorOpen ? !DeviceModel.SensorEFEMSideDoorClosed.Value : DeviceModel.SensorEFEMSideDoorClosed.Value) ? 1 << 6 : 0);                    // 1b : EFEM Side Door 侧门关闭则工作
            // The FFU alarm sensor feeds both bit 7 and bit 11.
            if (DeviceModel.SensorFFUalarm != null)
                data |= (uint)(DeviceModel.SensorFFUalarm.Value ? 1 << 7 : 0);                            // 1b : FFU Alarm EFEM外置的FFU的RUN/ALARM感应器

            // Evaluated only when the ionizer trigger exists; bit 10 is then set when the trigger
            // is true, and otherwise follows the ion alarm signal sensor.
            if (DeviceModel.TrigIonizerInterrupt != null)
                data |= (uint)((DeviceModel.TrigIonizerInterrupt != null ? DeviceModel.TrigIonizerInterrupt.Value ? 1 << 10 : DeviceModel.SensorIONAlarmSIGNAL.Value ? 1 << 10 : 0 : DeviceModel.SensorIONAlarmSIGNAL.Value ? 1 << 10 : 0));                        // 1b : Ion Alarm Status

            if (DeviceModel.SensorFFUalarm != null)
            data |= (uint)(DeviceModel.SensorFFUalarm.Value?1<<11:0);                                     // 1b : FFU Alarm
            data |=1<<12;                                                                                    //防止别的程序报错先默认1
            if (DeviceModel.SensorMaintenanceMode != null)
            {
                // Bit 13 needs both the maintenance sensor, optionally inverted, and online mode;
                // while offline it is always 0.
                bool maintenance =(_MaintenanceMode?!DeviceModel.SensorMaintenanceMode.Value:DeviceModel.SensorMaintenanceMode.Value)&& IsOnlineMode;
                data |= (uint)(maintenance ? 1 << 13 : 0); // 1b : Maintenance mode enable
            }

            data |=1<<14;                                                                                        //后门开关

            data |= (uint)(DeviceModel.SensorGratingSensorIN1 == null ? 0 : (DeviceModel.SensorGratingSensorIN1.Value ? 1 << 15 : 0));                     // 1b : Light screen光栅

            // The Robot device is used without a null check, so it must be defined.
            var robot = DEVICE.GetDevice<RobotBaseDevice>(ModuleName.Robot.ToString());
            // Bit 16 is set when the robot reports an error or is in the FatalError state.
            data |= (uint)((robot.IsError || robot.RobotState == RobotStateEnum.FatalError) ? 1 << 16 : 0);                                                // 1b : Robot Error


            // A missing buffer station leaves its bit (17 or 18) at 0.
            var bufferA = DEVICE.GetDevice<BufferStation>(ModuleName.BufferA.ToString());
            data |= (uint)(bufferA != null && bufferA.MapError ? 1 << 17 : 0);

            var bufferB = DEVICE.GetDevice<BufferStation>(ModuleName.BufferB.ToString());
            data |= (uint)(bufferB != null && bufferB.MapError ? 1 << 18 : 0);

            // A missing CST door sensor sets bit 19 as if the sensor read true.
            data |= (uint)((DeviceModel.SensorCstDoorClosed == null ? 1 << 19 : (DeviceModel.SensorCstDoorClosed.Value ? 1 << 19 : 0)));                    //1b : CST门关闭 碟盘CST门关闭则工作

            // Bits 20–23 come from the PM interlock and robot-not-extend sensors, and a missing
            // sensor gives 0.
            data |= (uint)((DeviceModel.SensorPMASystemInterlock == null ? 0 : DeviceModel.SensorPMASystemInterlock.Value ? 1 << 20 : 0));             // PMA状态

            data |= (uint)((DeviceModel.SensorPMBSystemInterlock == null ? 0 : DeviceModel.SensorPMBSystemInterlock.Value ? 1 << 21 : 0));             // PMB状态

            data |= (uint)((DeviceModel.SensorRBNotExtendPMA == null ? 0 : DeviceModel.SensorRBNotExtendPMA.Value ? 1 << 22 : 0));                       // 1b : Robot Not Extend PMA状态

            data |= (uint)((DeviceModel.SensorRBNotExtendPMB == null ? 0 : DeviceModel.SensorRBNotExtendPMB.Value ? 1 << 23 : 0));                       // 1b : Robot Not Extend PMB状态

            return data;
        }

        /// <summary>
        /// Signal tower word 2: bits 0–4 are On and bits 5–9 are Blink for red, green, yellow, blue
        /// and white, and bits 10 and 11 are the two buzzers On. Example: green On and yellow
        /// blinking gives 0x2 | 0x80 = 0x82. Without a signal tower, the word is 0.
        /// </summary>
        private uint GetSystemData2()
        {
            uint data = 0;
            if (DeviceModel.SignalTower != null)
            {
                if (DeviceModel.SignalTower.Red != null) data |= (uint)(DeviceModel.SignalTower.Red.StateSetPoint == TowerLightStatus.On ? 1 << 0 : 0);                           // 1b : Red ON/OFF
                if (DeviceModel.SignalTower.Green != null) data |= (uint)(DeviceModel.SignalTower.Green.StateSetPoint == TowerLightStatus.On ? 1 << 1 : 0);                         // 1b : Green ON/OFF
                if (DeviceModel.SignalTower.Yellow != null) data |= (uint)(DeviceModel.SignalTower.Yellow.StateSetPoint == TowerLightStatus.On ? 1 << 2 : 0);                       // 1b : Yellow ON/OFF
                if (DeviceModel.SignalTower.Blue != null) data |= (uint)(DeviceModel.SignalTower.Blue.StateSetPoint == TowerLightStatus.On ? 1 << 3 : 0);                         // 1b : Blue ON/OFF
                if (DeviceModel.SignalTower.White != null) data |= (uint)(DeviceModel.SignalTower.White.StateSetPoint == TowerLightStatus.On ? 1 << 4 : 0);                        // 1b : White ON/OFF

                if (DeviceModel.SignalTower.Red != null) data |= (uint)(DeviceModel.SignalTower.Red.StateSetPoint == TowerLightStatus.Blink ? 1 << 5 : 0);                         // 1b : Red Blinking
                if (DeviceModel.SignalTower.Green != null) data |= (uint)(DeviceModel.SignalTower.Green.StateSetPoint == TowerLightStatus.Blink ? 1 << 6 : 0);                       // 1b : Green Blinking
                if (DeviceModel.SignalTower.Yellow != null) data |= (uint)(DeviceModel.SignalTower.Yellow.StateSetPoint == TowerLightStatus.Blink ? 1 << 7 : 0);                     // 1b : Yellow Blinking
                if (DeviceModel.SignalTower.Blue != null) data |= (uint)(DeviceModel.SignalTower.Blue.StateSetPoint == TowerLightStatus.Blink ? 1 << 8 : 0);                       // 1b : Blue Blinking
                if (DeviceModel.SignalTower.White != null) data |= (uint)(DeviceModel.SignalTower.White.StateSetPoint == TowerLightStatus.Blink ? 1 << 9 : 0);                      // 1b : White Blinking
                if (DeviceModel.SignalTower.Buzzer1 != null) data |= (uint)(DeviceModel.SignalTower.Buzzer1.StateSetPoint == TowerLightStatus.On ? 1 << 10 : 0);                       // 1b : Buzzer1 ON/OFF
                if (DeviceModel.SignalTower.Buzzer2 != null) data |= (uint)(DeviceModel.SignalTower.Buzzer2.StateSetPoint == TowerLightStatus.On ? 1 << 11 : 0);                       // 1b : Buzzer2 ON/OFF
            }
            return data;
        }

        /// <summary>
        /// Reads the static LoadLockDevice door states, so every load lock name gives the same
        /// word: bit 4 when the ATM door is opened, bit 5 when the VTM door is opened.
        /// </summary>
        private uint GetLlData1()
        {
            uint data = 0;
            data |= (uint)(LoadLockDevice.LoadLockAtmDoorState == LoadLockDoorState.Opened ? 1 << 4 : 0);                // 1b : LL ATM DOOR Open
            data |= (uint)(LoadLockDevice.LoadLockVtmDoorState == LoadLockDoorState.Opened ? 1 << 5 : 0);
            return data;
        }

        /// <summary>
        /// Load lock word 2 sets no bits and is always 0.
        /// </summary>
        private uint GetLlData2()
        {
            uint data = 0;

            return data;
        }

        /// <summary>
        /// Recognizes only ports 1–4, in either P or LP form; P5 and above fall through to the load
        /// lock or system branches of the string lookups.
        /// </summary>
        private bool IsLoadPort(string device)
        {
            if (device == "P1" || device == "P2" || device == "P3" || device == "P4" || device == "LP1" || device == "LP2" || device == "LP3" || device == "LP4")
            {
                return true;
            }
            return false;
        }

        #region test

        /// <summary>
        /// Maps P1–P10 or LP1–LP10 to the matching E84 device name; any other name gives an empty
        /// string.
        /// </summary>
        public string GetE84LpName(string device)
        {
            string portName = string.Empty;
            switch (device)
            {
                case "P1":
                case "LP1":
                    portName = "Loadport1E84";
                    break;
                case "P2":
                case "LP2":
                    portName = "Loadport2E84";
                    break;
                case "P3":
                case "LP3":
                    portName = "Loadport3E84";
                    break;
                case "P4":
                case "LP4":
                    portName = "Loadport4E84";
                    break;
                case "P5":
                case "LP5":
                    portName = "Loadport5E84";
                    break;
                case "P6":
                case "LP6":
                    portName = "Loadport6E84";
                    break;
                case "P7":
                case "LP7":
                    portName = "Loadport7E84";
                    break;
                case "P8":
                case "LP8":
                    portName = "Loadport8E84";
                    break;
                case "P9":
                case "LP9":
                    portName = "Loadport9E84";
                    break;
                case "P10":
                case "LP10":
                    portName = "Loadport10E84";
                    break;
                default:
                    break;
            }

            return portName;
        }
        #endregion

        /// <summary>
        /// LP1–LP10 become P1–P10, LLA–LLH keep their names, and every other module, such as Robot
        /// or Aligner1, becomes System.
        /// </summary>
        private string ModuleName2ProtocolName(ModuleName module)
        {
            string portName = "System";

            switch (module)
            {
                case ModuleName.LP1:
                    portName = "P1";
                    break;
                case ModuleName.LP2:
                    portName = "P2";
                    break;
                case ModuleName.LP3:
                    portName = "P3";
                    break;
                case ModuleName.LP4:
                    portName = "P4";
                    break;
                case ModuleName.LP5:
                    portName = "P5";
                    break;
                case ModuleName.LP6:
                    portName = "P6";
                    break;
                case ModuleName.LP7:
                    portName = "P7";
                    break;
                case ModuleName.LP8:
                    portName = "P8";
                    break;
                case ModuleName.LP9:
                    portName = "P9";
                    break;
                case ModuleName.LP10:
                    portName = "P10";
                    break;
                case ModuleName.LLA:
                    portName = "LLA";
                    break;
                case ModuleName.LLB:
                    portName = "LLB";
                    break;
                case ModuleName.LLC:
                    portName = "LLC";
                    break;
                case ModuleName.LLD:
                    portName = "LLD";
                    break;
                case ModuleName.LLE:
                    portName = "LLE";
                    break;
                case ModuleName.LLF:
                    portName = "LLF";
                    break;
                case ModuleName.LLG:
                    portName = "LLG";
                    break;
                case ModuleName.LLH:
                    portName = "LLH";
                    break;
            }

            return portName;
        }
    }
}
