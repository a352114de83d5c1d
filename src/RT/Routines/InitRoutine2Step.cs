/*
 * Runs equipment initialization as a sequence of numbered steps. Start reads timeouts and robot
 * speed from system config, matches the wafer records to the sensors and resets the loadport
 * counter. Monitor is then called again and again and works through these steps: device reset,
 * robot homing and speed setting, optional aligner homing, cooling-buffer homing, load-lock door
 * closing, and one loadport per call. Each step helper takes a step id from the Home enum and
 * throws RoutineBreakException while the step is still running, or RoutineFaildException when it
 * fails. Monitor turns these into RUN and FAIL. Initalize must run before Start, because Start
 * reads the config item that Initalize fetches.
 */
using System;
using System.Collections.Generic;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robot;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using Aitex.Core.Common;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.SCCore;
using Aitex.Core.RT.Fsm;
using EFEM.RT.Devices;
using Aitex.Core.Util;

namespace EFEM.RT.Routines
{
	/// <summary>
	/// The routine is driven only through Initalize, Start, Monitor and Terminate. Monitor is meant
	/// to be polled until it returns DONE or FAIL.
	/// </summary>
	public class InitRoutine2Step : CommonRoutine, IRoutine, IEfemRoutine
	{
		/// <summary>
		/// Child routine that applies the robot speed. Start sets its Speed, and the RobotSet step
		/// runs it to completion through WaitRobotSet.
		/// </summary>
		private SetSpeedRoutine RbSetRoutine = null;
		/// <summary>
		/// Start sets this to true and WaferSensorResetCreate clears it, so the sensor-to-record
		/// check runs once per Start.
		/// </summary>
		private bool _scanBuffer = true;
		/// <summary>
		/// Fetched in Initalize. If Initalize has not run, Start dereferences this while it is
		/// still null.
		/// </summary>
		private SCConfigItem _scRobotHomeTimeout = null;
		/// <summary>
		/// Timeouts in seconds. Step helpers multiply them by 1000, so a value of 30 becomes a
		/// 30000 ms wait.
		/// </summary>
		private int _timeoutRobot;
		private int _timeoutaligner;
		private int _timeoutLoadport;
		private int _timeoutBuffer;

		public InitRoutine2Step(string module, string name)
		{
			Module = module;
			Name = name;
			RbSetRoutine = new SetSpeedRoutine(module, name);
		}

		public bool Initalize()
		{
			RbSetRoutine.Initalize();
			// Kept as an item rather than a value so each Start reads the current robot-home
			// limit.
			_scRobotHomeTimeout = SC.GetConfigItem("Robot.TimeLimitRobotHome");
			return true;
		}

		public void Terminate()
		{
			RbSetRoutine.Terminate();
		}

		public Result Start(params object[] objs)
		{
			Name = "Init";
			base.Reset();
			// Timeouts are reloaded on every Start, so config edits take effect at the next
			// initialization without a restart.
			_timeoutRobot = _scRobotHomeTimeout.IntValue;
			_timeoutaligner = SC.GetValue<int>("Aligner.TimeLimitAlignerHome");
			_timeoutLoadport = SC.GetValue<int>("LoadPort.TimeLimitLoadportHome");
			_timeoutBuffer = SC.GetValue<int>("Coolbuffer.DownTimeout");
			RbSetRoutine.Speed = (int)SC.GetValue<int>("Robot.RobotSpeed");
			EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultInit, ModuleName.System.ToString());
			robot = DEVICE.GetDevice<MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase.RobotBaseDevice>("Robot");
			_scanBuffer = true;

			// Runs before any motion step so that the wafer records match the sensors before the
			// robot or aligner moves.
			WaferSensorResetCreate();

			// Starts the loadport pass at LP1.
			initIndex = 0;
			return Result.RUN;
		}

