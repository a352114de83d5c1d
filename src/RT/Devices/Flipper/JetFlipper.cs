/*
 * Drives a wafer flipper through digital I/O. The command methods (Home, TurnOver, Clamp and the
 * jog calls) only check the current state and set a new one. Monitor, called repeatedly, turns
 * that state into output writes and watches the sensor inputs to decide when a motion is finished.
 * The turn-over and clamp motors each have a run-mode output and a start/stop output, and Monitor
 * returns the state to Idle once the matching sensors confirm the end position. A rejected Home or
 * TurnOver sets the Error state and clocks the rising-edge trigger until Reset clears it.
 */
using System;
using System.Xml;

using Aitex.Core.RT.Device;
using Aitex.Core.RT.IOCore;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.SCCore;
using Aitex.Core.RT.Event;
using Aitex.Core.Util;
using Aitex.Core.Common;

namespace EFEM.RT.Devices.Flipper
{
    public class JetFlipper:FlipperBase
    {
        /// <summary>
        /// Sensor and motor-status inputs, each looked up in the constructor from the XML node by a
        /// fixed attribute name.
        /// </summary>
        private DIAccessor _diIsOrigin;
        private DIAccessor _diIsHorizontal;
        private DIAccessor _diIsTurnOK;
        private DIAccessor _diIsClampOK;

        private DIAccessor _diTurnOverMotorAlarm;
        private DIAccessor _diEnableToRobot;

        private DIAccessor _diIsClampOpen;
        private DIAccessor _diIsClampClose;
        private DIAccessor _diClampMotorAlarm;
        /// <summary>
        /// Motor outputs. The run-mode output picks the motion that the start/stop output then
        /// runs; Reset writes the PGMRES outputs.
        /// </summary>
        private DOAccessor _doTurnOverRunMode;
        private DOAccessor _doTurnHome_START_STOP;
        private DOAccessor _doTurnOverPositionA;
        private DOAccessor _doTurnOverPositionB;
        private DOAccessor _doTurnOverPositionC;
        private DOAccessor _doClampRunMode;
        private DOAccessor _doClampHome_START_STOP;
        private DOAccessor _doClampPositionA;
        private DOAccessor _doClampPositionB;
        private DOAccessor _doClampPositionC;
        private DOAccessor _doClearClampAlarm;
        private DOAccessor _doClearTurnOverAlarm;
        /// <summary>
        /// The jog outputs are parsed from the same node names as the turn-over SEL0, SEL1 and SEL2
        /// outputs.
        /// </summary>
        private DOAccessor _doTurnOveJOGP;
        private DOAccessor _doTurnOveJOGN;
        private DOAccessor _doTurnOveJOG0;
        private string _module;
        /// <summary>
        /// The command methods and Monitor coordinate only through this field: a command sets it,
        /// and Monitor acts on it on its next call.
        /// </summary>
        private FlipperState _state;
        private DeviceTimer _timer;
        private bool _targetClampON;
        /// <summary>
        /// Holds the jog direction from the last jog call. Monitor treats "P" as positive and any
        /// other value, including null, as negative.
        /// </summary>
        private string jogNP;

        /// <summary>
        /// True at the home position, where the origin and horizontal sensors are both on. TurnOver
        /// uses it to choose between turning and homing.
        /// </summary>
        private bool _NotFlipped
        {
            get { return _diIsOrigin.Value && _diIsHorizontal.Value; }
        }
        /// <summary>
        /// Clocked by rejected commands and by every Monitor cycle, so its output pulses once when
        /// the state enters Error. Reset sets RST.
        /// </summary>
        public R_TRIG _trigError = new R_TRIG();

        /// <summary>
        /// Busy while either motor has not reported its position as completed.
        /// </summary>
        public override bool IsBusy { get { return !_diIsTurnOK.Value || !_diIsClampOK.Value; } }
        /// <summary>
        /// Either alarm input reading false is reported as an error.
        /// </summary>
        public override bool IsError { get { return !_diClampMotorAlarm.Value || !_diTurnOverMotorAlarm.Value; } }
        public override bool IsReadyForRobot { get { return _diEnableToRobot.Value; } }
        public override bool IsClampOpen { get { return _diIsClampOpen.Value; } }
        public override bool IsClampClose { get { return _diIsClampClose.Value; } }
        /// <summary>
        /// Origin and horizontal both on is the home position. Horizontal without origin is the
        /// turned position that Monitor waits for in Turning.
        /// </summary>
        public bool IsFlipperOrigin { get {return _diIsOrigin.Value && _diIsHorizontal.Value; } }
        public bool IsFlipperHorizontal { get {return _diIsHorizontal.Value && !_diIsOrigin.Value; } }
        public override FlipperState State { get { return _state; } }

