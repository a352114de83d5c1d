// Stand-in for the IO-card driver (Automation.BDaq). The ports are kept in memory. A DI bit reads the
// device-state file under the name that the IO map gives the bit (see DeviceStateFile); DO writes are kept.
using System.Collections.Generic;
using Aitex.Core.RT.Device;
using MECF.Framework.RT.Core.IoProviders;

namespace Automation.BDaq
{
    public class DeviceInformation
    {
        public DeviceInformation(int deviceNumber)
        {
            DeviceNumber = deviceNumber;
            Description = "#" + deviceNumber;
        }

        public DeviceInformation(string description) { Description = description; }

        public string Description { get; set; }
        internal int DeviceNumber { get; } = -1;

        internal string Source
        {
            get
            {
                IoProviderManager.DeviceSources.TryGetValue(Description ?? "", out string source);
                return source;
            }
        }
    }

    public enum ErrorCode { Success, ErrorDeviceNotExist }

    public class InstantDiCtrl
    {
        public InstantDiCtrl() { }

        public DeviceInformation SelectedDevice { get; set; }
        public bool Initialized => SelectedDevice != null;
        /// <summary>
        /// Fixed at 8 in this stub; the real driver reports the port count of the selected device.
        /// </summary>
        public int PortCount => 8;

        public ErrorCode ReadBit(int port, int bit, out byte data)
        {
            data = 0;
            string source = SelectedDevice?.Source;
            if (source == null)
                return ErrorCode.ErrorDeviceNotExist;
            string name = IoProviderManager.DiName(source, port * 8 + bit);
            data = (byte)(name != null && DeviceStateFile.GetBool(name) ? 1 : 0);
            return ErrorCode.Success;
        }

        public void Cleanup() { }
        public void Dispose() { SelectedDevice = null; }
    }

    public class InstantDoCtrl
    {
        private readonly Dictionary<int, byte> _ports = new Dictionary<int, byte>();

        public InstantDoCtrl() { }

        public DeviceInformation SelectedDevice { get; set; }
        public bool Initialized => SelectedDevice != null;
        public int PortCount => 8;

        /// <summary>
        /// Writes only fill the in-memory port table here; the real driver sets the card's output
        /// lines.
        /// </summary>
        public ErrorCode Write(int startPort, int portCount, byte[] data)
        {
            if (!Initialized)
                return ErrorCode.ErrorDeviceNotExist;
            for (int i = 0; i < portCount && i < data.Length; i++)
                _ports[startPort + i] = data[i];
            return ErrorCode.Success;
        }

        public ErrorCode WriteBit(int port, int bit, byte data)
        {
            if (!Initialized)
                return ErrorCode.ErrorDeviceNotExist;
            _ports.TryGetValue(port, out byte value);
            _ports[port] = (byte)(data != 0 ? value | (1 << bit) : value & ~(1 << bit));
            return ErrorCode.Success;
        }

        public void Cleanup() { }
        public void Dispose() { SelectedDevice = null; }
    }
}