		/// <summary>
		/// Index of the next loadport to home. Monitor increments it once per loadport, after that
		/// loadport's three steps all complete.
		/// </summary>
		int initIndex = 0;
		public Result Monitor()
		{
			try
			{
				// Every call re-enters all the steps from the top. Steps already completed are
				// passed over by their id, and the first unfinished step throws to end this call.
				DeviceReset((int)Home.DeviceReset, "Device Reset", 1, Notify, Stop);
				// The NXC100 robot type homes its arm before the body and skips the RobotClear
				// step. Both branches share step ids from RobotHome onward.
				if (RobotTypeDefine == "NXC100")
				{
					RobotArmHome((int)Home.RobotArmHome, robot, "Robot arm home", Notify, Stop);
					WaitRobotMotion((int)Home.WaitingRobotArmHome, robot, "Robot arm homing...", _timeoutRobot, Notify, Stop);
					RobotHome((int)Home.RobotHome, robot, "Robot home", Notify, Stop);
					WaitRobotMotion((int)Home.WaitingRobotHome, robot, "Robot homing...", _timeoutRobot, Notify, Stop);
					// Runs the speed routine as a child step. The speed is applied only after the
					// robot has homed.
					WaitRobotSet((int)Home.RobotSet, "Robot参数设置", this.RbSetRoutine, Notify, Stop);
					if (HaveAligner)
					{
						AlignerReset((int)Home.AlignClear, aligner, "Aligner reset", _timeoutRobot, Notify, Stop);
						AlignerInit((int)Home.AlignerInit, aligner, "Aligner initialize", Notify, Stop);
						WaitAlignerMotion((int)Home.WaitingAlignerInit, aligner, "Aligner initializing...", _timeoutRobot, Notify, Stop);
						AlignerHome((int)Home.AlignerHome, aligner, "Aligner home", Notify, Stop);
						WaitAlignerMotion((int)Home.WaitingAlignerHome, aligner, "Aligner homing...", _timeoutaligner, Notify, Stop);
						// The aligner is lifted only when AlignerNeedMoveUpCommand says this model
						// needs it.
						if (AlignerNeedMoveUpCommand)
						{
							AlignerMoveUp((int)Home.AlignerMoveUp, aligner, "Aligner move up", Notify, Stop);
							WaitAlignerMotion((int)Home.WaitingAlignerUp, aligner, "Aligner moving up", _timeoutaligner, Notify, Stop);
						}
					}
				}
				else
				{
					RobotReset((int)Home.RobotClear, robot, "Robot reset", _timeoutRobot, Notify, Stop);
					RobotHome((int)Home.RobotHome, robot, "Robot home", Notify, Stop);
					WaitRobotMotion((int)Home.WaitingRobotHome, robot, "Robot homing...", _timeoutRobot, Notify, Stop);
					WaitRobotSet((int)Home.RobotSet, "Robot参数设置", this.RbSetRoutine, Notify, Stop);
					if (HaveAligner)
					{
						AlignerReset((int)Home.AlignClear, aligner, "Aligner reset", _timeoutRobot, Notify, Stop);
						AlignerInit((int)Home.AlignerInit, aligner, "Aligner initialize", Notify, Stop);
						WaitAlignerMotion((int)Home.WaitingAlignerInit, aligner, "Aligner initializing...", _timeoutRobot, Notify, Stop);
						AlignerHome((int)Home.AlignerHome, aligner, "Aligner home", Notify, Stop);
						WaitAlignerMotion((int)Home.WaitingAlignerHome, aligner, "Aligner homing...", _timeoutaligner, Notify, Stop);
						if (AlignerNeedMoveUpCommand)
						{
							AlignerMoveUp((int)Home.AlignerMoveUp, aligner, "Aligner move up", Notify, Stop);
							WaitAlignerMotion((int)Home.WaitingAlignerUp, aligner, "Aligner moving up", _timeoutaligner, Notify, Stop);
						}
					}
				}

				// Each cooling buffer is homed only if buffers are installed and that buffer is
				// not disabled in config.
				if (true == Singleton<DeviceDefineManager>.Instance.GetValue<bool>("CoolingBufferInstalled"))
				{
					if (!SC.GetValue<bool>("System.CoolingBuffer1Disable"))
						CooingbufferHome((int)Home.Coolingbuffer1Home, buffer1, "Cooling buffer1 moving down", _timeoutBuffer, Notify, Stop);

					if (!SC.GetValue<bool>("System.CoolingBuffer2Disable"))
						CooingbufferHome((int)Home.Coolingbuffer2Home, buffer2, "Cooling buffer2 moving down", _timeoutBuffer, Notify, Stop);
				}
				// Doors are closed only when the load-lock door is controlled by this station. The
				// Vtm door step starts only after the Atm door step finishes.
				if (LoadLockDoorControlByStation)
				{
					LoadLockCloseAtmDoor((int)Home.CloseAtmShutterDoor, DEVICE.GetDevice<LoadLockDevice>(ModuleName.LoadLock.ToString()), "Wait Atm Door Close", _timeoutRobot, Notify, Stop);
					LoadLockCloseVtmDoor((int)Home.CloseVtmShutterDoor, DEVICE.GetDevice<LoadLockDevice>(ModuleName.LoadLock.ToString()), "Wait Vtm Door Close", _timeoutRobot, Notify, Stop);
				}
				// Homes one loadport per Monitor call. The step ids are offset by three per
				// loadport, so with initIndex 1 LoadportAClear+3 becomes LoadportBClear and the
				// name becomes LP2.
				if (initIndex < LoadPortQuantity)
				{
					LoadportReset((int)Home.LoadportAClear + initIndex * 3, DEVICE.GetDevice<MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase.LoadPortBaseDevice>($"LP{initIndex + 1}"), string.Format("LP{0} reset", initIndex + 1), _timeoutRobot, Notify, Stop);
					LoadportInit((int)Home.LoadportAHome + initIndex * 3, DEVICE.GetDevice<MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase.LoadPortBaseDevice>($"LP{initIndex + 1}"), string.Format("LP{0}  home", initIndex + 1), Notify, Stop);
					WaitLoadportMotion((int)Home.WaitingLoadportAHome + initIndex * 3, DEVICE.GetDevice<MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase.LoadPortBaseDevice>($"LP{initIndex + 1}"), string.Format("LP{0} homing...", initIndex + 1), _timeoutLoadport, Notify, Stop);
					// Reached only after all three steps for this loadport pass without throwing.
					// Returning RUN here makes the next call move on to the next loadport.
					++initIndex;
					return Result.RUN;
				}
			}
			catch (RoutineBreakException)
			{
				// A step still in progress. The routine keeps running and re-enters at the same
				// step on the next call.
				return Result.RUN;
			}
			catch (RoutineFaildException)
			{
				return Result.FAIL;
			}
			// Reached only when initIndex equals LoadPortQuantity, meaning every step and every
			// loadport has completed.
			EV.PostMessage(ModuleName.System.ToString(), EventEnum.DefaultHomeComplete, ModuleName.System.ToString());
			return Result.DONE;
		}

