/*
 * Builds and runs a queue of robot pick, place and align routines that move wafers between EFEM
 * stations. Start turns a move request into steps, and Return builds steps that put wafers left on
 * the robot or aligner back into empty load port slots. Both clear the queue, reset the shared
 * routine instances made by Initialize, then dequeue and start the first step. The caller then
 * polls Monitor, which starts the next step on each DONE and posts ERROR to RouteManager on
 * failure. Initialize must run before Start, Return, Monitor or Clear, because they use the queue
 * it creates.
 */
using EFEM.RT.Routines;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Routine;
using Aitex.Core.Util;
using MECF.Framework.Common.SubstrateTrackings;
using System;
using System.Collections.Generic;
using Aitex.Sorter.Common;
using EFEM.RT.Devices;
using Aitex.Core.RT.Interlock;
using MECF.Framework.Common.Equipment;
using EFEM.RT.Systems;
using MECF.Framework.Common.Message;
using MECF.Framework.Common.Routine;
using Aitex.Core.RT.Device;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using EFEM.RT.Robots;
using MECF.Framework.RT.EquipmentLibrary.LogicalUnits.Robots.RobotBase;

namespace EFEM.RT.Modules
{

    public class StaticTransfer
    {
        /// <summary>
        /// Steps still waiting to run, in order; curStep is the one Monitor is polling now, and
        /// null means nothing is running.
        /// </summary>
        Queue<IRoutine> steps = null;
        IRoutine curStep = null;
        /// <summary>
        /// Routine instances are built once and reused. Start and Return overwrite their Source,
        /// Station, Slot and Blade each time, so a new request replaces the setup of any sequence
        /// still running.
        /// </summary>
        PickRoutine[] pickRoutine = null;
        PlaceRoutine[] placeRoutine = null;
        AlignRoutine[] alignRoutine = null;

        /// <summary>
        /// Notch1 becomes the align step's Notch when Start queues an alignment.
        /// </summary>
        public int Notch1 { get; set; }
        public int Notch2 { get; set; }

        private ModuleName _sourceStation;
        public ModuleName SourceStation => _sourceStation;
        private ModuleName _targetStation;
        public ModuleName TargetStation => _targetStation;

        /// <summary>
        /// Creates the queue and every routine instance up front, so Start and Return only set
        /// properties and enqueue. Always returns true.
        /// </summary>
        public bool Initialize()
        {
            steps = new Queue<IRoutine>();
            pickRoutine = new PickRoutine[5];
            for (int i = 0; i < 5; i++)
            {
                pickRoutine[i] = new PickRoutine("System", "PickWafer");
                pickRoutine[i].Initalize();
            }
            placeRoutine = new PlaceRoutine[5];
            for (int i = 0; i < 5; i++)
            {
                placeRoutine[i] = new PlaceRoutine("System", "PlaceWafer");
                placeRoutine[i].Initalize();
            }
            alignRoutine = new AlignRoutine[2];
            alignRoutine[0] = new AlignRoutine("System", "Alignment");
            alignRoutine[0].Initalize();
            alignRoutine[1] = new AlignRoutine("System", "Alignment");
            alignRoutine[1].Initalize();
            return true;
        }

