/*
 * Wraps an Advantech instant digital-output controller, holding one byte per output bit and
 * writing all ports in one driver call. Open sizes that buffer from the driver's port count and
 * must succeed before Write can send anything.
 */
using Automation.BDaq;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;

namespace EfemRT.Devices
{
    public class DOCard
    {
        #region Public Properties
        public string Name { get; set; } 
        #endregion

        #region Private Fields
        private int _portCount;
        private byte[] _buff = null;
        private R_TRIG _trigError = new R_TRIG();
        private InstantDoCtrl _ctrl = null; 
        #endregion

        #region Constructor
        public DOCard(string name, int deviceID)
        {
            this.Name = name;
            _ctrl = new InstantDoCtrl();
            _ctrl.SelectedDevice = new DeviceInformation(deviceID);
        }
        #endregion


        #region IIOCard Members

        public bool Open()
        {
            if (!_ctrl.Initialized)
            {
                LOG.Write("Open DO card failed.");
                return false;
            }

            this._portCount = _ctrl.PortCount;
            this._buff = new byte[this._portCount * 8];
            return true;
        }

        public bool Read()
        {
            return true;
        }

        public bool Write(byte[] buffer)
        {
            if (!_ctrl.Initialized)
                return false;

            // Copies only as many values as both arrays hold, so bits past the end of buffer keep
            // their value from the previous write. The caller must pass a non-null buffer.
            for (int i = 0; i < this._portCount * 8 && i < buffer.Length; i++)
            {
                this._buff[i] = buffer[i];
            }

            // The per-bit values are packed into whole port bytes before being passed to the driver.
            byte[] ports = new byte[this._portCount];
            for (int i = 0; i < this._portCount * 8; i++)
            {
                if (this._buff[i] != 0)
                    ports[i / 8] |= (byte)(1 << (i % 8));
            }
            // Writes from port 0 across every port. The result is false on any driver error, while
            // the log line depends on the trigger's output.
            ErrorCode err = _ctrl.Write(0, this._portCount, ports);
            _trigError.CLK = (err != ErrorCode.Success);
            if (_trigError.Q)
            {
                LOG.Write("Write DO failed.");
            }

            if (err != ErrorCode.Success)
                return false;

            return true;
        }

        public bool Reset()
        {
            return true;
        }

        public bool Close()
        {
            return true;
        }

        #endregion
    }
}
