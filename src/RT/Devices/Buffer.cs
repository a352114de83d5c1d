/*
 * Models a buffer station that records which of its slots hold wafers and decides whether the
 * station may take part in a transfer or a map. The slot count, the wafer size and whether mapping
 * is required come from system configuration. When a key is missing, the fallbacks are 25 slots,
 * size code 8 and mapping required. OnSlotMapRead turns a map string into wafer records in
 * WaferManager and sets MapError and the mapped flag. SlotMap rebuilds a string from those
 * records. IsEnableTransferWafer refuses transfers until a clean map has been read when mapping is
 * required, and both permission checks refuse while the interlock sensor reads false.
 */
using Aitex.Core.Common;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Exceptions;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.ComplexUnits;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots;
using System;
using System.Linq;
using Aitex.Core.RT.State;


namespace EFEM.RT.Devices
{
    public class Buffer : BufferStation
    {
        /// <summary>
        /// Set to false by Initialize and set to true only by OnSlotMapRead, so transfers stay
        /// blocked after startup until a map arrives.
        /// </summary>
        private bool _isMapped = false;

        public override string SlotMap
        {
            get
            {
                // Builds one character per configured slot: '1' when a wafer record is present,
                // '0' when empty. For example, three slots with wafers in slots 0 and 2 give
                // "101". The records array must hold at least ValidSlotsNumber entries.
                Aitex.Core.Common.WaferInfo[] wafers = WaferManager.Instance.GetWafers(ModuleHelper.Converter(Name));
                string slotMap = "";

                for (int i = 0; i < ValidSlotsNumber; i++)
                {
                    slotMap += wafers[i].IsEmpty ? "0" : "1";
                }
                return slotMap;
            }
        }

        /// <summary>
        /// Optional sensor; when present and reading false, both IsEnableTransferWafer and
        /// IsEnableMapWafer refuse with an alarm.
        /// </summary>
        public IoSensor BufferInrerlock = null;
        private int slotNumber = 25;

        public Buffer(string module, string name, int slotNumber, IoSensor bufferInrerlock) : base(module, name, slotNumber)
        {
            this.slotNumber = slotNumber;
            // A null argument leaves the field null, which skips every interlock check below.
            if (bufferInrerlock != null) BufferInrerlock = bufferInrerlock;
        }

        private bool EnableMap { get; set; }

        /// <summary>
        /// 是否需要映射
        /// </summary>
        public override bool IsNeedMap
        {
            get
            {
                // A missing key means mapping is required.
                if (SC.ContainsItem("System.IsEnableBufferMap"))
                    return SC.GetValue<bool>("System.IsEnableBufferMap");
                else
                    return true;
            }
        }

        public override bool IsMapped
        {
            get
            {
                return _isMapped;
            }
        }

        public override int ValidSlotsNumber
        {
            get
            {
                // The key embeds the station name, so Name "Buffer1" reads
                // "System.Buffer1SlotCount".
                if (SC.ContainsItem("System." + Name + "SlotCount"))
                    return SC.GetValue<int>("System." + Name + "SlotCount");
                else
                    return 25;
            }
        }

        public int waferSize
        {
            get
            {
                if (SC.ContainsItem("System." + Name + "WaferSize"))
                    return SC.GetValue<int>("System." + Name + "WaferSize");
                else
                    return 8;
            }
        }

        public override Aitex.Core.Common.WaferSize Size
        {
            get
            {
                // Translates the configured code into a WaferSize. Codes 0 and 1 both give Wafer4,
                // and codes 7 and 8 both give Wafer12, so the fallback code 8 yields 12-inch.
                // Unlisted codes such as 9 fall back to Wafer4.
                switch (waferSize)
                {
                    case 0:
                        return Aitex.Core.Common.WaferSize.Wafer4;

                    case 1:
                        return Aitex.Core.Common.WaferSize.Wafer4;

                    case 2:
                        return Aitex.Core.Common.WaferSize.Wafer5;

                    case 3:
                        return Aitex.Core.Common.WaferSize.Wafer6;

                    case 4:
                        return Aitex.Core.Common.WaferSize.Wafer8;

                    case 5:
                        return Aitex.Core.Common.WaferSize.Wafer3;

                    case 6:
                        return Aitex.Core.Common.WaferSize.Wafer10;

                    case 7:
                    case 8:
                        return Aitex.Core.Common.WaferSize.Wafer12;

                    case 12:
                        return Aitex.Core.Common.WaferSize.Flat;

                    default:
                        return Aitex.Core.Common.WaferSize.Wafer4;
                }
            }
        }