        /// <summary>
        /// Returns false when no step could be built or the first step fails to start. Otherwise it
        /// returns true and Monitor must be polled to finish the move.
        /// </summary>
        public bool Start(object[] objs)
        {
            // objs layout: 0 MoveType, 1 MoveOption, 2 source blade, 3 source module, 4 source
            // slot, 5 target module, 6 target slot. Types other than Pick and Place also read a
            // second source and target at 7 to 10.
            MoveType moveType = (MoveType)objs[0];
            MoveOption moveOption = (MoveOption)objs[1];
            // Any of the Align, Center or Lowspeedpieece flags sends the wafer through the
            // aligner. Each flag is tested on its own, so a mix of options still counts.
            bool AlignerActionIsEnable = (moveOption & MoveOption.Align) == MoveOption.Align || (moveOption & MoveOption.Center) == MoveOption.Center || (moveOption & MoveOption.Lowspeedpieece) == MoveOption.Lowspeedpieece;
            Hand sourceBlade = (Hand)objs[2];
            ModuleName sourceModule = (ModuleName)objs[3];
            _sourceStation = sourceModule;
            int sourceSlot = (int)objs[4];
            ModuleName targetModule = (ModuleName)objs[5];
            _targetStation = targetModule;
            int targetSlot = (int)objs[6];
            // Clearing first keeps steps from an earlier request out of this sequence.
            steps.Clear();

            switch (moveType)
            {
                // Pick with Align from LoadPort1 slot 4 to LoadPort2 slot 7 queues five steps:
                // pick LP1/4, place Aligner/0, align, pick Aligner/0, place LP2/7. A source of
                // Robot skips the first pick because the wafer is already on the blade.
                case MoveType.Pick:
                    {
                        if (sourceModule != ModuleName.Robot)
                        {
                            pickRoutine[0].Source = sourceModule;
                            pickRoutine[0].Slot = sourceSlot;
                            pickRoutine[0].Blade = sourceBlade;
                            steps.Enqueue(pickRoutine[0]);
                        }

                        if (AlignerActionIsEnable)
                        {
                            placeRoutine[0].Station = ModuleName.Aligner;
                            placeRoutine[0].Slot = 0;
                            placeRoutine[0].Blade = sourceBlade;
                            steps.Enqueue(placeRoutine[0]);

                            alignRoutine[0].Option = moveOption;
                            alignRoutine[0].Notch = Notch1;
                            steps.Enqueue(alignRoutine[0]);

                            // With the aligner as target the wafer is left there after alignment,
                            // so nothing more is queued.
                            if (targetModule != ModuleName.Aligner)
                            {
                                if (targetModule == ModuleName.Robot)
                                {
                                    pickRoutine[1].Source = ModuleName.Aligner;
                                    pickRoutine[1].Slot = 0;
                                    // With Robot as target, the target slot number is cast to Hand
                                    // and picks the wafer back up with that blade. The wafer is
                                    // not placed anywhere.
                                    pickRoutine[1].Blade = (Hand)targetSlot;
                                    steps.Enqueue(pickRoutine[1]);
                                }
                                else
                                {
                                    pickRoutine[1].Source = ModuleName.Aligner;
                                    pickRoutine[1].Slot = 0;
                                    pickRoutine[1].Blade = sourceBlade;
                                    steps.Enqueue(pickRoutine[1]);

                                    placeRoutine[1].Station = targetModule;
                                    placeRoutine[1].Slot = targetSlot;
                                    placeRoutine[1].Blade = sourceBlade;
                                    steps.Enqueue(placeRoutine[1]);
                                }
                            }
                        }
                        else
                        {
                            // Without alignment, a Robot target means the move ends once the wafer
                            // is picked, so no place step is queued.
                            if (targetModule != ModuleName.Robot)
                            {
                                placeRoutine[1].Station = targetModule;
                                placeRoutine[1].Slot = targetSlot;
                                placeRoutine[1].Blade = sourceBlade;
                                steps.Enqueue(placeRoutine[1]);
                            }
                        }
                    }
                    break;

                // Place enqueues nothing, so the empty-queue check below posts the unsupported
                // path message and Start returns false.
                case MoveType.Place:
                    break;

                default:
                    {
                        // Every type other than Pick and Place reaches this branch and needs objs
                        // to hold at least 11 entries, or these reads throw.
                        ModuleName sourceModule2 = (ModuleName)objs[7];
                        int sourceSlot2 = (int)objs[8];
                        ModuleName targetModule2 = (ModuleName)objs[9];
                        int targetSlot2 = (int)objs[10];

                        // Exchange and TransferSwap pick the two wafers separately, the first with
                        // blade A and the second with blade B.
                        if (moveType == MoveType.Exchange || moveType == MoveType.TransferSwap)
                        {
                            if (sourceModule != ModuleName.Robot && sourceModule2 != ModuleName.Robot)
                            {
                                pickRoutine[0].Source = sourceModule;
                                pickRoutine[0].Slot = sourceSlot;
                                pickRoutine[0].Blade = Hand.A;
                                steps.Enqueue(pickRoutine[0]);

                                pickRoutine[1].Source = sourceModule2;
                                pickRoutine[1].Slot = sourceSlot2;
                                pickRoutine[1].Blade = Hand.B;
                                steps.Enqueue(pickRoutine[1]);
                            }
                            else
                            {
                                // When one source is Robot, its slot number says which blade
                                // already holds that wafer, so only the other source is picked,
                                // with the free blade. For example, a sourceSlot of 0 means blade
                                // A is loaded, so the pick uses Hand.B.
                                if (sourceModule == ModuleName.Robot)
                                {
                                    pickRoutine[1].Source = sourceModule2;
                                    pickRoutine[1].Slot = sourceSlot2;
                                    pickRoutine[1].Blade = (sourceSlot == 0) ? Hand.B : Hand.A;
                                    steps.Enqueue(pickRoutine[1]);
                                }
                                else
                                {
                                    pickRoutine[0].Source = sourceModule;
                                    pickRoutine[0].Slot = sourceSlot;
                                    pickRoutine[0].Blade = (sourceSlot2 == 0) ? Hand.B : Hand.A;
                                    steps.Enqueue(pickRoutine[0]);
                                }
                            }
                        }
                        else
                        {
                            // Any other type here, such as Transfer, picks from a single source
                            // with both blades at once.
                            if (sourceModule != ModuleName.Robot)
                            {
                                pickRoutine[0].Source = sourceModule;
                                pickRoutine[0].Slot = sourceSlot;
                                pickRoutine[0].Blade = Hand.Both;
                                steps.Enqueue(pickRoutine[0]);
                            }
                        }

                        // Exchange and Transfer place blade A's wafer at the first target and
                        // blade B's wafer at the second. TransferSwap and the other types drop to
                        // the Hand.Both place below.
                        if (moveType == MoveType.Exchange || moveType == MoveType.Transfer)
                        {
                            if (targetModule != ModuleName.Robot && targetModule2 != ModuleName.Robot)
                            {
                                placeRoutine[1].Station = targetModule;
                                placeRoutine[1].Slot = targetSlot;
                                placeRoutine[1].Blade = Hand.A;
                                steps.Enqueue(placeRoutine[1]);

                                placeRoutine[2].Station = targetModule2;
                                placeRoutine[2].Slot = targetSlot2;
                                placeRoutine[2].Blade = Hand.B;
                                steps.Enqueue(placeRoutine[2]);
                            }
                            else
                            {
                                if (targetModule == ModuleName.Robot)
                                {
                                    placeRoutine[2].Station = targetModule2;
                                    placeRoutine[2].Slot = targetSlot2;
                                    // The blade is chosen from the robot-side target slot, so the
                                    // other blade places. targetSlot of 0 gives Hand.B.
                                    placeRoutine[2].Blade = (targetSlot == 0) ? Hand.B : Hand.A;
                                    steps.Enqueue(placeRoutine[2]);
                                }
                                else
                                {
                                    placeRoutine[1].Station = targetModule;
                                    placeRoutine[1].Slot = targetSlot;
                                    // This mirrors the Robot-target case above: a targetSlot2 of 0
                                    // gives Hand.B for the place at the first target.
                                    placeRoutine[1].Blade = (targetSlot2 == 0) ? Hand.B : Hand.A;
                                    steps.Enqueue(placeRoutine[1]);
                                }
                            }
                        }
                        else
                        {
                            if (targetModule != ModuleName.Robot)
                            {
                                placeRoutine[1].Station = targetModule;
                                placeRoutine[1].Slot = targetSlot;
                                placeRoutine[1].Blade = Hand.Both;
                                steps.Enqueue(placeRoutine[1]);
                            }
                        }
                    }
                    break;
            }

            // An empty queue means the options named no station moves. The message shows slots as
            // two digits, so slot 3 reads "03".
            if (steps.Count == 0)
            {
                string info = string.Format("Unsupport transfer path {0} {1:D2} to {2} {3:D2}", sourceModule.ToString(), sourceSlot, targetModule.ToString(), targetSlot);
                EV.PostMessage(ModuleName.EFEM.ToString(), EventEnum.EV_ONLY_ALARM, new object[] { info });
                return false;
            }

            // Only the first step gets objs. Later steps are started by Monitor with no arguments.
            this.curStep = steps.Dequeue();

            if (this.curStep.Start(objs) == Result.FAIL)
            {
                EV.PostWarningLog(ModuleName.EFEM.ToString(), "Failed start transfer");
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns false, with no message, when neither the robot nor the aligner holds a wafer. It
        /// also returns false after the EV_ONLY_ALARM message when no empty slot is found.
        /// </summary>
        public bool Return(object[] objs)
        {
            steps.Clear();
            // The search starts at LoadPort1 slot 0. FindEmptySlot can move targetModule to
            // another load port, and later searches then continue on that port.
            ModuleName targetModule = ModuleName.LoadPort1;
            int targetSlot = 0;

            // A wafer in robot slot 0 is placed with Hand.A into the first empty slot.
            if (Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, 0))
            {
                if (FindEmptySlot(ref targetModule, ref targetSlot) == false)
                {
                    EV.PostMessage(ModuleName.EFEM.ToString(), EventEnum.EV_ONLY_ALARM, new object[] { "No empty slot for return wafers" });
                    steps.Clear();
                    return false;
                }

                placeRoutine[0].Station = targetModule;
                placeRoutine[0].Slot = targetSlot;
                placeRoutine[0].Blade = Hand.A;
                steps.Enqueue(placeRoutine[0]);
            }

            // A wafer in any of robot slots 1 to 3 is placed with Hand.B into three free slots in
            // a row.
            if (Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, 1) || Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, 2) || Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Robot, 3))
            {
                // The searches do not mark a chosen slot as used, so the slot number is advanced
                // past it first. Otherwise the next search could pick the same slot again. This
                // step runs even if nothing was placed with blade A, so the search then starts at
                // slot 1.
                targetSlot++;

                if (FindEmptySlotForMultiBlade(ref targetModule, ref targetSlot) == false)
                {
                    EV.PostMessage(ModuleName.EFEM.ToString(), EventEnum.EV_ONLY_ALARM, new object[] { "No empty slot for return wafers" });
                    steps.Clear();
                    return false;
                }

                placeRoutine[1].Station = targetModule;
                placeRoutine[1].Slot = targetSlot;
                placeRoutine[1].Blade = Hand.B;
                steps.Enqueue(placeRoutine[1]);

                // Blade B reserves three slots; move to the last of them.
                targetSlot += 2;
            }

