/*
 * Drives a load port through a serial line, using CR-terminated ASCII frames that carry a checksum
 * and a leading header byte. Outgoing commands are built by SendMessage. Incoming text arrives on
 * the serial callback, is split into lines and queued under _locker. The periodic OnTimer then
 * refreshes the placement and presence sensors and drains that queue through HandleAsciiData. Each
 * reply is either logged as an error, which posts Error, or dispatched by its SET, GET, MOV or INF
 * type; that dispatch posts state machine messages and updates clamp, door, dock and slot map
 * state. The f* overrides are state machine hooks: start hooks send commands, and completion hooks
 * set the states the action is expected to leave.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;
using Aitex.Core.Common;
using Aitex.Core.Common.DeviceData;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Fsm;
using Aitex.Core.RT.IOCore;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.RecipeCenter;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Aitex.Sorter.Common;
using MECF.Framework.Common.CommonData;
using MECF.Framework.Common.Communications;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.OperationCenter;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;



namespace EfemRT.Devices.LoadPorts.Hirata
{
    internal class HirataLoadPort : LoadPortBaseDevice
    {
        /// <summary>
        /// Opened once in the constructor. IsConnected reads its open state, and SendMessage
        /// refuses to write while it is closed.
        /// </summary>
        private AsyncSerialPort _serial;
        /// <summary>
        /// Created after the serial handlers are hooked. It runs OnTimer, which is the only place
        /// in this class where queued replies are handled.
        /// </summary>
        private PeriodicJob lp_thread;
        /// <summary>
        /// Set true in the constructor and not changed elsewhere here, so the port is opened in
        /// ASCII mode and OnTimer drains the ASCII queue on every run.
        /// </summary>
        private bool _isAsciiMode;
        /// <summary>
        /// Set true by fCompleteLoad. Set false by fCompleteUnload, or by a STAS reply whose dock
        /// character is '0'.
        /// </summary>
        private bool _isLoaded;

        /// <summary>
        /// Reads the system-wide switch, and a missing config item counts as false.
        /// ValidSlotsNumber uses it to decide whether the per-port slot count applies.
        /// </summary>
        public bool IsEnableMultiWaferSize
        {
            get
            {
                if (SC.ContainsItem("System.IsEnableMultiWaferSize"))
                    return SC.GetValue<bool>("System.IsEnableMultiWaferSize");
                else
                    return false;
            }
        }

        /// <summary>
        /// Cleared by fStartInit before the home command is sent, and set again by fCompleteInit.
        /// </summary>
        public override bool IsHomed
        {
            get;
            set;
        }

        /// <summary>
        /// Backed by _isLoaded, so it changes only through the load and unload completions and the
        /// STAS dock character.
        /// </summary>
        public override bool IsLoaded
        {
            get => _isLoaded;
        }

        /// <summary>
        /// Checks Idle only, whereas IsReady also accepts Init.
        /// </summary>
        public override bool IsIdle
        {
            get => this.fsm.State == FSM_State.Idle;
        }

        /// <summary>
        /// Requires both a port object and an open port; SendMessage checks this before every
        /// write.
        /// </summary>
        public bool IsConnected
        {
            get => _serial != null && _serial.IsOpen();
        }

        /// <summary>
        /// Cleared when a QueryState execute sends GET:STAS.
        /// </summary>
        public bool IsQueryComplete
        {
            get;
            set;
        }

        /// <summary>
        /// Set from character 11 of the STAS reply: '0' gives "Shading" and '1' gives "Lighting".
        /// Any other character keeps the previous value, which is null until the first reply.
        /// </summary>
        public string ProtrusionState
        {
            get;
            set;
        }

        /// <summary>
        /// Used as one of the conditions in IsEnableTransferWafer and IsEnableLoad.
        /// </summary>
        public override bool IsReady() => this.fsm.State == FSM_State.Idle || this.fsm.State == FSM_State.Init;

        private string _lpname = string.Empty;
        private string _port = string.Empty;
        /// <summary>
        /// Guards _lstAsciiMsgs between the serial receive callback and OnTimer, and is also held
        /// around most SendMessage calls. Monitor locks are re-entrant, so OnSlotMapRead can take
        /// it again while OnTimer already holds it.
        /// </summary>
        private object _locker = new object();
        /// <summary>
        /// First-in, first-out queue of reply lines, each ending in _newLine. OnAsciiDataReceived
        /// appends to it and OnTimer removes from the front.
        /// </summary>
        private LinkedList<string> _lstAsciiMsgs = new LinkedList<string>();
        /// <summary>
        /// CR terminator. It is passed to the serial port, appended to each outgoing frame and used
        /// to split incoming text.
        /// </summary>
        private string _newLine = "\r";
        /// <summary>
        /// Byte written ahead of every outgoing frame by SendMessage; it is not part of the
        /// checksum.
        /// </summary>
        private byte _newHeader = 1;

        /// <summary>
        /// Matches any reply containing "MOV:" followed later by '/', for example
        /// "0000MOV:FPML/xx;". It is tested before mov_abs_error.
        /// </summary>
        private readonly Regex mov_interlock_error = new Regex(".*MOV:.*\\/");
        /// <summary>
        /// Matches any reply containing "ABS:" anywhere.
        /// </summary>
        private readonly Regex mov_abs_error = new Regex(".*ABS:.*");
        /// <summary>
        /// Captures the text between the first '/' and the next ';', for example "10" from
        /// "0000ABS:FPML/10;".
        /// </summary>
        private readonly Regex catch_After_param = new Regex("(?<=\\/)(.+?)(?=\\;)");
        /// <summary>
        /// Captures the text from the first ':' up to the next '/', ',' or ';', for example "FPML"
        /// from "0000ABS:FPML/10;".
        /// </summary>
        private readonly Regex catch_command = new Regex("(?<=\\:)(.+?)(?=[\\/,\\;])");
        /// <summary>
        /// Captures the text between "0000" and the following ':', for example "INF" from
        /// "0000INF:ORGN;".
        /// </summary>
        private readonly Regex catch_command_type = new Regex("(?<=0000)(.+?)(?=\\:)");

        /// <summary>
        /// Precedence: the per-port config item wins, but only while multi-size is off. Next comes
        /// the carrier-type item. Otherwise the inclusive slot range is used, so a start of 0 and
        /// an end of 24 give 25.
        /// </summary>
        public override int ValidSlotsNumber
        {
            get
            {
                if (IsEnableMultiWaferSize == false)
                {
                    string scItemNumberOfWafers = "LoadPort." + this.Name + ".SlotsNumber";
                    if (SC.ContainsItem(scItemNumberOfWafers))
                        return SC.GetValue<int>(scItemNumberOfWafers); // get from system configuration
                }
                // For example, carrier index 2 reads "CarrierInfo.Carrier2.CarrierSlotsNumber".
                string scExpectedItemNumberOfWafers = string.Format("CarrierInfo.Carrier{0}.CarrierSlotsNumber", this.InfoPadCarrierIndex);
                if (SC.ContainsItem(scExpectedItemNumberOfWafers))
                    return SC.GetValue<int>(scExpectedItemNumberOfWafers);
                else
                    return this.ValidEndSlotIndex - this.ValidStartSlotIndex + 1;
            }
        }

        /// <summary>
        /// The base constructor receives 25, which is the same slot count that fCompleteUnload
        /// clears. A failed Open is only logged; the periodic job still starts, and SendMessage
        /// then fails while IsConnected is false.
        /// </summary>
        public HirataLoadPort(string module, string lpname, string scRoot, RobotBaseDevice robot, IoTrigger[] LPTriggers)
            : base(module, lpname, robot, null, 25)
        {
            Module = module;
            Name = lpname;

            _lpname = lpname;
            _isAsciiMode = true;
            // The config key is built from the port name, for example "LoadPort.LP1.PortName".
            _port = SC.GetStringValue("LoadPort." + _lpname + ".PortName");

            // Opens at 9600 baud, 8 data bits, no parity and one stop bit, with _newLine as the
            // line terminator.
            _serial = new AsyncSerialPort(_port, 9600, 8, Parity.None, StopBits.One, _newLine, _isAsciiMode);
            _serial.OnDataChanged += OnAsciiDataReceived;
            _serial.OnBinaryDataChanged += OnBinaryDataChanged;
            _serial.OnErrorHappened += onErrorHappend;
            // The door is taken as closed until a STAS reply or a completed load changes it.
            DoorState = FoupDoorState.Close;
            if (_serial.Open())
            {
                LOG.Write(_lpname + "连接成功");
            }
            else
            {
                LOG.Write(_lpname + "连接失败");
            }

            lp_thread = new PeriodicJob(10, OnTimer, _lpname + "->OnTimer", true, true);
        }

        private void OnBinaryDataChanged(byte[] obj)
        {
        }

        /// <summary>
        /// Runs on the periodic job. The sensor refresh and the queue drain happen under one lock,
        /// so the receive callback waits while messages are being removed. It returns true on every
        /// run.
        /// </summary>
        private bool OnTimer()
        {
            lock (_locker)
            {
                // Only "LP1" and "LP2" have sensor mappings; any other name keeps _isPlaced and
                // _isPresent as they were.
                switch (Name)
                {
                    case "LP1":
                        _isPlaced = EFEM.RT.Devices.DeviceModel.SensorLP1FoupPlacement.Value;
                        _isPresent = EFEM.RT.Devices.DeviceModel.SensorLP1Presence.Value;
                        break;

                    case "LP2":
                        _isPlaced = EFEM.RT.Devices.DeviceModel.SensorLP2FoupPlacement.Value;
                        _isPresent = EFEM.RT.Devices.DeviceModel.SensorLP2Presence.Value;
                        break;
                }


                if (_isAsciiMode)
                {
                    // Each message is removed before it is handled. If HandleAsciiData throws, the
                    // error is logged and the next message is handled.
                    while (_lstAsciiMsgs.Count > 0)
                    {
                        string msg = _lstAsciiMsgs.First.Value;

                        _lstAsciiMsgs.RemoveFirst();
                        try
                        {
                            HandleAsciiData(msg);
                        }
                        catch (Exception ex)
                        {
                            LOG.Error("[" + _lpname + "] Failed to handle message:" + msg.Replace("\r", "") + " " + ex.Message);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Classifies one reply line. All three error branches fall through to post Error and set
        /// IsError, while a normal reply returns early after dispatch. A line shorter than three
        /// characters makes Substring throw, and OnTimer logs that exception.
        /// </summary>
        private void HandleAsciiData(string ReceiveMsg)
        {
            if (string.IsNullOrEmpty(ReceiveMsg))
                return;
            Trace.WriteLine(_lpname + "收到的msg" + ReceiveMsg);
            LOG.Info("[" + _lpname + "] Communication " + _port + " Receive Message:" + ReceiveMsg.Replace("\r", ""));

            // The pass test looks at characters 1 and 2, but the reason table is keyed on
            // characters 0 and 1. For example, "0000INF:ORGN;" passes, while a line starting "04x"
            // fails the test and logs "Interlock".
            if (ReceiveMsg.Substring(1, 2) != "00")//出现错误
            {
                string reason = string.Empty;
                switch (ReceiveMsg.Substring(0, 2))
                {
                    case "01":
                        reason = "Check sum error";
                        break;
                    case "02":
                        reason = "Command error";
                        break;
                    case "04":
                        reason = "Interlock";
                        break;
                    case "05":
                        reason = "Alarm occurring";
                        break;
                    case "06":
                        reason = "Command processing";
                        break;
                    case "07":
                        reason = "Mode error";
                        break;
                    case "08":
                        reason = "Mapping error";
                        break;
                    default:
                        reason = "Unknown Error";
                        break;
                }
                LOG.Error("[" + _lpname + "] Received Error Message:" + reason);
            }
            else if (mov_interlock_error.IsMatch(ReceiveMsg))
            {
                // The logged command stops at the first '/', and the error text is whatever lies
                // between that '/' and the next ';'.
                LOG.Error("[" + _lpname + "] MOV:" + catch_command.Match(ReceiveMsg).Value + " received the error:" + catch_After_param.Match(ReceiveMsg).Value);
            }
            else if (mov_abs_error.IsMatch(ReceiveMsg))
            {
                // Trace: "0000ABS:FPML/10;" gives the param "10", so '1' then '0' selects "Clamp
                // time over", and the log reads "MOV:FPML failed for the error 10:Clamp time
                // over".
                string param = string.Empty;
                string reason = string.Empty;

                if (!string.IsNullOrEmpty(catch_After_param.Match(ReceiveMsg).Value))
                    param = catch_After_param.Match(ReceiveMsg).Value;
                // A reply with no "/...;" part leaves param empty and is logged as an unknown
                // error.
                if (string.IsNullOrEmpty(param))
                {
                    LOG.Error("[" + _lpname + "] MOV:" + catch_command.Match(ReceiveMsg).Value + " failed for the Unknown error");
                }
                else
                {
                    // The first character picks the group and the second picks the detail, using
                    // the same table as FindErrorReason. A one-character param makes param[1]
                    // throw before Error is posted, and OnTimer logs that exception.
                    switch (param[0])
                    {
                        case '1':
                            switch (param[1])
                            {
                                case '0':
                                    reason = "Clamp time over";
                                    break;
                                case '1':
                                    reason = "Unclamp time over";
                                    break;
                                case '2':
                                    reason = "Dock time over"; break;
                                case '3':
                                    reason = "Undock time over"; break;
                                case '4':
                                    reason = "Latch time over"; break;
                                case '5':
                                    reason = "Unlatch time over"; break;
                                case '6':
                                    reason = "Vacuum time over"; break;
                                case '7':
                                    reason = "Vacuum release time over"; break;
                                case '8':
                                    reason = "Door open time over"; break;
                                case '9':
                                    reason = "Door close time over"; break;
                                case 'A':
                                    reason = "Mapping forward time over"; break;
                                case 'B':
                                    reason = "Mapping return time over"; break;
                                case 'F':
                                    reason = "communication error(3 times of resending)"; break;
                            }
                            break;

                        case '2':
                            switch (param[1])
                            {
                                case '0':
                                    reason = "Home return time over";
                                    break;
                                case '1':
                                    reason = "Loading time over";
                                    break;
                                case '2':
                                    reason = "Unloading time over";
                                    break;
                                case '3':
                                    reason = "Positioning time over";
                                    break;
                                case '8':
                                    reason = "Door open/close position movement time over";
                                    break;
                                case '9':
                                    reason = "Mapping start position movement time over";
                                    break;
                                case 'A':
                                    reason = "Mapping end position movement time over";
                                    break;
                                case 'B':
                                    reason = "Load position movement time over";
                                    break;
                                // Codes 24 to 27 leave reason empty, so they are logged as unknown
                                // together with the raw code.
                                case '4':
                                    break;
                                case '5':
                                    break;
                                case '6':
                                    break;
                                case '7':
                                    break;
                            }
                            break;
                        case '4':
                            switch (param[1])
                            {
                                case '0':
                                    reason = "Mapping data error";
                                    break;
                                case '1':
                                    reason = "Mode select error";
                                    break;
                            }
                            break;
                        case '7':
                            switch (param[1])
                            {
                                case '0':
                                    reason = "Clamp sensor error";
                                    break;
                                case '1':
                                    reason = "Dock sensor error";
                                    break;
                                case '2':
                                    reason = "Latch sensor error";
                                    break;
                                case '3':
                                    reason = "Door sensor error";
                                    break;
                                case '4':
                                    reason = "Mapping sensor error";
                                    break;
                                case '7':
                                    reason = "Elevator axis sensor error";
                                    break;
                            }
                            break;
                        case 'A':
                            switch (param[1])
                            {
                                case '0':
                                    reason = "Wafer drop";
                                    break;
                                case '1':
                                    reason = "Wafer protrusion";
                                    break;
                                case '2':
                                    reason = "FOUP mount error";
                                    break;
                                case '3':
                                    reason = "FOUP mount error";
                                    break;
                                case '5':
                                    reason = "Air pressure drop";
                                    break;
                            }
                            break;
                        case 'B':
                            switch (param[1])
                            {
                                case '0':
                                    reason = "Host error";
                                    break;
                            }
                            break;

                        case 'C':
                            switch (param[1])
                            {
                                case '0':
                                    reason = "Parameter error";
                                    break;
                            }
                            break;
                        case 'E':
                            switch (param[1])
                            {
                                case '0':
                                    reason = "FAN stop alarm";
                                    break;
                                case '3':
                                    reason = "Voltage drop";
                                    break;
                            }
                            break;
                        case 'F':
                            switch (param[1])
                            {
                                case 'E':
                                    reason = "Dock hand pinch error";
                                    break;
                            }
                            break;
                    }
                    // Any pair not in the table, for example "99", keeps reason empty and is
                    // logged with the raw code only.
                    if (string.IsNullOrEmpty(reason))
                    {
                        LOG.Error("[" + _lpname + "] MOV:" + catch_command.Match(ReceiveMsg).Value + " failed for the Unknown error " + param);
                    }
                    else
                    {
                        LOG.Error("[" + _lpname + "] MOV:" + catch_command.Match(ReceiveMsg).Value + " failed for the error " + param + ":" + reason);
                    }
                }
            }
            else
            {
                // Any reply that is not an error is dispatched by its type, and the early return
                // means it never posts Error or sets IsError.
                OnEventHappend(ReceiveMsg);
                return;
            }

            // Reached from the interlock, ABS and non-"00" branches alike.
            CheckToPostMessage(LoadPortMsg.Error);
            IsError = true;
        }

        /// <summary>
        /// Turns a two-character error code into text, and an unmapped code yields an empty string.
        /// OnStasRead calls it with status characters 4 and 5. The code must have at least two
        /// characters, or indexing throws.
        /// </summary>
        private void FindErrorReason(string param, out string reason)
        {
            reason = string.Empty;
            switch (param[0])
            {
                case '1':
                    switch (param[1])
                    {
                        case '0':
                            reason = "Clamp time over";
                            break;
                        case '1':
                            reason = "Unclamp time over";
                            break;
                        case '2':
                            reason = "Dock time over"; break;
                        case '3':
                            reason = "Undock time over"; break;
                        case '4':
                            reason = "Latch time over"; break;
                        case '5':
                            reason = "Unlatch time over"; break;
                        case '6':
                            reason = "Vacuum time over"; break;
                        case '7':
                            reason = "Vacuum release time over"; break;
                        case '8':
                            reason = "Door open time over"; break;
                        case '9':
                            reason = "Door close time over"; break;
                        case 'A':
                            reason = "Mapping forward time over"; break;
                        case 'B':
                            reason = "Mapping return time over"; break;
                        case 'F':
                            reason = "communication error(3 times of resending)"; break;
                    }
                    break;

                case '2':
                    switch (param[1])
                    {
                        case '0':
                            reason = "Home return time over";
                            break;
                        case '1':
                            reason = "Loading time over";
                            break;
                        case '2':
                            reason = "Unloading time over";
                            break;
                        case '3':
                            reason = "Positioning time over";
                            break;
                        case '8':
                            reason = "Door open/close position movement time over";
                            break;
                        case '9':
                            reason = "Mapping start position movement time over";
                            break;
                        case 'A':
                            reason = "Mapping end position movement time over";
                            break;
                        case 'B':
                            reason = "Load position movement time over";
                            break;
                        case '4':
                            break;
                        case '5':
                            break;
                        case '6':
                            break;
                        case '7':
                            break;
                    }
                    break;
                case '4':
                    switch (param[1])
                    {
                        case '0':
                            reason = "Mapping data error";
                            break;
                        case '1':
                            reason = "Mode select error";
                            break;
                    }
                    break;
                case '7':
                    switch (param[1])
                    {
                        case '0':
                            reason = "Clamp sensor error";
                            break;
                        case '1':
                            reason = "Dock sensor error";
                            break;
                        case '2':
                            reason = "Latch sensor error";
                            break;
                        case '3':
                            reason = "Door sensor error";
                            break;
                        case '4':
                            reason = "Mapping sensor error";
                            break;
                        case '7':
                            reason = "Elevator axis sensor error";
                            break;
                    }
                    break;
                case 'A':
                    switch (param[1])
                    {
                        case '0':
                            reason = "Wafer drop";
                            break;
                        case '1':
                            reason = "Wafer protrusion";
                            break;
                        case '2':
                            reason = "FOUP mount error";
                            break;
                        case '3':
                            reason = "FOUP mount error";
                            break;
                        case '5':
                            reason = "Air pressure drop";
                            break;
                    }
                    break;
                case 'B':
                    switch (param[1])
                    {
                        case '0':
                            reason = "Host error";
                            break;
                    }
                    break;

                case 'C':
                    switch (param[1])
                    {
                        case '0':
                            reason = "Parameter error";
                            break;
                    }
                    break;
                case 'E':
                    switch (param[1])
                    {
                        case '0':
                            reason = "FAN stop alarm";
                            break;
                        case '3':
                            reason = "Voltage drop";
                            break;
                    }
                    break;
                case 'F':
                    switch (param[1])
                    {
                        case 'E':
                            reason = "Dock hand pinch error";
                            break;
                    }
                    break;
            }

        }


        /// <summary>
        /// Routes a normal reply by the text between "0000" and ':'. A reply with any other type,
        /// or with no match, is ignored.
        /// </summary>
        private void OnEventHappend(string receiveMsg)
        {
            string command_type = catch_command_type.Match(receiveMsg).Value;
            string command_name = catch_command.Match(receiveMsg).Value;
            switch (command_type)
            {
                case "SET":
                    //执行完了设置命令触发的事件
                    SetEndAnalysis(command_name);
                    break;
                case "GET":
                    //获取指令完了之后对应的返回值
                    string command_parameter = catch_After_param.Match(receiveMsg).Value;
                    GetEndAnalysis(command_name, command_parameter);
                    break;
                case "MOV":
                    //指令已运行
                    MovCanExcute(command_name);
                    break;
                case "INF":
                    //指令已完成
                    MovOPEnd(command_name);
                    break;
            }
        }
        /// <summary>
        /// Only the RSET acknowledgement is handled; it posts ResetOver, which ends the reset begun
        /// by fStartReset.
        /// </summary>
        private void SetEndAnalysis(string command_name)
        {
            switch (command_name)
            {
                case "RSET":
                    CheckToPostMessage(LoadPortMsg.ResetOver);
                    break;
            }
        }
        private void MovCanExcute(string command_name)
        {

        }
        /// <summary>
        /// Handles INF completions for the commands sent by fStartInit, fStartLoad, fStartRead,
        /// fStartUnload and the Clamp and Unclamp executes. Other command names are ignored.
        /// </summary>
        private void MovOPEnd(string command_name)
        {
            switch (command_name)
            {
                case "ORGN":
                    CheckToPostMessage(LoadPortMsg.HomeOver);
                    break;
                // Load completion posts nothing itself. It requests the slot map, and the GET:MAPR
                // reply is then handled by GetEndAnalysis.
                case "FPML":
                    //装载完成自动读取map
                    SendMessage("GET:MAPR;");
                    break;
                case "FPMU":
                    //卸载完成
                    CheckToPostMessage(LoadPortMsg.UnloadOver);
                    break;
                case "FCOP":
                    //开锁完成
                    CheckToPostMessage(LoadPortMsg.FinishFunc, "Unclamp over");
                    break;
                case "FCCL":
                    //关锁完成
                    CheckToPostMessage(LoadPortMsg.FinishFunc, "Clamp over");
                    break;

            }
        }
        /// <summary>
        /// The parameter passed in is the text between '/' and ';' of the GET reply.
        /// </summary>
        private void GetEndAnalysis(string command_name, string command_parameter)
        {
            switch (command_name)
            {
                case "STAS":
                    //报告设备状态
                    OnStasRead(command_parameter);
                    break;
                case "MAPR":
                    //报告基板映像信息
                    OnSlotMapRead(command_parameter);
                    // The slot map is applied in every state, but MapOver is posted only while the
                    // state machine is in the mapping state.
                    if (CurrentState == LoadPortStateEnum.mapping)
                    {
                        CheckToPostMessage(LoadPortMsg.MapOver);//mapping完成
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads the status string by fixed positions: 4 and 5 hold the error code, 7 the clamp, 10
        /// the door, 11 the protrusion sensor and 13 the dock. The string needs at least 14
        /// characters, or indexing throws and OnTimer logs it. A character not covered by a switch
        /// leaves that state unchanged.
        /// </summary>
        private void OnStasRead(string command_parameter)
        {
            // Loaded is cleared only when the status reports the carrier undocked, and nothing in
            // this method sets it again.
            switch (command_parameter[7])
            {
                case '0':
                    ClampState = FoupClampState.Open;
                    break;
                case '1':
                    ClampState = FoupClampState.Close;
                    break;
                case '?':
                    ClampState = FoupClampState.Interpose;
                    break;
            }

            switch (command_parameter[10])
            {
                case '0':
                    DoorState = FoupDoorState.Open;
                    break;
                case '1':
                    DoorState = FoupDoorState.Close;
                    break;

                case '?':
                    DoorState = FoupDoorState.Interpose;
                    break;
            }

            switch (command_parameter[11])
            {
                case '0':
                    ProtrusionState = "Shading";
                    break;
                case '1':
                    ProtrusionState = "Lighting";
                    break;
            }

            switch (command_parameter[13])
            {
                case '0':
                    DockState = FoupDockState.Undocked;
                    _isLoaded = false;
                    break;
                case '1':
                    DockState = FoupDockState.Docked;
                    break;
                case '?':
                    DockState = FoupDockState.Interpose;
                    break;
            }

            // A '0' at position 4 means no error, whatever position 5 holds. For example, "A1" at
            // positions 4 and 5 logs "Wafer protrusion" and posts Error; IsError is not set on
            // this path.
            if (command_parameter[4] != '0')
            {

                string reason = "";
                string param = "";
                param += command_parameter[4];
                param += command_parameter[5];
                FindErrorReason(param, out reason);

                LOG.Error("[" + _lpname + "] " + reason);
                CheckToPostMessage(LoadPortMsg.Error);
            }
        }

        /// <summary>
        /// Each character of the map is one slot, with string index 0 as slot index 0, while the
        /// logs show index+1. For example, "1102" creates wafers in slots 0, 1 and 3, deletes slot
        /// 2, and sets MapError because of the '2'.
        /// </summary>
        public override void OnSlotMapRead(string slotMap)
        {
            lock (_locker)
            {
                int position_error_wafer = 0;
                for (int index = 0; index < slotMap.Length; index++)
                {
                    WaferInfo wfinfo = null;
                    LOG.Info(string.Format("[{0}] Slot:{1}:{2}", _lpname, index, slotMap[index]));
                    switch (slotMap[index])
                    {
                        // An empty slot is cleared both in the wafer manager and in the carrier's
                        // registration.
                        case '0':
                            WaferManager.Instance.DeleteWafer(this.LPModuleName, index, 1);

                            //根据条件计算载具状态
                            CarrierManager.Instance.UnregisterCarrierWafer(Name, index);

                            break;
                        // Codes '1' to '5' all create and register a 300 mm notch wafer; they
                        // differ only in their logging and in whether they count toward MapError.
                        case '1':
                            wfinfo = WaferManager.Instance.CreateWafer(this.LPModuleName, index, WaferStatus.Normal, WaferSize.Wafer300mmNotch);
                            CarrierManager.Instance.RegisterCarrierWafer(Name, index, wfinfo);
                            //有圆片
                            break;
                        case '2':
                            wfinfo = WaferManager.Instance.CreateWafer(this.LPModuleName, index, WaferStatus.Normal, WaferSize.Wafer300mmNotch);
                            CarrierManager.Instance.RegisterCarrierWafer(Name, index, wfinfo);
                            // Only '2' increments this count. Codes '3', '4' and '5' log but leave
                            // MapError false, and any character outside '0' to '5' is skipped.
                            ++position_error_wafer; // treat cross wafer as an position error
                            LOG.Error(string.Format("[{0}] Slot {1}: occur Crossed", Name, (index + 1)));
                            break;
                        case '3':
                            wfinfo = WaferManager.Instance.CreateWafer(this.LPModuleName, index, WaferStatus.Normal, WaferSize.Wafer300mmNotch);
                            CarrierManager.Instance.RegisterCarrierWafer(Name, index, wfinfo);
                            LOG.Warning(string.Format("[{0}] Slot {1}: Thickness is too Thick", Name, (index + 1)));
                            break;
                        case '4':
                            wfinfo = WaferManager.Instance.CreateWafer(this.LPModuleName, index, WaferStatus.Normal, WaferSize.Wafer300mmNotch);
                            CarrierManager.Instance.RegisterCarrierWafer(Name, index, wfinfo);

                            LOG.Warning(string.Format("[{0}] Slot {1}: Thickness is too Thin", Name, (index + 1)));
                            break;
                        case '5':
                            wfinfo = WaferManager.Instance.CreateWafer(this.LPModuleName, index, WaferStatus.Normal, WaferSize.Wafer300mmNotch);
                            CarrierManager.Instance.RegisterCarrierWafer(Name, index, wfinfo);
                            LOG.Error(string.Format("[{0}] Slot {1}: Position error”", Name, (index + 1)));
                            break;
                    }

                }

                if (position_error_wafer == 0)
                {
                    MapError = false;
                }
                else
                {
                    MapError = true;
                }
                // Set even when MapError is true, and IsEnableTransferWafer checks only this flag.
                _isMapped = true;
            }
        }
        /// <summary>
        /// Returns the same size that OnSlotMapRead gives every wafer it creates.
        /// </summary>
        public override WaferSize GetCurrentWaferSize()
        {
            return WaferSize.Wafer300mmNotch;
        }

        /// <summary>
        /// Runs on the serial callback. For example, "A\rB\r" splits into "A", "B" and an empty
        /// piece; only "A\r" and "B\r" are queued. A trailing piece without a CR also gets one
        /// appended.
        /// </summary>
        private void OnAsciiDataReceived(string oneLineMessage)
        {
            lock (_locker)
            {
                // With an empty terminator the whole chunk is queued unsplit.
                if (string.IsNullOrEmpty(_newLine))
                {
                    _lstAsciiMsgs.AddLast(oneLineMessage);
                    return;
                }

                var strs = oneLineMessage.Split(_newLine.ToCharArray());
                foreach (var str in strs)
                {
                    if (!string.IsNullOrEmpty(str))
                    {
                        _lstAsciiMsgs.AddLast(str + _newLine);
                    }
                }
            }
        }

        /// <summary>
        /// Frames and writes one command. It returns false for an empty message, a closed port or a
        /// failed write, and the callers in this class ignore the result.
        /// </summary>
        public bool SendMessage(string message)
        {
            if (String.IsNullOrEmpty(message))
            {
                LOG.Warning("[" + _lpname + "] 试图发送空消息");
                return false;
            }
            if (IsConnected)
            {
                // Every frame starts with "0000", and those four '0' characters (48 each) make the
                // checksum at least 192, so the hex sum always has the two digits indexed below.
                message = "0000" + message;
                // The checksum is the plain sum of character codes; formatting each code as hex
                // and parsing it back yields the same number.
                int sum = 0;
                foreach (char cc in message.ToCharArray())
                {
                    int asciicode = Convert.ToInt32(cc);

                    string code = asciicode.ToString("X");
                    sum += int.Parse(code, System.Globalization.NumberStyles.HexNumber);
                }
                // Only the last two hex digits are sent, which is the sum modulo 256. For example,
                // "MOV:ORGN;" becomes "0000MOV:ORGN;", which sums to 861 = 0x35D, giving the frame
                // "0000MOV:ORGN;5D" followed by CR.
                string str_sum = sum.ToString("X");
                message += str_sum[str_sum.Length - 2];
                message += str_sum[str_sum.Length - 1];
                message += _newLine;
                LOG.Info("[" + _lpname + "] Communication " + _port + " Send Message:" + message.Replace("\r", ""));
                int allLength = Encoding.Default.GetBytes(message).Length;
                var bb = Encoding.Default.GetBytes(message);
                //加上二进制头标识
                var buffer = new byte[allLength + 1];
                // The header byte goes first, followed by the encoded frame bytes.
                buffer[0] = _newHeader;
                bb.CopyTo(buffer, 1);
                if (_serial.Write(buffer))
                {
                    return true;
                }

                LOG.Error("[" + _lpname + "] Send Message failed.");
                return false;
            }
            LOG.Error("[" + _lpname + "] 尚未建立连接或初始化！");
            return false;

        }

        /// <summary>
        /// Serial errors are only logged; no state machine message is posted.
        /// </summary>
        private void onErrorHappend(string obj)
        {
            LOG.Error("[" + _lpname + "] Connect Error for:" + obj);
        }

        #region fsm_work

        /// <summary>
        /// Execute start hook, where param[0] selects the action. "MapWafer" and any unrecognized
        /// action send nothing but still return true. It returns false only on an exception, for
        /// example an empty array or a null first element.
        /// </summary>
        protected override bool fStartExecute(object[] param)
        {
            try
            {
                switch (param[0].ToString())
                {
                    case "Unclamp":
                        lock (_locker)
                        {
                            SendMessage("MOV:FCOP;");
                        }

                        break;

                    case "Clamp":
                        lock (_locker)
                        {
                            SendMessage("MOV:FCCL;");
                        }

                        break;
                    case "MapWafer":
                        break;
                    case "QueryState":
                        IsQueryComplete = false;
                        lock (_locker)
                        {
                            SendMessage("GET:STAS;");
                        }
                        break;
                }
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Finishes on the first monitor call, clearing IsBusy without waiting for a device reply.
        /// The clamp and unclamp results arrive separately as FinishFunc from MovOPEnd.
        /// </summary>
        protected override bool fMonitorExecuting(object[] param)
        {
            IsBusy = false; //本次任务执行完毕
            LOG.Info("[" + _lpname + "] " + param[0].ToString() + " excuted over");
            return true;
        }
        /// <summary>
        /// Homing ends when the INF:ORGN reply posts HomeOver. Unlike the other start hooks, this
        /// send does not take _locker.
        /// </summary>
        protected override bool fStartInit(object[] param)
        {
            IsHomed = false;
            SendMessage("MOV:ORGN;");
            return true;
        }

        /// <summary>
        /// After marking the port homed, it queries status so that clamp, door and dock are
        /// refreshed from the STAS reply.
        /// </summary>
        protected override bool fCompleteInit(object[] param)
        {
            IsHomed = true;
            lock (_locker)
            {
                SendMessage("GET:STAS;");
            }
            return true;
        }

        /// <summary>
        /// The SET:RSET acknowledgement posts ResetOver through SetEndAnalysis.
        /// </summary>
        protected override bool fStartReset(object[] param)
        {
            lock (_locker)
            {
                SendMessage("SET:RSET;");
            }
            return true;
        }

        /// <summary>
        /// Clears the map error, error and busy flags, and finishes on the first monitor call.
        /// </summary>
        protected override bool fMonitorReset(object[] param)
        {
            MapError = false;
            IsError = false;
            IsBusy = false;

            return true;
        }
        /// <summary>
        /// Completion arrives as INF:FPML, which triggers the slot map read in MovOPEnd.
        /// </summary>
        protected override bool fStartLoad(object[] param)
        {
            lock (_locker)
            {
                SendMessage("MOV:FPML;");
            }
            return true;
        }

        /// <summary>
        /// Sets the states a load is expected to leave (docked, clamped, door open) directly,
        /// without a status query; a later STAS reply overwrites them.
        /// </summary>
        protected override bool fCompleteLoad(object[] param)
        {
            IsBusy = false;
            _isLoaded = true;
            DockState = FoupDockState.Docked;
            ClampState = FoupClampState.Close;
            DoorState = FoupDoorState.Open;


            return true;
        }
        /// <summary>
        /// Completion arrives as INF:FPMU, which posts UnloadOver.
        /// </summary>
        protected override bool fStartUnload(object[] param)
        {
            lock (_locker)
            {
                SendMessage("MOV:FPMU;");
            }
            return true;
        }

        /// <summary>
        /// Sets the unloaded states directly, with the clamp recorded as closed and the door as
        /// closed.
        /// </summary>
        protected override bool fCompleteUnload(object[] param)
        {
            IsBusy = false;
            _isLoaded = false;
            DockState = FoupDockState.Undocked;
            ClampState = FoupClampState.Close;
            DoorState = FoupDoorState.Close;

            // Removes 25 slots starting at 0 from the ModuleName member whose name equals the load
            // port's name, for example "LP1". Enum.Parse throws if there is no such member.
            WaferManager.Instance.DeleteWafer((ModuleName)Enum.Parse(typeof(ModuleName), _lpname), 0, 25);
            return true;
        }
        #region 必须重写的函数
        /// <summary>
        /// Write has no device action here and completes at once.
        /// </summary>
        protected override bool fStartWrite(object[] param)
        {
            return true;
        }

        /// <summary>
        /// Sends the same load command as fStartLoad, so its completion follows the same FPML path,
        /// including the map read.
        /// </summary>
        protected override bool fStartRead(object[] param)
        {
            lock (_locker)
            {
                SendMessage("MOV:FPML;");
            }
            return true;
        }
        #endregion
        #endregion

        /// <summary>
        /// Transfer is allowed only when the carrier is present, placed, loaded and mapped and the
        /// port is Idle or Init.
        /// </summary>
        public override bool IsEnableTransferWafer(out string reason)
        {
            reason = "";
            if (_isPresent && _isPlaced && _isLoaded && IsReady() && _isMapped)
            {
                return true;
            }

            // Each flag clause is appended only when that flag is true, so the text lists the
            // current State followed by the conditions that do hold.
            reason += string.Format("The State of {0} is {1}. ", _lpname, State);
            reason += _isPresent ? string.Format("The state of Present is {0}.", _isPresent) : "";
            reason += _isPlaced ? string.Format("The state of Placed is {0}.", _isPlaced) : "";
            reason += _isLoaded ? string.Format("The state of Loaded is {0}.", _isLoaded) : "";
            reason += IsReady() ? string.Format("The state of Ready is {0}.", IsReady()) : "";
            reason += _isMapped ? string.Format("The state of Mapped is {0}.", _isMapped) : "";
            return false;
        }

        /// <summary>
        /// Checks run in order and the first failure decides the reason; for example, a placed and
        /// docked carrier reports "Carrier is docked" even when the port is not ready.
        /// </summary>
        public override bool IsEnableLoad(out string reason)
        {
            if (!_isPlaced)
            {
                reason = "No carrier placed";
                return false;
            }
            if (_isDocked)
            {
                reason = "Carrier is docked";
                return false;
            }
            if (!IsReady())
            {
                reason = "Not Ready";
                return false;
            }

            reason = "";
            return true;
        }

    }
}
