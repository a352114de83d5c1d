// Stand-in for the external equipment framework (MECF.Framework.Common.SubstrateTrackings): the wafer
// records of every module slot, and the wafers registered to carriers.
using System;
using System.Collections.Generic;
using System.Linq;
using Aitex.Core.Common;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using MECF.Framework.Common.Equipment;

namespace MECF.Framework.Common.SubstrateTrackings
{
    public class CarrierManager : Singleton<CarrierManager>
    {
        private readonly Dictionary<string, Dictionary<int, WaferInfo>> _carriers = new Dictionary<string, Dictionary<int, WaferInfo>>();

        public void RegisterCarrierWafer(string carrierName, int slot, WaferInfo wafer)
        {
            lock (_carriers)
            {
                if (!_carriers.ContainsKey(carrierName))
                    _carriers[carrierName] = new Dictionary<int, WaferInfo>();
                _carriers[carrierName][slot] = wafer;
            }
        }

        public void UnregisterCarrierWafer(string carrierName, int slot)
        {
            lock (_carriers)
            {
                if (_carriers.TryGetValue(carrierName, out var slots))
                    slots.Remove(slot);
            }
        }
    }

    /// <summary>None: a wafer no job has taken yet (the state of a new wafer record).</summary>
    public enum EnumE90Status { None, NeedProcess, Processed }

    public enum EnumWaferProcessStatus { DIFFERENT_CRID, INPROCESS, NotProcess, Processed, Start }

    public enum SubstrateType { Wafer }

    public class WaferManager : Singleton<WaferManager>
    {
        private readonly Dictionary<ModuleName, WaferInfo[]> _locations = new Dictionary<ModuleName, WaferInfo[]>();
        private int _nextId;

        public void Initialize()
        {
            SubscribeLocation(ModuleName.Robot, 2);
        }

        public void SubscribeLocation(ModuleName module, int slotCount)
        {
            lock (_locations)
            {
                if (_locations.TryGetValue(module, out WaferInfo[] old) && old.Length == slotCount)
                    return;
                var slots = new WaferInfo[slotCount];
                for (int i = 0; i < slotCount; i++)
                    slots[i] = old != null && i < old.Length ? old[i] : Empty(module, i);
                _locations[module] = slots;
            }
        }

        public void SubscribeLocation(string module, int slotCount) { SubscribeLocation(module.Converter(), slotCount); }

        public bool IsWaferSlotLocationValid(ModuleName module, int slot) { return Slots(module, slot) != null; }

        public bool CheckHasWafer(ModuleName module, int slot) { return Slots(module, slot)?[slot].IsEmpty == false; }

        public bool CheckNoWafer(ModuleName module, int slot) { return Slots(module, slot)?[slot].IsEmpty == true; }

        public bool CheckNoWafer(string module, int slot) { return CheckNoWafer(module.Converter(), slot); }

        /// <summary>
        /// Whether the slot is as the status says: Empty, NoWafer and None ask for an empty slot,
        /// any other status for a slot that holds a wafer.
        /// </summary>
        public bool CheckWafer(ModuleName module, int slot, WaferStatus status)
        {
            bool empty = status == WaferStatus.Empty || status == WaferStatus.NoWafer || status == WaferStatus.None;
            return empty ? CheckNoWafer(module, slot) : CheckHasWafer(module, slot);
        }

        public WaferInfo CreateWafer(ModuleName module, int slot, WaferStatus status, WaferSize size)
        {
            WaferInfo wafer = CreateWafer(module, slot, status);
            if (wafer != null)
                wafer.Size = size;
            return wafer;
        }

        public WaferInfo CreateWafer(ModuleName module, int slot, WaferStatus status, WaferType type, string waferId)
        {
            WaferInfo wafer = CreateWafer(module, slot, status, type);
            if (wafer != null)
                wafer.WaferID = waferId;
            return wafer;
        }

        public WaferInfo CreateWafer(ModuleName module, int slot, WaferStatus status, WaferType type)
        {
            WaferInfo wafer = CreateWafer(module, slot, status);
            if (wafer != null)
                wafer.Type = type;
            return wafer;
        }

        public WaferInfo CreateWafer(ModuleName module, int slot, WaferStatus status)
        {
            lock (_locations)
            {
                WaferInfo[] slots = Slots(module, slot);
                if (slots == null)
                {
                    LOG.Write($"create wafer: {module} slot {slot + 1} is not a wafer location");
                    return null;
                }
                var wafer = new WaferInfo
                {
                    Station = (int)module,
                    Slot = slot,
                    OriginStation = (int)module,
                    OriginSlot = slot,
                    Status = status,
                    WaferID = $"{module}.{slot + 1:D2}.{++_nextId}",
                };
                slots[slot] = wafer;
                return wafer;
            }
        }