            // Worked example with an empty LoadPort1, robot wafers in slots 0 and 1, and a wafer
            // on the aligner. Blade A goes to slot 0. Blade B goes to slots 1 to 3, and targetSlot
            // becomes 3. The aligner wafer then goes to slot 4.
            if (Singleton<WaferManager>.Instance.CheckHasWafer(ModuleName.Aligner, 0))
            {
                targetSlot++;

                if (FindEmptySlot(ref targetModule, ref targetSlot) == false)
                {
                    EV.PostMessage(ModuleName.EFEM.ToString(), EventEnum.EV_ONLY_ALARM, new object[] { "No empty slot for return wafers" });
                    steps.Clear();
                    return false;
                }

                // The aligner wafer is picked with blade A. Its place step is queued after blade
                // A's own place, so blade A is already empty when this pick runs.
                pickRoutine[0].Source = ModuleName.Aligner;
                pickRoutine[0].Slot = 0;
                pickRoutine[0].Blade = Hand.A;
                steps.Enqueue(pickRoutine[0]);

                placeRoutine[2].Station = targetModule;
                placeRoutine[2].Slot = targetSlot;
                placeRoutine[2].Blade = Hand.A;
                steps.Enqueue(placeRoutine[2]);
            }

            // Nothing on the robot or aligner means there is nothing to return.
            if (steps.Count == 0)
            {
                return false;
            }