        public override bool Initialize()
        {
            // These lambdas are evaluated each time the data is read, so configuration changes
            // show up without re-subscribing. WaferSizeByWafer reports the size of slot 0 only.
            DATA.Subscribe($"{this.Name}.ValidSlotsNumber", () => ValidSlotsNumber);
            DATA.Subscribe($"{this.Name}.WaferSizeByWafer", () => WaferManager.Instance.GetWaferSize(ModuleHelper.Converter(Name), 0));

            _isMapped = false;
            DATA.Subscribe($"{this.Name}.BufferQuantity", () => Singleton<Aitex.Core.RT.Device.DeviceDefineManager>.Instance.GetValue<int>("BufferQuantity") ?? 0);
            DATA.Subscribe($"{this.Name}.BufferSlot", () => Singleton<Aitex.Core.RT.Device.DeviceDefineManager>.Instance.GetValue<int>("BufferSlot") ?? 0);
            return base.Initialize();
        }

        public override bool IsEnableTransferWafer(out string reason)
        {
            // Checks run in a fixed order: unmapped before MapError before interlock, so an
            // unmapped buffer always reports "not mapped". Each refusal sets reason and posts a
            // level-2 alarm. When IsNeedMap is false, both map checks are skipped.
            if (IsNeedMap && !_isMapped)
            {
                reason = $"not mapped";
                EV.PostAlarmLog(Name, Name + " not mapped", 2);
                return false;
            }
            else if (IsNeedMap && this.MapError)
            {
                reason = $"MapError";
                EV.PostAlarmLog(Name, Name + " MapError", 2);
                return false;
            }
            else if (BufferInrerlock != null && !BufferInrerlock.Value)
            {
                reason = $"TM Robot Is Extending to " + Name;
                EV.PostAlarmLog(Name, "TM Robot Is Extending to " + Name, 2);
                return false;
            }
            else
            {
                return base.IsEnableTransferWafer(out reason);
            }
        }

        public override bool IsEnableMapWafer(out string reason)
        {
            reason = "Not supported";
            // Only the interlock can refuse mapping; without a sensor this always returns true.
            if (BufferInrerlock != null && !BufferInrerlock.Value)
            {
                reason = $"TM Robot Is Extending to " + Name;
                EV.PostAlarmLog(Name, "TM Robot Is Extending to " + Name, 2);
                return false;
            }
            return true;
        }

        public override void OnSlotMapRead(string slotMap)
        {
            ModuleName moduleName = ModuleHelper.Converter(this.Name);

            // The map string needs at least ValidSlotsNumber characters. '0' deletes the slot's
            // record, '1' creates a normal wafer, and '2', 'W' and '?' create crossed, double and
            // unknown wafers with an alarm. Any other character leaves the slot untouched. For
            // example, "1020" creates a normal wafer in slot 0, deletes slots 1 and 3, and marks
            // slot 2 crossed with an alarm reading slot:3.
            for (int i = 0; i < this.ValidSlotsNumber; i++)
            {
                WaferInfo wafer = null;
                switch (slotMap[i])
                {
                    case '0':
                        WaferManager.Instance.DeleteWafer(moduleName, i, 1);
                        break;

                    case '1':
                        wafer = WaferManager.Instance.CreateWafer(moduleName, i, WaferStatus.Undefined, WaferType.Normal);
                        WaferManager.Instance.UpdateWaferSize(moduleName, i, Size);
                        break;

                    case '2':
                        wafer = WaferManager.Instance.CreateWafer(moduleName, i, WaferStatus.Crossed, WaferType.Normal);
                        WaferManager.Instance.UpdateWaferSize(moduleName, i, Size);
                        EV.PostAlarmLog("Buffer", string.Format($"{moduleName} map crossed wafer on slot:{i + 1}."), 2);
                        break;

                    case 'W':
                        wafer = WaferManager.Instance.CreateWafer(moduleName, i, WaferStatus.Double, WaferType.Normal);
                        WaferManager.Instance.UpdateWaferSize(moduleName, i, Size);
                        EV.PostAlarmLog("Buffer", string.Format($"{moduleName} map double wafer on slot:{i + 1}."), 2);
                        break;

                    case '?':
                        wafer = WaferManager.Instance.CreateWafer(moduleName, i, WaferStatus.Unknown, WaferType.Normal);
                        WaferManager.Instance.UpdateWaferSize(moduleName, i, Size);
                        EV.PostAlarmLog("Buffer", string.Format($"{moduleName} map unknown wafer on slot:{i + 1}."), 2);
                        break;
                }
            }
            // This scans the whole string, including characters past ValidSlotsNumber, so a fault
            // marker beyond the configured slots still sets MapError.
            if (slotMap.Contains('2') || slotMap.Contains('W') || slotMap.Contains('?'))
                MapError = true;
            else
                MapError = false;
            // Set even when MapError is true; the error is then caught by the MapError check in
            // IsEnableTransferWafer.
            _isMapped = true;
        }
    }
}
