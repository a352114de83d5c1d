/*
 * Sets signal-tower outputs or load-port indicators from a request of unit, output name and state.
 * Execute resolves the unit and requires it to be a port or tower with at least three arguments.
 * After a NoReadyPolicy check, it parses the state before dispatching on the output name, so an
 * unknown state is rejected even for outputs that do nothing. Tower outputs go to the
 * IoSignalTower device and port indicators to the LoadPortBaseDevice. Monitor finishes at once for
 * a tower and otherwise polls the load port for error or busy.
 */
using System;
using MECF.Framework.Common.Device.Bases;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Device.Unit;
using Aitex.Sorter.Common;

namespace EFEM.RT.Tasks
{
    public class SigoutTask : CheckImp, ITask
    {
        public SigoutTask()
        {
        }

        public bool Execute(out string result, params string[] args)
        {
            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);

            // A null unit from Args2Unit is rejected before any device lookup.
            if (unit == null)
            {
                result = PARAM_NG;
                return false;
            }

            if (!CheckIsPort(unit) && !CheckIsTower(unit))
            {
                result = PARAM_NG;
                return false;
            }

            // The argument count must be at least three before args[1] and args[2] are read below.
            if (args.Length < 3)
            {
                result = PARAM_NG;
                return false;
            }

            if (!Check<NoReadyPolicy>(unit, out result))
                return false;

            if (CheckIsTower(unit))
            {
                //args[1] = RED  YELLOW GREEN BLUE WHITE BUZZER1 BUZZER2
                //args[2] = ON OFF BLINK1 _ BLINK200
                var dev = DEVICE.GetDevice<IoSignalTower>(unit);
                LightState state = LightState.LightOff;
                // blinkFreq stays 500 for ON and OFF and is still passed to SetLight.
                int blinkFreq = 500;
                if (args[2].Equals("ON"))
                {
                    state = LightState.LightOn;
                }
                else if (args[2].Equals("OFF"))
                {
                    state = LightState.LightOff;
                }
                else if (args[2].StartsWith("BLINK"))
                {
                    state = LightState.LightBlink;
                    // The text after "BLINK" must be a number from 1 to 200, and it is multiplied
                    // by 100. "BLINK5" gives 500, and bare "BLINK" defaults to 2, giving 200. A
                    // non-numeric or out-of-range suffix gives PARAM_NG.
                    string freqStr = args[2].Substring(5);
                    if (string.IsNullOrWhiteSpace(freqStr))
                        freqStr = "2";
                    if (string.IsNullOrEmpty(freqStr) || !int.TryParse(freqStr, out blinkFreq))
                    {
                        result = PARAM_NG;
                        return false;
                    }
                    if (blinkFreq < 1 || blinkFreq > 200)
                    {
                        result = PARAM_NG;
                        return false;
                    }
                    blinkFreq = blinkFreq * 100;
                }
                else
                {
                    result = PARAM_NG;
                    return false;
                }

                switch (args[1])
                {
                    case "RED": dev.SetLight(LightType.LightRed, state, blinkFreq); break;
                    case "YELLOW": dev.SetLight(LightType.LightYellow, state, blinkFreq); break;
                    case "GREEN": dev.SetLight(LightType.LightGreen, state, blinkFreq); break;
                    case "BLUE": dev.SetLight(LightType.LightBlue, state, blinkFreq); break;
                    // WHITE is accepted and succeeds without changing any output.
                    case "WHITE": break;
                    // BUZZER1 takes only ON or OFF, with a fixed 500; a blink state gives
                    // PARAM_NG.
                    case "BUZZER1":
                    {
                        if (state == LightState.LightOff || state == LightState.LightOn)
                        {
                            dev.SetLight(LightType.LightBuzzer1, state, 500);
                        }
                        else
                        {
                            result = PARAM_NG;
                            return false;
                        }
                        break;
                    }
                    // BUZZER2 also takes only ON or OFF. ON is sent as LightBlink on the
                    // LightBuzzer1 output, using blinkFreq, which is always 500 here because a
                    // BLINK state cannot reach this branch.
                    case "BUZZER2":
                    {
                        if (state == LightState.LightOff || state == LightState.LightOn)
                        {
                            if (state == LightState.LightOn)
                                state = LightState.LightBlink;
                            dev.SetLight(LightType.LightBuzzer1, state, blinkFreq);
                        }
                        else
                        {
                            result = PARAM_NG;
                            return false;
                        }
                        break;
                    }
                    default:
                    {
                        result = PARAM_NG;
                        return false;
                    }
                }
            }
            // Port indicators have no frequency. Any state starting with "BLINK" becomes
            // IndicatorState.Blink, and the suffix is ignored.
            if (CheckIsPort(unit))
            {
                //args[1] = LOAD UNLOAD ALARM ACCESS PLACEMENT PRESENCE STATUS1 STATUS2 MANUAL AUTO
                //args[2] = ON OFF BLINK 
                var dev = DEVICE.GetDevice<LoadPortBaseDevice>(unit);
                IndicatorState state = IndicatorState.Off;
                int blinkFreq = 500;
                if (args[2].Equals("ON"))
                {
                    state = IndicatorState.On;
                }
                else if (args[2].Equals("OFF"))
                {
                    state = IndicatorState.Off;
                }
                else if (args[2].StartsWith("BLINK"))
                {
                    state = IndicatorState.Blink;
                }
                else
                {
                    result = PARAM_NG;
                    return false;
                }

                switch (args[1])
                {
                    case "LOAD": dev.SetIndicator(IndicatorType.Load, state); break;
                    case "UNLOAD": dev.SetIndicator(IndicatorType.Unload, state); break;
                    case "ALARM": dev.SetIndicator(IndicatorType.Alarm, state); break;
                    case "ACCESS": dev.SetIndicator(IndicatorType.Access, state); break;
                    case "PLACEMENT": dev.SetIndicator(IndicatorType.Placement, state); break;
                    case "PRESENCE": dev.SetIndicator(IndicatorType.Presence, state); break;
                    case "STATUS1": dev.SetIndicator(IndicatorType.Status1, state); break;
                    case "STATUS2": dev.SetIndicator(IndicatorType.Status2, state); break;
                    // MANUAL and AUTO are accepted and succeed without calling SetIndicator.
                    case "MANUAL":
                        break;
                    case "AUTO":
                        break;
                    default:
                    {
                        // An unknown indicator name also posts a warning before the PARAM_NG
                        // reply.
                        EV.PostWarningLog("Server", "Not supported indicator " + args[1]);
                        result = PARAM_NG;
                        return false;
                    }
                }
            }
            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            string unit = Args2Unit(args.Length > 0 ? args[0] : string.Empty);
            // Tower commands have nothing to wait for, so Monitor succeeds at once.
            if (CheckIsTower(unit))
                return true;