        /// <summary>
        /// The node's module attribute, when present, overrides the module argument for the base
        /// device, while _module keeps the argument for log text. ioModule is passed through to
        /// every DI/DO lookup.
        /// </summary>
        public JetFlipper(string module, XmlElement node, string ioModule = "")
        {
            base.Module = string.IsNullOrEmpty(node.GetAttribute("module")) ? module : node.GetAttribute("module");
            base.Name = node.GetAttribute("id");
            base.Display = node.GetAttribute("display");
            base.DeviceID = node.GetAttribute("schematicId");

            _module = module;
            _state = FlipperState.Init;
            _diIsOrigin = ParseDiNode("diFlipperTurnOverOriginSensor", node,ioModule);
            _diIsHorizontal = ParseDiNode("diFlipperTurnOverHorizontalSensor", node,ioModule);
            _diIsTurnOK = ParseDiNode("diFlipperTurnOverMotorPosCompleted", node,ioModule);
            _diTurnOverMotorAlarm = ParseDiNode("diFlipperTurnOverMotorAlarm", node,ioModule);
 
            _diEnableToRobot = ParseDiNode("diFlipperEnableToRobot", node,ioModule);

            _diIsClampClose = ParseDiNode("diFlipperClampClosedSensor", node,ioModule);
            _diIsClampOpen = ParseDiNode("diFlipperClampOpenedSensor", node,ioModule);
            _diIsClampOK = ParseDiNode("diFlipperClampMotorPosCompleted", node,ioModule);
            _diClampMotorAlarm = ParseDiNode("diFlipperClampMotorAlarm", node,ioModule);

            _doTurnOverRunMode = ParseDoNode("doFlipperTurnOverMotorModeSW", node,ioModule);
            _doClampRunMode = ParseDoNode("doFlipperClampMotorModeSW", node,ioModule);
            _doTurnHome_START_STOP = ParseDoNode("doFlipperTurnOverStartStop", node, ioModule);
            _doClampHome_START_STOP = ParseDoNode("doFlipperClampSTART-STOP", node, ioModule);
            _doTurnOverPositionA = ParseDoNode("doFlipperTurnOverSEL0", node, ioModule);
            _doTurnOverPositionB = ParseDoNode("doFlipperTurnOverSEL1", node, ioModule);
            _doTurnOverPositionC = ParseDoNode("doFlipperTurnOverSEL2", node, ioModule);
            _doClampPositionA = ParseDoNode("doFlipperClampSEL0", node, ioModule);
            _doClampPositionB = ParseDoNode("doFlipperClampSEL1", node, ioModule);
            _doClampPositionC = ParseDoNode("doFlipperClampSEL2", node, ioModule);

            _doClearClampAlarm = ParseDoNode("doFlipperClampPGMRES",node,ioModule);
            _doClearTurnOverAlarm = ParseDoNode("doFlipperTurnOverPgmres", node, ioModule);

            _doTurnOveJOGP = ParseDoNode("doFlipperTurnOverSEL0", node, ioModule);
            _doTurnOveJOGN = ParseDoNode("doFlipperTurnOverSEL1", node, ioModule);
            _doTurnOveJOG0 = ParseDoNode("doFlipperTurnOverSEL2", node, ioModule);
            _timer = new DeviceTimer();
        }

        /// <summary>
        /// Accepted from Init, Idle, Error or Gripping. It only sets Homing; Monitor then runs the
        /// turn-over motor until both position sensors are on. From any other state it sets Error
        /// and returns false.
        /// </summary>
        public override bool Home() //Flipper 初始化运动 
        {
            if (_state == FlipperState.Init || _state == FlipperState.Idle || _state == FlipperState.Error || _state == FlipperState.Gripping)
            {
                string error = "";
                LOG.Info(_module.ToString() + ": HOME Start.");
                _state = FlipperState.Homing;
                return true;
            }
            else
            {
                _trigError.CLK = true;
                _state = FlipperState.Error;
                LOG.Error(string.Format("{0}: HOME Failed:status = {1}.", _module.ToString(), _state));
                return false;
            }
        }

