// Stand-in for the external equipment framework (MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations): the members the EFEM RT code calls.
using System.Linq;
using Aitex.Core.Common;
using Aitex.Core.RT.Device;
using Aitex.Core.Util;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;

namespace MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations
{
    /// <summary>
    /// A station of slotNumber wafer slots with no motion of its own. Its wafer records are
    /// registered under its name; the robot maps it (OnSlotMapRead), and it takes wafers once it is
    /// mapped without error, or when it needs no map.
    /// </summary>
    public class BufferStation : BaseDevice
    {
        private readonly int _slotNumber;

        public BufferStation(string module, string name, int slotNumber) : base(module, name, name, name)
        {
            _slotNumber = slotNumber;
            Singleton<WaferManager>.Instance.SubscribeLocation(name, slotNumber);
        }

        public virtual bool IsMapped { get; set; }
        public virtual bool IsNeedMap { get; set; } = true;
        public bool MapError { get; set; }
        public virtual WaferSize Size { get; set; } = WaferSize.Unknown;
        public virtual int ValidSlotsNumber => _slotNumber;

        /// <summary>One character per slot, slot 0 first: '1' holds a wafer, '0' is empty.</summary>
        public virtual string SlotMap
        {
            get
            {
                WaferManager wm = Singleton<WaferManager>.Instance;
                ModuleName module = Name.Converter();
                return new string(Enumerable.Range(0, ValidSlotsNumber).Select(i => wm.CheckHasWafer(module, i) ? '1' : '0').ToArray());
            }
        }

        public override bool Initialize()
        {
            return true;
        }

        public virtual bool IsEnableTransferWafer(out string reason)
        {
            reason = string.Empty;
            if (IsNeedMap && !IsMapped)
                reason = $"{Name} not mapped";
            else if (IsNeedMap && MapError)
                reason = $"{Name} map error";
            return reason == string.Empty;
        }

        public virtual bool IsEnableMapWafer(out string reason)
        {
            reason = string.Empty;
            return true;
        }

        /// <summary>'0' clears a slot's record, '1' creates a wafer of the station's size; any other mark is a wafer the map could not read cleanly.</summary>
        public virtual void OnSlotMapRead(string slotMap)
        {
            WaferManager wm = Singleton<WaferManager>.Instance;
            ModuleName module = Name.Converter();
            bool error = false;
            for (int i = 0; i < ValidSlotsNumber && i < slotMap.Length; i++)
            {
                if (slotMap[i] == '0')
                {
                    wm.DeleteWafer(module, i);
                    continue;
                }
                wm.CreateWafer(module, i, slotMap[i] == '1' ? WaferStatus.Normal : WaferStatus.Unknown);
                wm.UpdateWaferSize(module, i, Size);
                error |= slotMap[i] != '1';
            }
            MapError = error;
            IsMapped = true;
        }
    }
}