            var loadPort = DEVICE.GetDevice<LoadPortBaseDevice>(unit);
            if (loadPort.IsError)
            {
                // The masks are set before CheckError, which gives the reply and return value
                // while the port device is in error. Otherwise the port counts as done once it is
                // no longer busy.
                flag1 = ErrorCheckList1.VAC | ErrorCheckList1.AIR | ErrorCheckList1.STALL | ErrorCheckList1.LIMIT | ErrorCheckList1.SENSOR |
                    ErrorCheckList1.POSITION | ErrorCheckList1.EMS | ErrorCheckList1.COMM | ErrorCheckList1.COMM2 | ErrorCheckList1.VACON |
                    ErrorCheckList1.VACOFF | ErrorCheckList1.CLAMPON | ErrorCheckList1.CLAMPOF;
                flag2 = ErrorCheckList2.RRTWAF | ErrorCheckList2.CRSWAF | ErrorCheckList2.THICKWAF | ErrorCheckList2.THINWAF | ErrorCheckList2.DBLWAF |
                    ErrorCheckList2.BAOWAF | ErrorCheckList2.COMMAND | ErrorCheckList2.PODNG | ErrorCheckList2.PODMISMATCH | ErrorCheckList2.VAC_S |
                    ErrorCheckList2.CLAMP_S | ErrorCheckList2.SAFTY | ErrorCheckList2.LOCKNG | ErrorCheckList2.UNLOCKNG | ErrorCheckList2.L_KEY_LK | ErrorCheckList2.L_KEY_UL;
                flag3 = ErrorCheckList3.MAP_S | ErrorCheckList3.MAP_S1 | ErrorCheckList3.MAP_S2 | ErrorCheckList3.WAFLOST | ErrorCheckList3.ALIGNNG |
                    ErrorCheckList3.DRIVER | ErrorCheckList3.DRPOWERDOWN | ErrorCheckList3.HARDWARE | ErrorCheckList3.INTERNAL | ErrorCheckList3.E84_TIMEOUTx |
                    ErrorCheckList3.E84_CS_VALID | ErrorCheckList3.READFAIL;
                return CheckError(unit, out result);
            }
            if (!loadPort.IsBusy)
                return true;
            return null;
        }
    }
}