        /// <summary>
        /// Must be called cyclically. Each call handles one step of the current state and re-writes
        /// the outputs until the sensors show completion. Init and Error write nothing. Exceptions
        /// are logged and swallowed, so the next call runs again.
        /// </summary>
        public override void Monitor()
        {
            try
            {
                string error;
                switch (State)
                {
                    // Closing uses run mode off with start on. It ends, with both outputs cleared,
                    // once the closed sensor is on.
                    case FlipperState.Gripping:
                        if (IsClampClose)
                        {
                            _doClampRunMode.SetValue(false, out error);
                            _doClampHome_START_STOP.SetValue(false, out error);
                            _state = FlipperState.Idle;
                            LOG.Info(_module.ToString() + ": Grip over");
                        }
                        else
                        {
                            _doClampRunMode.SetValue(false, out error);
                            _doClampHome_START_STOP.SetValue(true, out error);
                        }
                        break;
                    // Opening uses run mode on with start on, and ends when the opened sensor is
                    // on.
                    case FlipperState.UnGripping:
                        if (IsClampOpen)
                        {
                            _doClampRunMode.SetValue(false, out error);
                            _doClampHome_START_STOP.SetValue(false, out error);
                            _state = FlipperState.Idle;
                            LOG.Info(_module.ToString() + ": UnGrip over");
                        }
                        else
                        {
                            _doClampRunMode.SetValue(true, out error);
                            _doClampHome_START_STOP.SetValue(true, out error);
                        }
                        break;

                    // The jog output is re-asserted on every cycle while the state stays
                    // TurnOverJog. Only a TurnOverJogStop state switches it off.
                    case FlipperState.TurnOverJog:
                        if (jogNP == "P")
                        {
                            _doTurnOveJOGP.SetValue(true, out error);
                        }
                        else
                        {
                            _doTurnOveJOGN.SetValue(true, out error);
                        }
                        break;

                    // Clears the output for the direction given to the stop call and goes straight
                    // to Idle. The stop must therefore name the same direction as the jog, or the
                    // jog output is not the one cleared.
                    case FlipperState.TurnOverJogStop:
                        if (jogNP == "P")
                        {
                            _doTurnOveJOGP.SetValue(false, out error);
                        }
                        else
                        {
                            _doTurnOveJOGN.SetValue(false, out error);
                        }
                        _state = FlipperState.Idle;
                        break;

                    // Turning runs with run mode on and finishes at horizontal-without-origin.
                    // Homing below runs with run mode off and finishes with both sensors on.
                    case FlipperState.Turning:
                        if (_diIsHorizontal.Value && !_diIsOrigin.Value)
                        {
                            _doTurnOverRunMode.SetValue(false, out error);
                            _doTurnHome_START_STOP.SetValue(false, out error);
                            _state = FlipperState.Idle;
                        }
                        else
                        {
                            _doTurnOverRunMode.SetValue(true, out error);
                            _doTurnHome_START_STOP.SetValue(true, out error);
                        }
                        break;

                    case FlipperState.Homing:
                        if (_diIsHorizontal.Value && _diIsOrigin.Value)
                        {
                            _doTurnOverRunMode.SetValue(false, out error);
                            _doTurnHome_START_STOP.SetValue(false, out error);
                            _state = FlipperState.Idle;
                        }
                        else
                        {
                            _doTurnOverRunMode.SetValue(false, out error);
                            _doTurnHome_START_STOP.SetValue(true, out error);
                        }
                        break;

                    // Idle writes both motors' run-mode and start outputs off on every cycle, so
                    // reaching Idle always drops the start signals.
                    case FlipperState.Idle:
                        _doClampRunMode.SetValue(false, out error);
                        _doClampHome_START_STOP?.SetValue(false, out error);
                        _doTurnOverRunMode.SetValue(false, out error);
                        _doTurnHome_START_STOP.SetValue(false, out error);
                        break;
                }
                // Recomputed on every cycle from the state after this cycle's transition.
                _trigError.CLK = State == FlipperState.Error;
            }
            catch (Exception error)
            {
                LOG.Error(string.Format("{0}: {1}", _module.ToString(), error));
            }
        }