            this.curStep = steps.Dequeue();

            if (this.curStep.Start(objs) == Result.FAIL)
            {
                EV.PostWarningLog(ModuleName.EFEM.ToString(), "Failed start return");
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Looks for an empty slot on the current load port, starting at the given slot, among
        /// slots 0 to 24. If none is free, it checks every other load port from slot 0. It updates
        /// lpModule and slot only on success.
        /// </summary>
        private bool FindEmptySlot(ref ModuleName lpModule, ref int slot)
        {
            LoadPortBaseDevice currentLoadPort = DEVICE.GetDevice<LoadPortBaseDevice>(lpModule.ToString());

            // Try to keep one LoadPort only.
            string failedReason;
            // A load port that refuses transfers is skipped, and its failure reason is not used.
            if (currentLoadPort.IsEnableTransferWafer(out failedReason))
            {
                // Example: starting at slot 3 with slots 3 and 4 occupied and slot 5 empty, slot
                // becomes 5.
                for (int i = slot; i < 25; i++)
                {
                    if (Singleton<WaferManager>.Instance.CheckNoWafer(currentLoadPort.Name, i))
                    {
                        slot = i;
                        return true;
                    }
                }
            }

            // The current port was already searched, so it is skipped here by name.
            LoadPortBaseDevice[] loadPorts = Singleton<DeviceManager>.Instance.GetAllLoadPorts();
            foreach (LoadPortBaseDevice module in loadPorts)
            {
                if(module.Name == lpModule.ToString())
                {
                    continue;
                }

                if (module.IsEnableTransferWafer(out failedReason))
                {
                    for (int i = 0; i < 25; i++)
                    {
                        if (Singleton<WaferManager>.Instance.CheckNoWafer(module.Name, i))
                        {
                            // The device name is parsed back to ModuleName, so load port device
                            // names must match ModuleName members exactly or Enum.Parse throws.
                            lpModule = (ModuleName)Enum.Parse(typeof(ModuleName), module.Name);
                            slot = i;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same search as FindEmptySlot, but it needs three empty slots in a row (i, i+1 and i+2)
        /// for blade B's wafers. It returns the first of the three.
        /// </summary>
        private bool FindEmptySlotForMultiBlade(ref ModuleName lpModule, ref int slot)
        {
            LoadPortBaseDevice currentLoadPort = DEVICE.GetDevice<LoadPortBaseDevice>(lpModule.ToString());

            // Try to keep one LoadPort only.
            string failedReason;
            if (currentLoadPort.IsEnableTransferWafer(out failedReason))
            {
                // The search stops before 23 so that i+2 stays at 24 or lower. For example, slots
                // 22, 23 and 24 are the last run of three it can return.
                for (int i = slot; i < 23; i++)
                {
                    if (Singleton<WaferManager>.Instance.CheckNoWafer(currentLoadPort.Name, i) &&
                        Singleton<WaferManager>.Instance.CheckNoWafer(currentLoadPort.Name, i + 1) &&
                        Singleton<WaferManager>.Instance.CheckNoWafer(currentLoadPort.Name, i + 2))
                    {
                        slot = i;
                        return true;
                    }
                }
            }

            LoadPortBaseDevice[] loadPorts = Singleton<DeviceManager>.Instance.GetAllLoadPorts();
            foreach (LoadPortBaseDevice module in loadPorts)
            {
                if (module.Name == lpModule.ToString())
                {
                    continue;
                }

                if (module.IsEnableTransferWafer(out failedReason))
                {
                    for (int i = 0; i < 23; i++)
                    {
                        if (Singleton<WaferManager>.Instance.CheckNoWafer(module.Name, i) &&
                            Singleton<WaferManager>.Instance.CheckNoWafer(module.Name, i + 1) &&
                            Singleton<WaferManager>.Instance.CheckNoWafer(module.Name, i + 2))
                        {
                            lpModule = (ModuleName)Enum.Parse(typeof(ModuleName), module.Name);
                            slot = i;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when the sequence is over, either because every step is DONE or because of
        /// a failure. Returns false while it is still running. Callers poll it until it returns
        /// true.
        /// </summary>
        public bool Monitor(object[] objs)
        {
            Result ret = Result.FAIL;
            // With no current step, ret stays FAIL. Polling before Start, after the sequence ends,
            // or after Clear therefore posts ERROR.
            if (curStep != null)
            {
                ret = curStep.Monitor();
            }

            // On DONE the next queued step is started right away in this same call, and false is
            // returned so polling continues with it.
            if (ret == Result.DONE)
            {
                if (steps.Count > 0)
                {
                    curStep = steps.Dequeue();
                }
                else
                {
                    curStep = null;
                }

                if (curStep != null)
                {
                    // The step is started with no arguments. If it fails to start, ERROR is posted
                    // and the sequence ends.
                    ret = curStep.Start();
                    if (ret == Result.FAIL)
                    {
                        PostMsg(RouteManager.MSG.ERROR);
                        return true;
                    }
                }
                else
                {
                    // The queue is empty and the last step is done, so the move ends with no
                    // message posted.
                    return true;
                }

                return false;
            }

            // Any other result, such as a step still running, returns false and polls the same
            // step again next time.
            if (ret == Result.FAIL)
            {
                PostMsg(RouteManager.MSG.ERROR);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Drops the queued steps and forgets the current step. Nothing is called on the step that
        /// was running.
        /// </summary>
        public void Clear()
        {
            steps.Clear();
            curStep = null;
        }

        /// <summary>
        /// Sends the message to the RouteManager singleton. Monitor uses it to report ERROR.
        /// </summary>
        void PostMsg(RouteManager.MSG msg, params object[] objs)
        {
            Singleton<RouteManager>.Instance.PostMsg(msg, objs);
        }
    }
}