		/// <summary>
		/// Runs another IRoutine as a step. A FAIL from the child reports the name through the
		/// error callback and fails this routine, and a RUN result waits for the next call.
		/// </summary>
		protected void WaitRobotSet(int id, string name, IRoutine routines, Action<string> notify,
			Action<string> error)
		{
			Tuple<bool, Result> resultTuple = ExecuteAndWait(id, routines);

			if (resultTuple.Item1)
			{
				if (resultTuple.Item2 == Result.FAIL)
				{
					error(name);
					throw new RoutineFaildException();
				}

				if (resultTuple.Item2 == Result.RUN)
				{
					throw new RoutineBreakException();
				}
			}
		}

		/// <summary>
		/// Posts a DEVICERESET message to the device entity once, then holds the step for time
		/// seconds; a time of 1 gives a 1000 ms delay. The message is not checked for success.
		/// </summary>
		protected void DeviceReset(int id, string name, int time, Action<string> notify, Action<string> error)
		{
			Tuple<bool, Result> resultTuple = Delay(id, () =>
			{
				notify($"Device reset");
				Singleton<DeviceEntity>.Instance.PostMsg(DeviceEntityT<DeviceManager>.MSG.DEVICERESET);
				return true;
			}, time * 1000);
			if (resultTuple.Item1)
			{
				if (resultTuple.Item2 == Result.RUN)
				{
					throw new RoutineBreakException();
				}
			}
		}