        /// <summary>
        /// Requires Idle and a closed clamp, and the motion alternates: from home it turns, from
        /// anywhere else it homes. For example, at home TurnOver sets Turning and Monitor stops at
        /// horizontal-only. A second TurnOver then sets Homing, which brings it back to the origin.
        /// </summary>
        public override bool TurnOver()
        {
            if (_state == FlipperState.Idle && IsClampClose)
            {
                if ((_NotFlipped))
                {
                    _state = FlipperState.Turning;
                }
                else
                {
                    _state = FlipperState.Homing;
                }
                LOG.Info(_module.ToString() + ": Turn over Start.");
                return true;
            }
            else
            {
                // The two checks are logged separately, so a call can report both reasons. Either
                // way the flipper goes to Error.
                if (_state != FlipperState.Idle)
                {
                    LOG.Error(string.Format("{0}: Turn over failed. Status:{1}", _module.ToString(), _state));
                }
                if (!IsClampClose)
                {
                    LOG.Error(_module.ToString() + ": Turn over failed. Clamp is not close");
                }
                _trigError.CLK = true;
                _state = FlipperState.Error;
                return false;
            }
        }

        /// <summary>
        /// The requested target is stored before the state check, so it changes even when the call
        /// is rejected. Only Idle or Init accept the command. Unlike TurnOver, a rejection here
        /// logs but does not enter Error.
        /// </summary>
        public override bool Clamp(bool ClampOn)
        {
            _targetClampON = ClampOn;
            if (_state == FlipperState.Idle|| _state == FlipperState.Init)
            {
                if (ClampOn)
                {
                    _state = FlipperState.Gripping;
                }
                else
                {
                    _state = FlipperState.UnGripping;
                }
                return true;
            }
            else
            {
                LOG.Error(string.Format("{0}: Clamp failed. Status:{1}", _module.ToString(), _state));
                return false;
            }
        }

        /// <summary>
        /// Both branches set TurnOverJog; only jogNP carries the direction. No state check is made,
        /// so the call replaces whatever state is current, including an active Turning or Homing.
        /// </summary>
        public bool TrunOverJog(string NorP)
        {
                LOG.Info(_module.ToString() + ": TrunOverJog----"+ NorP);
                jogNP = NorP;
                if (jogNP == "P")
                {
                    _state = FlipperState.TurnOverJog;
                }
                else
                {
                    _state = FlipperState.TurnOverJog;
                }
                return true;
        }

        /// <summary>
        /// Also unconditional. On its next call Monitor switches off the output for this direction
        /// and then sets Idle.
        /// </summary>
        public bool TrunOverJogStop(string NorP)
        {
                LOG.Info(_module.ToString() + ": TrunOverJogStop----" + NorP);
                jogNP = NorP;
                if (jogNP == "P")
                {
                    _state = FlipperState.TurnOverJogStop;
                }
                else
                {
                    _state = FlipperState.TurnOverJogStop;
                }
                return true;
        }

        /// <summary>
        /// From Error, writes both alarm-clear outputs off; the &amp;&amp; means the turn-over
        /// write is skipped if the clamp write fails. Success resets the error trigger, and failure
        /// is logged. The last line sets Idle whatever the outcome, so Reset from any state, even
        /// mid-motion, ends in Idle.
        /// </summary>
        public override void Reset()
        {
            if (State == FlipperState.Error)
            {
                string error;
                if (_doClearClampAlarm.SetValue(false, out error) &&
                    _doClearTurnOverAlarm.SetValue(false, out error))
                {
                    _trigError.RST = true;
                    _state = FlipperState.Idle;
                }
                else
                {
                    LOG.Error(_module.ToString() + ": Clear Error failed:" + error);
                }
            }
            _state = FlipperState.Idle;
        }

        /// <summary>
        /// Logs the raw position-completed inputs of both motors.
        /// </summary>
        public override void ShowAction()
        {
            LOG.Info(string.Format("{0}: TurnOver Complete:{1},Clamp Complete:{2}",
                _module.ToString(),
                _diIsTurnOK.Value,
                _diIsClampOK.Value));
        }
    }
}