        public void DeleteWafer(ModuleName module, int slotFrom, int count = 1)
        {
            lock (_locations)
            {
                for (int slot = slotFrom; slot < slotFrom + count; slot++)
                {
                    WaferInfo[] slots = Slots(module, slot);
                    if (slots != null)
                        slots[slot] = Empty(module, slot);
                }
            }
        }

        /// <summary>
        /// Moves a wafer record from one slot to another, as the robot does when it picks or places,
        /// and reports its arrival (WAFER_ARRIVE_POSITION). A wafer waiting for this move (NeedProcess)
        /// is Processed once it reaches its destination slot.
        /// </summary>
        internal bool WaferMoved(ModuleName from, int fromSlot, ModuleName to, int toSlot)
        {
            WaferInfo wafer;
            lock (_locations)
            {
                WaferInfo[] source = Slots(from, fromSlot);
                WaferInfo[] target = Slots(to, toSlot);
                if (source == null || target == null || source[fromSlot].IsEmpty || !target[toSlot].IsEmpty)
                    return false;
                wafer = source[fromSlot];
                source[fromSlot] = Empty(from, fromSlot);
                wafer.Station = (int)to;
                wafer.Slot = toSlot;
                target[toSlot] = wafer;
                if (wafer.SubstE90Status == EnumE90Status.NeedProcess && wafer.DestinationStation == wafer.Station && wafer.DestinationSlot == toSlot)
                    wafer.SubstE90Status = EnumE90Status.Processed;
            }
            Singleton<EventManager>.Instance.Post(new EventItem
            {
                Source = to.ToString(),
                EventEnum = "WAFER_ARRIVE_POSITION",
                Level = EventLevel.Information,
                Description = $"wafer {wafer.WaferID} arrived at {to} slot {toSlot + 1}",
                DVID = new Dictionary<string, string> { { "ARRIVE_POS_NAME", to.ToString() }, { "ARRIVE_SLOT", (toSlot + 1).ToString() } },
            });
            return true;
        }

        public WaferInfo GetWafer(ModuleName module, int slot)
        {
            lock (_locations)
                return Slots(module, slot)?[slot] ?? Empty(module, slot);
        }

        public WaferInfo[] GetWafer(string waferId)
        {
            lock (_locations)
                return _locations.Values.SelectMany(x => x).Where(x => !x.IsEmpty && x.WaferID == waferId).ToArray();
        }

        public string GetWaferID(ModuleName module, int slot) { return GetWafer(module, slot).WaferID ?? string.Empty; }

        public WaferInfo[] GetWafers(ModuleName module)
        {
            lock (_locations)
                return _locations.TryGetValue(module, out WaferInfo[] slots) ? (WaferInfo[])slots.Clone() : new WaferInfo[0];
        }

        public WaferSize GetWaferSize(ModuleName module, int slot) { return GetWafer(module, slot).Size; }

        public WaferSize GetWaferSize(ModuleName module) { return GetWafer(module, 0).Size; }

        public void UpdateWaferLaser(ModuleName module, int slot, string laserMarker) { Update(module, slot, x => x.LaserMarker = laserMarker); }

        public void UpdateWaferNotch(ModuleName module, int slot, double notch) { Update(module, slot, x => x.Notch = notch); }

        public void UpdateWaferProcessStatus(ModuleName module, int slot, EnumWaferProcessStatus status) { Update(module, slot, x => x.ProcessState = status.ToString()); }

        public void UpdateWaferProcessStatus(ModuleName module, int slot, ProcessStatus status) { Update(module, slot, x => x.ProcessState = status.ToString()); }

        public void UpdateWaferSize(ModuleName module, int slot, WaferSize size) { Update(module, slot, x => x.Size = size); }

        public void UpdateWaferT7Code(ModuleName module, int slot, string t7Code) { Update(module, slot, x => x.T7Code = t7Code); }

        private void Update(ModuleName module, int slot, Action<WaferInfo> update)
        {
            lock (_locations)
            {
                WaferInfo wafer = Slots(module, slot)?[slot];
                if (wafer != null && !wafer.IsEmpty)
                    update(wafer);
            }
        }

        private WaferInfo[] Slots(ModuleName module, int slot)
        {
            lock (_locations)
                return _locations.TryGetValue(module, out WaferInfo[] slots) && slot >= 0 && slot < slots.Length ? slots : null;
        }

        private static WaferInfo Empty(ModuleName module, int slot)
        {
            return new WaferInfo { Station = (int)module, Slot = slot, Status = WaferStatus.Empty };
        }
    }
}