		/// <summary>
		/// Issues Clear, then waits until the aligner is no longer Busy, for at most time seconds.
		/// A timeout reports the name and limit before failing, and any other unfinished result
		/// breaks out to be polled again.
		/// </summary>
		public void AlignerReset(int id, MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robot.Aligner device, string name, int time, Action<string> notify, Action<string> error)
		{
			Tuple<bool, Result> resultTuple = ExecuteAndWait(id, () =>
			{
				notify($"{device.Name} clear error");
				string erorInfo = string.Empty;
				return device.Clear(out erorInfo);
			}, () =>
			{
				return device.Busy ? (bool?)false : true;
			}, time * 1000);
			if (resultTuple.Item1)
			{
				if (resultTuple.Item2 == Result.FAIL)
				{
					throw new RoutineFaildException();
				}
				else if (resultTuple.Item2 == Result.TIMEOUT)
				{
					error(string.Format("{0} timeout, than {1} seconds", name, time));
					throw new RoutineFaildException();
				}
				else
					throw new RoutineBreakException();
			}
		}
		/// <summary>
		/// Sends Init without waiting. A separate WaitAlignerMotion step watches for the motion to
		/// finish. Only a rejected command fails the routine.
		/// </summary>
		public void AlignerInit(int id, MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robot.Aligner device, string name, Action<string> notify, Action<string> error)
		{
			Tuple<bool, Result> resultTuple = Execute(id, () =>
			{
				notify($"{device.Name} Home");
				string erorInfo = string.Empty;
				return device.Init(out erorInfo);
			});
			if (resultTuple.Item1)
			{
				if (resultTuple.Item2 == Result.FAIL)
				{
					throw new RoutineFaildException();
				}
			}
		}

		/// <summary>
		/// Sends Home without waiting; a following wait step watches for completion. Only a
		/// rejected command fails the routine.
		/// </summary>
		public void AlignerHome(int id, MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robot.Aligner device, string name, Action<string> notify, Action<string> error)
		{
			Tuple<bool, Result> resultTuple = Execute(id, () =>
			{
				notify($"{device.Name} Home");
				string erorInfo = string.Empty;
				return device.Home(out erorInfo);
			});
			if (resultTuple.Item1)
			{
				if (resultTuple.Item2 == Result.FAIL)
				{
					throw new RoutineFaildException();
				}
			}
		}

		/// <summary>
		/// Sends LiftUp without waiting; a following wait step watches for completion. Only a
		/// rejected command fails the routine.
		/// </summary>
		public void AlignerMoveUp(int id, MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robot.Aligner device, string name, Action<string> notify, Action<string> error)
		{
			Tuple<bool, Result> resultTuple = Execute(id, () =>
			{
				notify($"{device.Name} Lift up");
				string erorInfo = string.Empty;
				return device.LiftUp(out erorInfo);
			});
			if (resultTuple.Item1)
			{
				if (resultTuple.Item2 == Result.FAIL)
				{
					throw new RoutineFaildException();
				}
			}
		}

		/// <summary>
		/// The query lambda returns true whatever QueryState does. Completion depends only on
		/// IsBusy clearing within time seconds.
		/// </summary>
		public void QueryLoadportState(int id, MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPort device, string name, int time, Action<string> notify, Action<string> error)
		{
			Tuple<bool, Result> resultTuple = ExecuteAndWait(id, () =>
			{
				notify($"{device.Name} query state");
				string erorInfo = string.Empty;
				device.QueryState(out erorInfo);
				return true;
			}, () =>
			{
				return device.IsBusy ? (bool?)false : true;
			}, time * 1000);
			if (resultTuple.Item1)
			{
				if (resultTuple.Item2 == Result.FAIL)
				{
					throw new RoutineFaildException();
				}
				else if (resultTuple.Item2 == Result.TIMEOUT)
				{
					error(string.Format("{0} query timeout, than {1} seconds", name, time));
					throw new RoutineFaildException();
				}
				else
					throw new RoutineBreakException();
			}
		}
		/// <summary>
		/// Matches wafer records to the sensors. A sensor value of false means a wafer is present:
		/// a record is created where none exists. A value of true deletes an existing record. A
		/// null sensor counts as true.
		/// </summary>
		void WaferSensorResetCreate()
		{
			if (!_scanBuffer)
				return;
			List<bool> slotsensor = new List<bool>()
			{
				(DeviceModel.SensorCoolingStageSLOT1WaferON != null) ?DeviceModel.SensorCoolingStageSLOT1WaferON.Value:true,
				(DeviceModel.SensorCoolingStageSLOT2WaferON !=null) ? DeviceModel.SensorCoolingStageSLOT2WaferON.Value :true,
				(DeviceModel.SensorCoolingStageSLOT3WaferON!=null) ? DeviceModel.SensorCoolingStageSLOT3WaferON.Value:true,
				(DeviceModel.SensorCoolingStageSLOT4WaferON!=null) ? DeviceModel.SensorCoolingStageSLOT4WaferON.Value:true,
				(DeviceModel.SensorCoolingStageSLOT5WaferON!=null) ? DeviceModel.SensorCoolingStageSLOT5WaferON.Value:true,
				(DeviceModel.SensorCoolingStageSLOT6WaferON!=null) ?DeviceModel.SensorCoolingStageSLOT6WaferON.Value:true
			};
			// The slot index is zero-based, so SLOT1 maps to CoolingBuffer index 0 and SLOT6 to
			// index 5.
			int index = 0;
			foreach (var slot in slotsensor)
			{
				if (slot == false && WaferManager.Instance.CheckNoWafer(ModuleName.CoolingBuffer, index))
				{
					WaferManager.Instance.CreateWafer(ModuleName.CoolingBuffer, index, WaferStatus.Normal);
				}
				else if (slot == true && WaferManager.Instance.CheckHasWafer(ModuleName.CoolingBuffer, index))
				{
					WaferManager.Instance.DeleteWafer(ModuleName.CoolingBuffer, index);
				}
				++index;
			}


			// Entry order sets the Robot slot index: the lower arm is 0 and the upper arm is 1.
			List<bool> armsensor = new List<bool>()
			{
				(DeviceModel.SensorRBlowerArmhavewafer != null) ? DeviceModel.SensorRBlowerArmhavewafer.Value : true,
				(DeviceModel.SensorRBupperArmhavewafer != null) ? DeviceModel.SensorRBupperArmhavewafer.Value : true

			};
			index = 0;
			foreach (var arm in armsensor)
			{
				if (arm == false && WaferManager.Instance.CheckNoWafer(ModuleName.Robot, index))
				{
					WaferManager.Instance.CreateWafer(ModuleName.Robot, index, WaferStatus.Normal);
				}
				else if (arm == true && WaferManager.Instance.CheckHasWafer(ModuleName.Robot, index))
				{
					WaferManager.Instance.DeleteWafer(ModuleName.Robot, index);
				}
				++index;
			}
			// A missing sensor or one that sees no wafer deletes the aligner record, but only when
			// an aligner is installed; a wafer on the sensor keeps the record that exists.
			if (DeviceModel.SensorPreAlignerWaferOn != null && DeviceModel.SensorPreAlignerWaferOn.Value == false && WaferManager.Instance.CheckNoWafer(ModuleName.Aligner, 0))
			{
				WaferManager.Instance.CreateWafer(ModuleName.Aligner, 0, WaferStatus.Normal);
			}
			else if (DeviceModel.SensorPreAlignerWaferOn == null || DeviceModel.SensorPreAlignerWaferOn.Value)
			{
				if (Singleton<DeviceDefineManager>.Instance.GetValue<bool>("AlignerInstalled") == true)
					WaferManager.Instance.DeleteWafer(ModuleName.Aligner, 0);
			}
			// Cleared so that later calls during the same run do nothing until Start sets the flag
			// again.
			_scanBuffer = false;
		}
		/// <summary>
		/// Homes a cooling buffer by calling Home and waiting until the buffer is not Busy, for at
		/// most time seconds. A timeout reports the name and limit, then fails the routine.
		/// </summary>
		public void CooingbufferHome(int id, Aitex.Core.RT.Device.Unit.IoCoolingBuffer device, string name, int time, Action<string> notify, Action<string> error)
		{
			Tuple<bool, Result> resultTuple = ExecuteAndWait(id, () =>
			{
				notify($"{device.Name} clear error");
				string erorInfo = string.Empty;
				return device.Home(out erorInfo);
			}, () =>
			{
				return device.Busy ? (bool?)false : true;
			}, time * 1000);
			if (resultTuple.Item1)
			{
				if (resultTuple.Item2 == Result.FAIL)
				{
					throw new RoutineFaildException();
				}
				else if (resultTuple.Item2 == Result.TIMEOUT)
				{
					error(string.Format("{0} timeout, than {1} seconds", name, time));
					throw new RoutineFaildException();
				}
				else
					throw new RoutineBreakException();
			}
		}

		/// <summary>
		/// Progress text goes to the event log with a "Home sequence" prefix, so init messages can
		/// be told apart.
		/// </summary>
		protected override void Notify(string message)
		{
			EV.PostMessage(Module, EventEnum.DefaultNotifyLog, $"Home sequence :{message}");
		}
		/// <summary>
		/// Called by the step helpers on failure. It only posts a routine-fail alarm with the
		/// reason, and the exception a helper throws is what ends the routine.
		/// </summary>
		protected override void Stop(string failReason)
		{
			string errorInfo = string.Empty;

			EV.PostMessage(Module, EventEnum.DefaultRoutineFailAlarm, failReason);


		}

		/// <summary>
		/// Each value cast to int is a step id, so members must not be reordered. The loadport
		/// stride of three depends on the Clear, Home and Waiting triples staying next to each
		/// other in order A through J.
		/// </summary>
		private enum Home
		{
			DeviceReset,
			RobotClear,
			RobotInit,
			WaitingRobotInit,
			RobotArmHome,
			WaitingRobotArmHome,
			AxisClearAlarm,
			AxisServon,
			AxisServonDelay,
			AxisSetConfig,
			AxisSetConfigDelay,
			AxisHomeStep1,
			RobotHome,
			WaitingRobotHome,
			RobotSet,
			AxisHomeStep2,
			AlignClear,
			AlignerInit,
			WaitingAlignerInit,
			AlignerHome,
			WaitingAlignerHome,
			AlignerMoveUp,
			WaitingAlignerUp,
			Coolingbuffer1Home,
			Coolingbuffer2Home,
			CloseAtmShutterDoor,
			CloseVtmShutterDoor,
			LoadportAClear,
			LoadportAHome,
			WaitingLoadportAHome,
			LoadportBClear,
			LoadportBHome,
			WaitingLoadportBHome,
			LoadportCClear,
			LoadportCHome,
			WaitingLoadportCHome,
			LoadportDClear,
			LoadportDHome,
			WaitingLoadportDHome,
			LoadportEClear,
			LoadportEHome,
			WaitingLoadportEHome,
			LoadportFClear,
			LoadportFHome,
			WaitingLoadportFHome,
			LoadportGClear,
			LoadportGHome,
			WaitingLoadportGHome,
			LoadportHClear,
			LoadportHHome,
			WaitingLoadportHHome,
			LoadportIClear,
			LoadportIHome,
			WaitingLoadportIHome,
			LoadportJClear,
			LoadportJHome,
			WaitingLoadportJHome,
		}
	};
}
